/*
 * Drives the game's on-screen UI as a scene singleton: instruction tip pages, the level-finished
 * panel, score, session clock, level countdown, version label, pause canvas and two debug speed
 * sliders. A tip page is chosen by casting a TIP_TYPE to int and using it as an index into
 * _instructionsTipDataList. _currentInstructionIndexList holds the sequence being paged, and
 * _currentTipListIndex holds the position in it. NextTip and PreviousTip move that position and
 * redraw through ShowInstructionsTip. The last page hands control to GameMgr.StartGame unless the
 * game is paused. Text comes from LocalizationService keys, and several methods read GameMgr's
 * state to set cursor visibility and button labels.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIHelper : MonoBehaviour {

    /// <summary>
    /// Set by the first instance to wake; later duplicates destroy their own GameObject in Awake.
    /// </summary>
    public static UIHelper Instance;

    /// <summary>
    /// One row per tip page; the list must follow TIP_TYPE order, because a TIP_TYPE cast to int is
    /// used as the row index.
    /// </summary>
    [Serializable]
    public class InstructionsTipData {
        public string TitleId;
        public Sprite BodySprite;
        public string BodyId;
    }

    /// <summary>
    /// Values double as indexes into _instructionsTipDataList; WELCOME, as page 0, is shown without
    /// an image.
    /// </summary>
    public enum TIP_TYPE {
        WELCOME,
        CAPSULE,
        REGULAR_BRICK,
        BONUS_BRICK,
        HARD_BRICK,
        INDESTRUCTIBLE_BRICK,
        PUP_AB,
        PUP_ENLARGER,
        PUP_IB,
        PUP_FB
    };
    [SerializeField]
    GameObject _instructionsRoot;
    [SerializeField]
    List<InstructionsTipData> _instructionsTipDataList;

    [SerializeField]
    GameObject _levelFinishedPanel;

    [SerializeField]
    Slider _leftBallSldr;
    [SerializeField]
    Slider _leftCapsuleSldr;
    [SerializeField]
    Text _scoreText;

    [SerializeField]
    Text _sessionText;
    [SerializeField]
    Text _levelText;

    // INSTRUCTIONS
    [SerializeField]
    GameObject _instructionsPanel;
    [SerializeField]
    GameObject _prevBtnObj;
    [SerializeField]
    GameObject _nextBtnObj;
    [SerializeField]
    Image _instructionsTipImg;
    [SerializeField]
    Text _instructionsTipTitle;
    [SerializeField]
    Text _instructionsTipBody;
    [SerializeField]
    Text _levelFinshedText;



    [SerializeField]
    Text _countdownText;

    [SerializeField]
    private Text _versionLabel;

    [SerializeField]
    GameObject _pauseCanvas;

    [SerializeField]
    List<TIP_TYPE> _fullTipList;
    /// <summary>
    /// Sequence of tips being paged; when null or empty, ShowInstructionsTip() fills it from an
    /// earlier level's TipList.
    /// </summary>
    List<TIP_TYPE> _currentInstructionIndexList;
    /// <summary>
    /// Tip value of the page on screen, as an int, which is also its row in
    /// _instructionsTipDataList.
    /// </summary>
    int _currentTipPageIndex;
    /// <summary>
    /// Position within _currentInstructionIndexList; NextTip and PreviousTip move it before
    /// redrawing.
    /// </summary>
    int _currentTipListIndex;
    bool _listingAllTips;

    public bool ShowingInstructions
    {
        get { return _instructionsPanel.activeSelf; }
        private set { }
    }

    public bool SlidersShown
    {
        get { return _leftBallSldr.gameObject.activeInHierarchy; }
        private set { }
    }

    public float BallSliderVal
    {
        get { return _leftBallSldr.value; }
        private set { }
    }
    public float CapsuleSliderVal
    {
        get { return _leftCapsuleSldr.value; }
        private set { }
    }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }
    private void Start()
    {
        ShowSliders(false);
    }
    void Update() {
        // D toggles the speed sliders except while GameMgr's rank screen is up; V toggles the
        // version label.
        if(Input.GetKeyDown(KeyCode.D) && !GameMgr.Instance.RankScreenEnabled())
        {
            ShowSliders(!_leftBallSldr.gameObject.activeInHierarchy);
        }
        else if(Input.GetKeyDown(KeyCode.V))
        {
            ShowVersion(!_versionLabel.gameObject.activeSelf);
        }
    }
    void ShowSliders(bool show)
    {
        _leftBallSldr.gameObject.SetActive(show);
        _leftCapsuleSldr.gameObject.SetActive(show);
        // In a built player, hiding the sliders leaves the cursor visible only while paused or in
        // instructions; in the editor hiding always hides it, and showing always shows it.
        if (!Application.isEditor && !show)
        {
            Cursor.visible = GameMgr.Instance._State == GameMgr.GAME_STATE.PAUSED || GameMgr.Instance._State == GameMgr.GAME_STATE.INSTRUCTIONS;
        }
        else if (show)
        {
            Cursor.visible = true;
        }
        else
            Cursor.visible = false;
    }
    void ShowVersion(bool show)
    {
        _versionLabel.gameObject.SetActive(show);
    }
    public void SetLevelIndex()
    {
        // LevelIndex is zero-based, so index 0 is shown as 1.
        _levelText.text = (GameMgr.Instance.CurrentLvl.LevelIndex + 1).ToString("0");
    }
    public void ShowInstructions(bool show)
    {
        _instructionsRoot.SetActive(show);
        // Set to the continue label first; when the panel is shown, ShowInstructionsTip then
        // relabels it for the page on screen.
        _nextBtnObj.GetComponentInChildren<Text>().text = LocalizationService.Instance.GetTextByKey("loc_continue");
        if(show)
        {
            ShowInstructionsTip();
        }
    }
    public void ShowInstructionsTip()
    {
        // Always restarts from the first tip of the list.
        _currentTipListIndex = 0;
        // With no tip list yet, search backwards from the previous level towards level 0 and take
        // the first non-empty TipList; for LevelIndex 3 that checks levels 2, 1 and 0 in turn.
        if (_currentInstructionIndexList == null || _currentInstructionIndexList.Count == 0)
        {
            bool getNext = true;
            for (int i = (GameMgr.Instance.CurrentLvl.LevelIndex - 1); i >= 0 && getNext; i--)
            {
                if (GameMgr.Instance.LevelDataList[i].TipList.Count > 0)
                {
                    _currentInstructionIndexList = GameMgr.Instance.LevelDataList[i].TipList;
                    getNext = false;
                }
            }
        }
        _currentTipPageIndex = (int)_currentInstructionIndexList[_currentTipListIndex];
        ShowInstructionsTip(_currentTipPageIndex, true);
    }

    public void ShowInstructionsTip(int pageIndex, bool listAll = false)
    {
        // Restarts GameMgr's instructions timer each time a page is drawn.
        GameMgr.Instance.ResetInstructionsTimer();
        _instructionsTipTitle.text = LocalizationService.Instance.GetTextByKey(_instructionsTipDataList[pageIndex].TitleId);
        _instructionsTipBody.text = LocalizationService.Instance.GetTextByKey(_instructionsTipDataList[pageIndex].BodyId);
        if(pageIndex == 0)
        {
            _instructionsTipImg.gameObject.SetActive(false);
        }
        else
        {
            _instructionsTipImg.sprite = _instructionsTipDataList[pageIndex].BodySprite;
            _instructionsTipImg.gameObject.SetActive(true);
        }
        _currentTipPageIndex = pageIndex;
        _listingAllTips = listAll;
        // Compares page values rather than list positions: the back button hides whenever the page
        // equals the list's first tip.
        _prevBtnObj.SetActive(_currentTipPageIndex != (int)_currentInstructionIndexList[0]);
        // The forward button reads play, or continue while paused, when not listing or when the
        // page equals the last tip; otherwise it reads next. This overload never moves
        // _currentTipListIndex, so callers set it first.
        if (!listAll || _currentTipPageIndex == (int)_currentInstructionIndexList[_currentInstructionIndexList.Count - 1])
        {
            if (GameMgr.Instance._State == GameMgr.GAME_STATE.PAUSED)
            {
                _nextBtnObj.GetComponentInChildren<Text>().text = LocalizationService.Instance.GetTextByKey("loc_continue");
            }
            else
            {
                _nextBtnObj.GetComponentInChildren<Text>().text = LocalizationService.Instance.GetTextByKey("loc_play");
            }
        }
        else
        {
            _nextBtnObj.GetComponentInChildren<Text>().text = LocalizationService.Instance.GetTextByKey("loc_next");
        }
        _nextBtnObj.SetActive(true);
        _instructionsRoot.SetActive(true);
        Cursor.visible = true;
    }

    public void ShowInstructionsTip(List<TIP_TYPE> tipList, bool listAll = false)
    {
        // Replaces the paged sequence and starts at position 0, so the back button always hides
        // here.
        _currentInstructionIndexList = tipList;
        _currentTipListIndex = 0;
        _currentTipPageIndex = (int)_currentInstructionIndexList[0];
        _instructionsTipTitle.text = LocalizationService.Instance.GetTextByKey(_instructionsTipDataList[_currentTipPageIndex].TitleId);
        _instructionsTipBody.text = LocalizationService.Instance.GetTextByKey(_instructionsTipDataList[_currentTipPageIndex].BodyId);
        if (_currentTipPageIndex == 0)
        {
            _instructionsTipImg.gameObject.SetActive(false);
        }
        else
        {
            _instructionsTipImg.sprite = _instructionsTipDataList[_currentTipPageIndex].BodySprite;
            _instructionsTipImg.gameObject.SetActive(true);
        }
        _listingAllTips = listAll;
        _prevBtnObj.SetActive(_currentTipListIndex != 0);
        // The last-page test uses the list position, so a one-tip list gets the play or continue
        // label at once. Unlike the int overload, this one does not reset the instructions timer.
        if (_currentTipListIndex == (_currentInstructionIndexList.Count - 1))
        {
            if (GameMgr.Instance._State == GameMgr.GAME_STATE.PAUSED)
            {
                _nextBtnObj.GetComponentInChildren<Text>().text = LocalizationService.Instance.GetTextByKey("loc_continue");
            }
            else
            {
                _nextBtnObj.GetComponentInChildren<Text>().text = LocalizationService.Instance.GetTextByKey("loc_play");
            }
        }
        else
        {
            _nextBtnObj.GetComponentInChildren<Text>().text = LocalizationService.Instance.GetTextByKey("loc_next");
        }
        _nextBtnObj.SetActive(true);
        _instructionsRoot.SetActive(true);
        Cursor.visible = true;
    }

    public void NextTip()
    {
        // Advance while tips remain; past the last one the panel closes.
        if (_currentTipListIndex < (_currentInstructionIndexList.Count - 1))
        {
            _currentTipListIndex++;
            _currentTipPageIndex = (int)_currentInstructionIndexList[_currentTipListIndex];
            ShowInstructionsTip(_currentTipPageIndex, true);
        }
        else
        {
            ShowInstructions(false);
            Cursor.visible = GameMgr.Instance._State == GameMgr.GAME_STATE.PAUSED;
            // Finishing the tips starts the game only outside pause; when paused, the panel just
            // closes and the cursor stays visible.
            if (GameMgr.Instance._State != GameMgr.GAME_STATE.PAUSED)
            {
                GameMgr.Instance.StartGame();
            }
        }

    } 

    public void PreviousTip()
    {
        _currentTipListIndex--;
        if (_currentTipListIndex <= 0)
        {
            // The ShowInstructionsTip call below sets the back button again from the page value.
            _prevBtnObj.SetActive(false);
        }
        _currentTipPageIndex = (int)_currentInstructionIndexList[_currentTipListIndex];
        ShowInstructionsTip(_currentTipPageIndex, true);
    }

    public void ShowLevelFinishedCanvas(bool show)
    {
        // For LevelIndex 2 this gives the intro text, then " 3. ", then one of three success
        // messages; Random.Range with ints excludes 3, so keys end in 0, 1 or 2. The text is
        // rebuilt even when hiding.
        _levelFinshedText.text = LocalizationService.Instance.GetTextByKey("loc_level_finished_intro") + " " + (GameMgr.Instance.CurrentLvl.LevelIndex + 1).ToString("0") + ". " + LocalizationService.Instance.GetTextByKey("loc_level_finished_succes_" + UnityEngine.Random.Range(0, 3));
        _levelFinishedPanel.SetActive(show);
    }

    public void UpdateScore(float val)
    {
        // Rounds to a whole number, so 1234.6 shows as 1235.
        _scoreText.text = val.ToString("0");
    }

    public void ShowSessionTime(float val)
    {
        // Converts seconds to mm:ss, so 125.7 gives 02:05; minutes keep growing past two digits,
        // so 6000 gives 100:00.
        _sessionText.text = Mathf.FloorToInt(val / 60f).ToString("00") + ":" + Mathf.FloorToInt(val % 60f).ToString("00");
    }
    public void ShowCountdown(int count, float showTime) {
        if(!_countdownText.gameObject.activeSelf)
        {
            _countdownText.gameObject.SetActive(true);
        }
        _countdownText.text = count.ToString("0");
        _countdownText.color = new Color(1, 1, 1, 1);
        _countdownText.transform.localScale = Vector3.one;
        // Each new number resets to opaque at normal scale and cancels any running tween, so the
        // previous number's fade cannot keep acting on the new one.
        if(LeanTween.isTweening(_countdownText.gameObject))
        {
            LeanTween.cancel(_countdownText.gameObject);
        }
        // Over showTime the number then grows to double size while fading to fully transparent.
        LeanTween.scale(_countdownText.GetComponent<RectTransform>(), Vector2.one * 2, showTime);
        LeanTween.colorText(_countdownText.GetComponent<RectTransform>(),new Color(1f,1f,1f, 0),showTime);
    }

    public void HideCountdown()
    {
        if(LeanTween.isTweening(_countdownText.gameObject))
            LeanTween.cancel(_countdownText.gameObject);
        _countdownText.gameObject.SetActive(false);
    }

    public void SetVersion(string id)
    {
        _versionLabel.text = "v."+id+" Beta";
    }

    public void ShowPauseMenu(bool show)
    {
        _pauseCanvas.SetActive(show);
    }


    public void UpdateSpeedBallSliderValue()
    {
        GameMgr.Instance.UpdateBallSpeed(_leftBallSldr.value);
    }

    public void UpdateCapsuleSliderValue()
    {
        GameMgr.Instance.UpdateCapsuleSpeed(_leftCapsuleSldr.value);
    }

    /// <summary>
    /// Setting the value in code also forwards it to GameMgr explicitly, so the game speed matches
    /// the slider afterwards.
    /// </summary>
    public void SetCapsuleSliderVal(float val)
    {
        _leftCapsuleSldr.value = val;
        UpdateCapsuleSliderValue();
    }

    public void SetBallSliderVal(float val)
    {
        _leftBallSldr.value = val;
        UpdateSpeedBallSliderValue();
    }

    /// <summary>
    /// Unlike ShowSliders(false), this leaves the cursor untouched.
    /// </summary>
    public void HideSliders()
    {
        _leftBallSldr.gameObject.SetActive(false);
        _leftCapsuleSldr.gameObject.SetActive(false);
    }
}
