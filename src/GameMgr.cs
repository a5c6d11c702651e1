/*
 * Runs a brick-breaking game session as one scene-wide instance: it reads session settings and
 * stored slider values at start, lays out each level from pooled bricks, and drives a state
 * machine in Update through the instructions, play, pause, level-finished and score states. Balls,
 * bricks, powerups and hit particles are all reused from pools. Balls and powerups report back
 * through BallDestroyed, BrickDestroyed and PowerupDestroyed, which return them to their pool and
 * update the score and the count of remaining bricks. When that count reaches zero, LevelFinished
 * starts a timed state that leads to StartNextLevel. When session time runs out, EndGame clears
 * balls and powerups and stores scores and settings, and the score state quits after a fixed time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using System.Globalization;

public class GameMgr : MonoBehaviour
{
    /// <summary>
    /// Phases read by Update. IDLE does nothing per frame, and EXIT is set just before the
    /// application quits.
    /// </summary>
    public enum GAME_STATE
    {
        IDLE,
        INSTRUCTIONS,
        RUN,
        PAUSED,
        LEVEL_FINISHED,
        SCORE,
        EXIT
    }

    /// <summary>
    /// BrickDestroyed passes these to AddScore: a regular brick gives 1, a bonus brick 2, and a
    /// hard brick 3 when it is finally destroyed.
    /// </summary>
    public const int _regularBrickScore = 1;
    public const int _bonusBrickScore = 2;
    public const int _hardBlockHitScore = 1;
    public const int _hardBlockHitDestroyedScore = 3;
    public const int _powerupBonusScore = 1;

    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject in Awake,
    /// so other scripts reach the manager through this field.
    /// </summary>
    public static GameMgr Instance;

    [SerializeField]
    private List<LevelDescr> _levelDescrList; /*!< List of level description prefabs.*/
    [SerializeField]
    private List<Brick> _brickPoolList; /*!< Brick pool list.*/
    [SerializeField]
    private List<Ball> _ballPoolList; /*!< Ball pool list.*/
    [SerializeField]
    private List<Powerup> _powerupPoolList; /*!< Powerup pool list.*/
    [SerializeField]
    private List<GameObject> _normalParticlePoolList; /*!< Normal ball particle pool list */
    [SerializeField]
    private List<GameObject> _superballParticlePoolList; /*!< Superball particle pool list */
    [SerializeField]
    private List<GameObject> _fireballParticlePoolList; /*!< Fireball particle pool list */
    [SerializeField]
    private List<GameObject> _scenarioRootList; /*!< Environment root objects. */    
    [SerializeField]
    private List<Gradient> _particleGradientList; /*!< Normal ball particle gradient list. */
    [SerializeField]
    private Gradient _superballGrad; /*!< Colour gradient for the superball particle trail. */
    [SerializeField]
    private Gradient _fireballGrad; /*!< Colour gradient for the fireball particle trail. */

    [SerializeField]
    private float _levelFinishedShowTime; /*!< Level Finished UI show time.*/
    [SerializeField]
    private float _instructionsShowTime; /*!< Instructions UI first show time.*/
    [SerializeField]
    private float _fireballRadius;  /*!< Fireball explosion radius. */
    [SerializeField]
    private LayerMask _bricksMask;   /*!< Cast mask. */
    [SerializeField]
    private LayerMask _wallMask;   /*!< Cast mask. */
    [SerializeField]
    private Material _cubeMap;   /*!< Material for environment cubemap. */
    [SerializeField]
    private float _powerupSpawnChance; /*!< The probability of a powerup to spawn in percentage. PS: affected by colour multiplier if the brick is PUP_BONUS type*/
    [SerializeField]
    private Material _regularballMat; /*!< Regular ball material */
    [SerializeField]
    private Material _superballMat; /*!< Superball material */
    [SerializeField]
    private Material _fireballMat; /*!< Fireball material */
    [SerializeField]
    private List<Material> _brickTypeBaseMat; /*!< Brick base materials */
    [SerializeField]
    private List<Material> _hardDamagedMatList; /*!< Damaged hard brick materials */
    [SerializeField]
    private List<Material> _powerupMatList; /*!< Powerup materials materials */
    [SerializeField]
    private float _minBallSpeed; /*!< Minimum ball speed */
    [SerializeField]
    private float _maxBallSpeed; /*!< Maximum ball speed */
    [SerializeField]
    private float _minCapsuleSpeed; /*!< Minimum player speed */
    [SerializeField]
    private float _maxCapsuleSpeed; /*!< Maximum player speed */
    [SerializeField]
    private float _minSpawnBallDistToPlayer; /*!< Minimum spawned ball dist to player z-axis*/
    [SerializeField]
    private float _ballHeight; /*!< Ball spawn/respawn height.*/
    [SerializeField]
    private ParticleSystem _fireBallExplosionPs; /*!< Fireball Particle system child of Mgr */
    [SerializeField]
    private float _addBallDirThreshold; /* If ADDBALL direction on x axis is less than this value, it will be transformed to this value */
    [SerializeField]
    private RankingHUD _rH; /*!< Hud for the ranking data. */
    [SerializeField]
    private string _version; /*!< Game version. */
    [SerializeField]
    private float _startDistBallCapsule; /*!< Spawned ball distance to player capsule*/
    [SerializeField]
    private Transform _ballPool; /*!< Root parent for the balls. */
    [SerializeField]
    private Vector3 _rgsCharacterOffset; /*!< Character model offset from the player. */
    [SerializeField]
    private Material _skyBoxMat; /*!< Material for the skybox. */
    [SerializeField]
    private float _skyBoxSpeed; /*!< Skybox speed. */
    [SerializeField]
    private Vector2 _txAnimOffset; /*!< Offset for material texture animation. */
    [SerializeField]
    private float _canvasShowTime; /*!< Canvas show time. */
    [SerializeField]
    private Powerup _pupPrefab; /*!< Prefab for powerup, used to extend the spawn pool. */
    [SerializeField]
    private int _pupPoolWindowIncrement;  /*!< Amount to increase powerup pool. */

    private GAME_STATE _state;
    /// <summary>
    /// Holds the state to return to when Pause(false) ends a pause.
    /// </summary>
    private GAME_STATE _lastState;
    private Playercontroller _playerC; /*!< Ref to player controller. */
    private MimsComunication _mC;
    private string[] _prevScores;  /*!< Ranking of previous scores. */

    /// Game Data
    private float _sessionDuration;

    /// Level Data
    private GameObject _floor;/*!< Reference to floor. */
    private GameObject _background;/*!< Reference to background. */
    private List<GameObject> _wallList; /*!< Reference to walls. */
    private Vector3 _spawnPosition;/*!< Ball spawn position. */
    private List<Ball> _ballList;/*!< List of active balls. */
    private List<Brick> _listBrick;/*!< List of destroyed bricks. */
    /// <summary>
    /// One counter reused by the INSTRUCTIONS, LEVEL_FINISHED and SCORE states; LevelFinished,
    /// EndGame and ResetInstructionsTimer set it back to zero.
    /// </summary>
    private float _timer; /*!< Timer for the timed states. */

    /// Data
    int _score;/*!< Current score. */

    ///^^^^^^^^^^^^^^^/// Current data
    private int   _normalParticlePoolIndex; /*!< Normal ball pool index */
    private int   _fireballParticlePoolIndex; /*!< Fireball pool index */
    private int   _superBallParticlePoolIndex; /*!< Superball pool index */
    private int   _currentLvlIndex = 0;/*!< Current level index. */
    private int   _currentBrickPoolIndex; /*!< Free brick index. */
    private int   _currentBallPoolIndex; /*!< Free ball index. */
    /// <summary>
    /// Powerups in _powerupPoolList before this index are active and the rest are free;
    /// SpawnPowerup and PowerupDestroyed keep the list ordered that way.
    /// </summary>
    private int   _currentPowerupPoolIndex; /*!< Free powerup index. */
    private int   _ballIndex;/*!< New added ball index. */
    /// <summary>
    /// Counted from the level description without indestructible bricks; BrickDestroyed decrements
    /// it, and the level ends when it reaches zero.
    /// </summary>
    private int   _spawnedBricks; /*!< Destroyable bricks remaining. */
    private GameObject dummy;
    private float _skyboxTimer; /*< Timer for skybox shader variable. */
    private float _initSkyBoxRot; /*< Start rotation of the skybox. */
    private float _ballSpeedValue;


    /*!< Start data */
    void Awake()
    {

        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this) Destroy(gameObject);

    }

    /// <summary>
    /// Order matters: StartSDK sets _currentLvlIndex and the slider values before InitGameData
    /// builds the level from them, and ShowInstructions then reads that same level's tips.
    /// </summary>
    void Start()
    {
        /// IRC
        StartSDK();
        InitGameData();
        ///

        _state = GAME_STATE.INSTRUCTIONS;
        ShowInstructions(true);
    }

    void Update()
    {
        // Per-frame work depends on _state. Only RUN counts the session down and turns the skybox,
        // so time spent paused or reading instructions does not use up the session.
        switch (_state)
        {
            case GAME_STATE.IDLE:
                break;

            case GAME_STATE.INSTRUCTIONS:
                _timer += Time.deltaTime;

                // Instructions close and play begins once the shared timer passes
                // _instructionsShowTime.
                if (_timer >= _instructionsShowTime)
                {
                    ShowInstructions(false);
                    StartGame();
                }
                break;

            case GAME_STATE.RUN:
                _sessionDuration -= Time.deltaTime;
                _skyboxTimer += Time.deltaTime;

                // Time is clamped to zero before EndGame so the display below shows 0 rather than
                // a negative value; EndGame switches to SCORE, so this branch is left after that
                // frame.
                if (_sessionDuration <= 0)
                {
                    _sessionDuration = 0;
                    EndGame();
                }

                UIHelper.Instance.ShowSessionTime(_sessionDuration);

                // The skybox angle grows linearly from the random start chosen in
                // SetLevelTextures; for example, a start of 40 and a speed of 2 give 60 after 10
                // seconds.
                _skyBoxMat.SetFloat("_Rotation", _initSkyBoxRot + _skyboxTimer * _skyBoxSpeed);

                // Escape first closes an open instructions panel and pauses only when none is
                // showing; the PAUSED branch mirrors this to resume.
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    if (UIHelper.Instance.ShowingInstructions)
                    {
                        UIHelper.Instance.ShowInstructions(false);
                    }
                    else
                    {
                        Pause(true);
                    }
                }
                break;
            case GAME_STATE.PAUSED:
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    if (UIHelper.Instance.ShowingInstructions)
                    {
                        UIHelper.Instance.ShowInstructions(false);
                    }
                    else
                    {
                        Pause(false);
                    }
                }

                break;

            case GAME_STATE.LEVEL_FINISHED:
                // The level's ground and wall textures scroll by _txAnimOffset per second while
                // the level-finished screen is up.
                CurrentLvl.GroundMat.mainTextureOffset += _txAnimOffset * Time.deltaTime;
                CurrentLvl.WallMat.mainTextureOffset += _txAnimOffset * Time.deltaTime;

                _timer += Time.deltaTime;
                if (_timer >= _levelFinishedShowTime)
                {
                    StartNextLevel();
                }
                break;

            case GAME_STATE.SCORE:
                _timer += Time.deltaTime;

                // After the score canvas has shown for _canvasShowTime, the state becomes EXIT,
                // which Update no longer handles, and the application quits.
                if (_timer >= _canvasShowTime)
                {
                    _state = GAME_STATE.EXIT;
                    Application.Quit();
                }

                break;
        }
    }

    /// IRC
    void StartSDK()
    {
        // Sets culture, language, cursor and resolution from the IRC_Proxy game settings, then
        // loads the session length, previous scores, stored slider values and last played level,
        // and starts logging.
        _ballSpeedValue = 0f;

        System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US"); /// Std language for decimals. Point instead of comma

        // The proxy is woken before any of its settings are read below.
        Singleton<IRC_Proxy>.Instance.Awake_IRC();
        //Localization
        MonoSingleton<LocalizationService>.Instance.Localization = Singleton<IRC_Proxy>.Instance.gameSettings.Language;
        Multilingual.Fill(Singleton<IRC_Proxy>.Instance.gameSettings.Language);

        _state = GAME_STATE.IDLE;
        // The cursor stays visible only when running in the editor.
        if (!Application.isEditor)
        {
            UnityEngine.Cursor.visible = false;
        }
        Screen.SetResolution(Singleton<IRC_Proxy>.Instance.gameSettings.ScreenWidth, Singleton<IRC_Proxy>.Instance.gameSettings.ScreenHeight, true);

        int time;
        // A duration of zero or less from the proxy falls back to the default below.
        Singleton<IRC_Proxy>.Instance.GetSessionDuration(out time);

        if (time > 0)
        {
            _sessionDuration = time;
        }
        else
        {
            _sessionDuration = 600f; // For local testing
        }

        //Mims Management
        _mC = new MimsComunication();
        _prevScores = _mC.GetPreviousScores();

        _score = 0;

        // Profile values are parsed under the en-US culture set above, so a value stored by
        // CloseSDK as 02.50 reads back as 2.5; a missing or unparsable value gives 0.
        if (float.TryParse(Singleton<IRC_Proxy>.Instance.GetCustomProfileParameter("ADC_sld_player"), out float capsuleSliderVal))
        {
            UIHelper.Instance.SetCapsuleSliderVal(capsuleSliderVal);
        }
        else
        {
            UIHelper.Instance.SetCapsuleSliderVal(0f);
        }

        // Kept as the raw slider value here; InitGameData passes it to the ball slider.
        if (float.TryParse(Singleton<IRC_Proxy>.Instance.GetCustomProfileParameter("ADC_sld_ball"), out float ballSliderVal))
        {
            _ballSpeedValue = ballSliderVal;
        }
        else
        {
            _ballSpeedValue = 0f;
        }

        _currentLvlIndex = 0;
        // If parsing fails, int.TryParse writes 0 into _currentLvlIndex, so play starts at the
        // first level; any stored value must be a valid index, since InitGameData indexes
        // _levelDescrList with it directly.
        int.TryParse(Singleton<IRC_Proxy>.Instance.GetCustomProfileParameter("last_level_played"), out _currentLvlIndex);

        Singleton<IRC_Proxy>.Instance.ApplyLogSettings(31ul);
        Singleton<IRC_Proxy>.Instance.StartLogging();
    }

    void CloseSDK()
    {
        // Shows the ranking with the scores read at start and stores scores, then saves slider
        // positions, the level reached, the final score and the version through the proxy before
        // logging is paused.
        Cursor.visible = true;
        _rH.gameObject.SetActive(true);
        _rH.ShowScoreRanking(_prevScores);
        _mC.StoreScores();
        Debug.Log("Saving Params");
        // The 00.00 format pads to two integer digits, so 2.5 becomes 02.50, with the point coming
        // from the en-US culture set in StartSDK.
        Singleton<IRC_Proxy>.Instance.StoreCustomProfileParameter("ADC_sld_ball", UIHelper.Instance.BallSliderVal.ToString("00.00"));
        Singleton<IRC_Proxy>.Instance.StoreCustomProfileParameter("ADC_sld_player", UIHelper.Instance.CapsuleSliderVal.ToString("00.00"));
        // The saved index is the level being played when the session ended, so the next session
        // restarts that level.
        Singleton<IRC_Proxy>.Instance.StoreCustomProfileParameter("last_level_played", _currentLvlIndex.ToString("0"));
        Singleton<IRC_Proxy>.Instance.RegisterMIMSEntry("score", _score.ToString());
        // Dots are removed from the version, so 1.2.3 is registered as 123.
        Singleton<IRC_Proxy>.Instance.RegisterMIMSEntry("version", _version.Replace(".", string.Empty));
        Singleton<IRC_Proxy>.Instance.SaveADCParms();
        Singleton<IRC_Proxy>.Instance.PauseLogging();
    }

    /// Starting data
    private void InitGameData()
    {
        // Bricks are placed before FetchLevelElements so SetSpawnPoint can scan them, and the
        // walls must be found before SetLevelTextures paints them.
        _normalParticlePoolIndex = _superBallParticlePoolIndex = _fireballParticlePoolIndex = _currentBallPoolIndex = 0;
        SpawnBricks();
        FetchLevelElements();
        SetLevelTextures();

        // Indestructible bricks never report destruction, so they are left out of the count that
        // ends the level.
        _spawnedBricks = _levelDescrList[_currentLvlIndex].BrickDescrList.FindAll(b => b._Type != Brick.B_TYPE.INDESTRUCTIBLE).Count;
        Debug.Log(": : : : : : : : : : : : : : : : :" + "LEVEL " + _currentLvlIndex + " spawned bricks: " + _spawnedBricks);

        _ballList = new List<Ball>();
        // The first pooled ball becomes the single starting ball; StartGame later activates and
        // respawns it.
        _ballList.Add(_ballPoolList[0]);
        _ballPoolList.RemoveAt(0);
        _playerC = GameObject.FindGameObjectWithTag("Player").GetComponent<Playercontroller>();

        UIHelper.Instance.SetBallSliderVal(_ballSpeedValue);

        dummy = GameObject.FindGameObjectWithTag("RGS_Character");
        // The character model is placed once, at the player position plus _rgsCharacterOffset.
        dummy.transform.position = _playerC.transform.position + _rgsCharacterOffset;

        _skyboxTimer = 0f;

        UIHelper.Instance.SetVersion(_version);
    }

    /// Level Data
    void SpawnBricks()
    {
        // Bricks are taken from the front of the pool, one per description in order, so the first
        // _currentBrickPoolIndex entries are the level's bricks; the pool needs at least as many
        // bricks as the largest level describes.
        _currentBrickPoolIndex = 0;

        foreach (var brick in _levelDescrList[_currentLvlIndex].BrickDescrList)
        {
            _brickPoolList[_currentBrickPoolIndex].transform.position = brick._Pos;
            _brickPoolList[_currentBrickPoolIndex].SetupBrick(brick._Type);
            _brickPoolList[_currentBrickPoolIndex].gameObject.SetActive(true);

            _currentBrickPoolIndex++;
        }
    }
    void FetchLevelElements()
    {
        // LevelSize is used as an index into _scenarioRootList, so the roots must follow that
        // enum's order. The root is activated first because the tag searches below only find
        // active objects.
        _scenarioRootList[(int)_levelDescrList[_currentLvlIndex].LevelSize].SetActive(true);

        _floor = GameObject.FindGameObjectWithTag("Floor");

        if (_wallList == null)
        {
            _wallList = new List<GameObject>();
        }
        else
        {
            _wallList.Clear();
        }

        var walls = GameObject.FindGameObjectsWithTag("SideWall");
        foreach (var item in walls)
        {
            // The wall's parent is stored, so SetLevelTextures repaints every renderer beneath it.
            _wallList.Add(item.transform.parent.gameObject);
        }

        // One TopWall-tagged object is looked up and added after the side walls.
        _wallList.Add(GameObject.FindGameObjectWithTag("TopWall").transform.parent.gameObject);

        _spawnPosition = SetSpawnPoint();
    }
    void SetLevelTextures()
    {
        _floor.GetComponent<Renderer>().material = _levelDescrList[_currentLvlIndex].GroundMat;
        _cubeMap.mainTexture = _levelDescrList[_currentLvlIndex].BgTexture;

        foreach (var item in _wallList)
        {
            foreach (var wallRend in item.GetComponentsInChildren<Renderer>())
            {
                wallRend.material = _levelDescrList[_currentLvlIndex].WallMat;
            }

        }

        // Each level starts the skybox at a random angle from 0 to 120 degrees, and Update adds to
        // it during play.
        _initSkyBoxRot = UnityEngine.Random.Range(0f, 120f);
        _skyBoxMat.SetFloat("_Rotation", _initSkyBoxRot);
    }
    Vector3 SetSpawnPoint()
    {
        // The spawn z is the nearer of two points: the player line plus _minSpawnBallDistToPlayer,
        // or two units in front of the lowest brick. With the player at z 0 and a minimum of 5, a
        // lowest brick at z 10 gives z 5 and one at z 4 gives z 2. With no bricks, the
        // player-based point is used; x is always 0.
        float lowestZ = Mathf.Infinity;

        for (int i = 0; i < _currentBrickPoolIndex; i++)
        {
            if (lowestZ > _brickPoolList[i].transform.position.z)
            {
                lowestZ = _brickPoolList[i].transform.position.z;
            }
        }
        if (lowestZ > _playerC.transform.position.z + _minSpawnBallDistToPlayer)
        {
            return Vector3.forward * (_playerC.transform.position.z + _minSpawnBallDistToPlayer) + Vector3.up * _ballHeight;
        }

        return Vector3.forward * (lowestZ - 2) + Vector3.up * _ballHeight;
    }

    /// Game data
    public void AddScore(int count)
    {
        // Every score change goes through here so the HUD stays in step with _score.
        _score += count;
        UIHelper.Instance.UpdateScore(_score);
    }
    public Vector3 GetBallSpPos()
    {
        // Lateral spread is 35% of the capsule's local y scale, so a scale of 2 gives a random
        // offset of up to 0.7 either way along the player's right axis.
        float spread = _playerC.Capsule.transform.localScale.y * 0.35f;

        return _playerC.transform.position + _playerC.transform.right * UnityEngine.Random.Range(-spread, spread) + Vector3.forward * _startDistBallCapsule + Vector3.up * _ballHeight;
    }
    /// Gameflow management
    public void StartGame()
    {
        // Only the first ball in _ballList is activated, so at least one ball must be there, as
        // InitGameData and LevelFinished leave it.
        _state = GAME_STATE.RUN;
        _ballList[0].gameObject.SetActive(true);
        _ballList[0].RespawnBall();
        _playerC.SetState(Playercontroller.P_STATE.RUN);

        UIHelper.Instance.SetLevelIndex();
    }
    public void EndGame()
    {
        // The count is taken before the loop because the list shrinks. Index 0 is used on each
        // pass, so DestroyBall is expected to remove the ball from _ballList, as BallDestroyed
        // does.
        int prevBallCount = _ballList.Count;

        _playerC.SetState(Playercontroller.P_STATE.IDLE);
        _state = GAME_STATE.SCORE;

        for (int i = prevBallCount; i > 0; i--)
        {
            _ballList[0].DestroyBall();
        }

        // ToArray copies the pool because PowerupDestroyed reorders _powerupPoolList while it is
        // being walked.
        foreach (var powerup in _powerupPoolList.ToArray())
        {
            if (powerup._State == Powerup.PU_STATE.RUN)
            {
                PowerupDestroyed(powerup);
            }
        }

        UIHelper.Instance.HideSliders();
        
        CloseSDK();

        // Cleared after CloseSDK, so the SCORE state waits the full _canvasShowTime before
        // quitting.
        _timer = 0f;
    }

    /// Destruction management
    public void BrickDestroyed(Brick br) {

        Brick destroyedBrick = null;
        int brickIndex = -1;
        float rndPowerup = -1f;

        // The destroyed brick moves to the end of the pool, and the bricks after it shift down one
        // place, keeping their order: pool A,B,C,D with B destroyed becomes A,C,D,B.
        brickIndex = _brickPoolList.FindIndex(b => { return b == br; });

        if (brickIndex != -1)
        {

            destroyedBrick = _brickPoolList[brickIndex];

            for (int i = brickIndex; i < _brickPoolList.Count - 1; i++)
            {
                _brickPoolList[i] = _brickPoolList[i + 1];
            }

            _brickPoolList[_brickPoolList.Count - 1] = destroyedBrick;
        }
        else
        {
            Debug.LogError("Couldn't find destroyed brick on pool");
        }

        // The roll lies in 0 to 1 and is compared to _powerupSpawnChance as a fraction; halving
        // the roll for bonus bricks doubles their chance, so a chance of 0.2 acts as 0.4.
        rndPowerup = UnityEngine.Random.Range(0, 1f);

        if (br._Type == Brick.B_TYPE.PUP_BONUS)
        {
            rndPowerup /= 2;
        }

        if (rndPowerup <= _powerupSpawnChance)
        {
            //Spawn Powerup
            rndPowerup = UnityEngine.Random.Range(0, 1f);

            bool set = false;
            // SpawnRatioIntervalList is read as ascending thresholds: the first powerup whose
            // threshold is at least the second roll spawns. Thresholds 0.5, 0.8 and 1.0 with a
            // roll of 0.65 pick the second entry; if no threshold covers the roll, nothing spawns.
            for (int i = 0; !set && i < CurrentLvl.PowerupDescrList.Count; i++)
            {
                if (rndPowerup <= CurrentLvl.SpawnRatioIntervalList[i])
                {
                    SpawnPowerup(br.transform.position, CurrentLvl.PowerupDescrList[i]._Type);
                    set = true;
                }
            }
        }

        // Tall and randomize-direction bricks add no score here.
        switch (br._Type)
        {
            case Brick.B_TYPE.REGULAR:
                AddScore(_regularBrickScore);
                break;
            case Brick.B_TYPE.PUP_BONUS:
                AddScore(_bonusBrickScore);
                break;
            case Brick.B_TYPE.HARD:
                AddScore(_hardBlockHitDestroyedScore);
                break;

        }

        _spawnedBricks--;

        // The level ends when the last destroyable brick is gone.
        if (_spawnedBricks == 0)
        {
            LevelFinished();
        }
    }
    public void BallDestroyed(Ball b)
    {
        // The ball goes back to the end of the pool and leaves the active list.
        _ballPoolList.Add(b);
        _ballList.Remove(b);
    }

    /// Particle explosion
    public void SetBrickExplosion(Vector3 pos, Vector3 dir, Brick.B_TYPE bType, Ball b)
    {
        // The ball mode chooses which particle pool is used. The colorOverLifetime module writes
        // through to that pool's next system, so the gradient set below changes that system
        // directly.
        ParticleSystem.ColorOverLifetimeModule matCol;
        if (b.Mode == Ball.B_MODE.SUPERBALL)
        {
            matCol = _superballParticlePoolList[_superBallParticlePoolIndex].GetComponent<ParticleSystem>().colorOverLifetime;
        }
        else if (b.Mode == Ball.B_MODE.FIREBALL)
        {
            matCol = _fireballParticlePoolList[_fireballParticlePoolIndex].GetComponent<ParticleSystem>().colorOverLifetime;
        }
        else
        {
            matCol = _normalParticlePoolList[_normalParticlePoolIndex].GetComponent<ParticleSystem>().colorOverLifetime;
        }

        // The gradient index follows the brick type: 0 regular, 1 bonus, 2 hard, 3 tall, 4
        // randomize direction. An indestructible brick only logs an error and keeps the previous
        // gradient.
        switch (bType)
        {
            case Brick.B_TYPE.REGULAR:
                matCol.color = _particleGradientList[0];
                break;

            case Brick.B_TYPE.PUP_BONUS:
                matCol.color = _particleGradientList[1];
                break;

            case Brick.B_TYPE.HARD:
                matCol.color = _particleGradientList[2];
                break;

            case Brick.B_TYPE.TALL:
                matCol.color = _particleGradientList[3];
                break;

            case Brick.B_TYPE.RANDOMIZE_DIRECTION:
                matCol.color = _particleGradientList[4];
                break;

            case Brick.B_TYPE.INDESTRUCTIBLE:
                Debug.LogError("This birck can't be destroyed!");
                break;
        }

        if (b.Mode == Ball.B_MODE.SUPERBALL)
        {
            _superballParticlePoolList[_superBallParticlePoolIndex].transform.position = pos;
            _superballParticlePoolList[_superBallParticlePoolIndex].transform.LookAt(pos + dir);
            _superballParticlePoolList[_superBallParticlePoolIndex].GetComponent<ParticleSystem>().Play();
            // Each pool is used round robin: the index wraps to 0 after the last system, so with 4
            // systems the fifth hit reuses the first.
            _superBallParticlePoolIndex = (_superBallParticlePoolIndex + 1) % _superballParticlePoolList.Count;
        }
        else if (b.Mode == Ball.B_MODE.FIREBALL)
        {
            _fireballParticlePoolList[_fireballParticlePoolIndex].transform.position = pos;
            _fireballParticlePoolList[_fireballParticlePoolIndex].transform.LookAt(pos + dir);
            _fireballParticlePoolList[_fireballParticlePoolIndex].GetComponent<ParticleSystem>().Play();
            _fireballParticlePoolIndex = (_fireballParticlePoolIndex + 1) % _fireballParticlePoolList.Count;
        }
        else
        {
            _normalParticlePoolList[_normalParticlePoolIndex].transform.position = pos;
            _normalParticlePoolList[_normalParticlePoolIndex].transform.LookAt(pos + dir);
            _normalParticlePoolList[_normalParticlePoolIndex].GetComponent<ParticleSystem>().Play();
            _normalParticlePoolIndex = (_normalParticlePoolIndex + 1) % _normalParticlePoolList.Count;
        }
    }

    /// End level/game management
    public void ShowInstructions(bool show)
    {
        // A level with tips shows them and enters INSTRUCTIONS, where Update starts play after the
        // show time; a level without tips starts play at once.
        if (show)
        {
            if (_levelDescrList[_currentLvlIndex].TipList.Count != 0)
            {
                UIHelper.Instance.ShowInstructionsTip(_levelDescrList[_currentLvlIndex].TipList, true);
                _state = GAME_STATE.INSTRUCTIONS;

            }
            else
            {
                StartGame();
            }
        }
        else
        {
            UIHelper.Instance.ShowInstructions(false);
        }
    }
    public void LevelFinished()
    {
        UIHelper.Instance.ShowLevelFinishedCanvas(true);

        // Every ball is hidden, but the loop below stops above index 0, so the first ball stays in
        // _ballList for the next level and the rest go back to the pool.
        foreach (var item in _ballList)
        {
            item.Dissapear();
        }

        for (int i = _ballList.Count - 1; i > 0; i--)
        {
            _ballPoolList.Add(_ballList[i]);
            _ballList.RemoveAt(i);
        }

        CleanupPowerups();

        _timer = 0.0f;
        _state = GAME_STATE.LEVEL_FINISHED;
        // The player stays idle until StartGame sets it running again.
        _playerC.SetState(Playercontroller.P_STATE.IDLE);
    }
    public void StartNextLevel()
    {
        UIHelper.Instance.ShowLevelFinishedCanvas(false);

        // The scenario root is switched off only when this is the last level or the next level has
        // a different LevelSize, so consecutive levels of one size keep the same root active.
        if (_currentLvlIndex == _levelDescrList.Count - 1 || _levelDescrList[_currentLvlIndex].LevelSize != _levelDescrList[_currentLvlIndex + 1].LevelSize)
        {
           _scenarioRootList[(int)_levelDescrList[_currentLvlIndex].LevelSize].SetActive(false);
        }

        // Indestructible bricks are hidden here because they never pass through BrickDestroyed.
        foreach (var indestructible in _brickPoolList.FindAll(b=> b._Type == Brick.B_TYPE.INDESTRUCTIBLE))
        {
            indestructible.gameObject.SetActive(false);
        }

        // The index wraps, so play returns to the first level after the last one.
        _currentLvlIndex = (_currentLvlIndex + 1) % _levelDescrList.Count;

        SpawnBricks();
        FetchLevelElements();
        SetLevelTextures();
        _playerC.ResetPlayer();

        // The remaining count is reset for the new layout before ShowInstructions can start play.
        _spawnedBricks = _levelDescrList[_currentLvlIndex].BrickDescrList.FindAll(b => b._Type != Brick.B_TYPE.INDESTRUCTIBLE).Count; 

        ShowInstructions(true);
    }

    /// Powerup Effect management
    public void SetFireBallExplosion(Vector3 pos , Ball b)
    {
        // The sphere cast starts at pos with a zero sweep length, so only bricks-mask hits around
        // pos within _fireballRadius count; of those, only Brick-tagged ones with Hp above zero
        // are damaged.
        Ray r = new Ray(pos, Vector3.forward);

        Brick br = null;
        foreach (var brick in Physics.SphereCastAll(r,_fireballRadius,0f, _bricksMask))
        {
            if (brick.collider.CompareTag("Brick"))
            {


                br = brick.collider.GetComponent<Brick>();
                if (br.Hp > 0)
                {
                    switch (br._Type)
                    {
                        case Brick.B_TYPE.REGULAR:
                        case Brick.B_TYPE.PUP_BONUS:
                            // Explosion particles start slightly above the brick and point away
                            // from the blast centre.
                            SetBrickExplosion(br.transform.position+Vector3.up * 0.1f, (br.transform.position - pos).normalized, br._Type, b);
                            br.BrickDamaged(b);
                            break;
                        case Brick.B_TYPE.HARD:
                            // Hard bricks take damage first and show the explosion only if that
                            // hit destroyed them.
                            br.BrickDamaged(b);
                            if (br.Hp <= 0)
                            {
                                SetBrickExplosion(br.transform.position + Vector3.up * 0.1f, (br.transform.position - pos).normalized, br._Type, b);
                            }
                            break;
                        case Brick.B_TYPE.RANDOMIZE_DIRECTION:
                            SetBrickExplosion(br.transform.position + Vector3.up * 0.1f, (br.transform.position - pos).normalized, br._Type, b);
                            br.BrickDamaged(b);
                            break;
                        case Brick.B_TYPE.TALL:
                            SetBrickExplosion(br.transform.position + Vector3.up * 0.1f, (br.transform.position - pos).normalized, br._Type, b);
                            br.BrickDamaged(b);
                            break;
                        case Brick.B_TYPE.INDESTRUCTIBLE:
                            //Not destroyables
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        _fireBallExplosionPs.transform.position = pos;
        _fireBallExplosionPs.Play();

        AudioController.Play("aud_explosion");
    }
    public void SetPowerupEffect(Powerup.PU_TYPE pt)
    {

        //Ball Pop from pool, random location at less or equal player
        List<Ball> tempList = new List<Ball>();

        switch (pt)
        {
            case Powerup.PU_TYPE.ADDBALL:


                Debug.Log("Current ball poolindex: " + _currentBallPoolIndex);
                // Only balls level with or ahead of the player on z are candidates.
                // _currentBallPoolIndex stays 0 in this class, so the first pooled ball is used,
                // and nothing spawns when the pool or the candidate list is empty.
                tempList = _ballList.FindAll(b=> b.transform.position.z >= _playerC.transform.position.z);

                if (tempList != null && tempList.Count > 0 && _currentBallPoolIndex < _ballPoolList.Count)
                {
                    Ball bl = tempList[UnityEngine.Random.Range(0, tempList.Count)];
                    // The new ball mirrors the parent's x direction and always heads forward on z.
                    // An x smaller than the threshold is pushed out to it: a threshold of 0.3 and
                    // x of 0.1 give -0.3, and x of 0 also gives -0.3 because Mathf.Sign(0) is 1.
                    if (Mathf.Abs(bl.Dir.x) < Mathf.Abs(_addBallDirThreshold))
                    {
                        _ballPoolList[_currentBallPoolIndex].InitBall(bl.transform.position, new Vector2(-Mathf.Sign (bl.Dir.x)* _addBallDirThreshold, Mathf.Abs(bl.Dir.z)));
                    }
                    else
                    {
                        _ballPoolList[_currentBallPoolIndex].InitBall(bl.transform.position, new Vector2(-bl.Dir.x, Mathf.Abs(bl.Dir.z)));
                    }

                    _ballPoolList[_currentBallPoolIndex].gameObject.SetActive(true);

                    _ballList.Add(_ballPoolList[_currentBallPoolIndex]);
                    _ballPoolList.RemoveAt(_currentBallPoolIndex);
                }
                else
                {
                    Debug.Log("__________________no ball spawned because: " + tempList.Count);
                }
                break;
            case Powerup.PU_TYPE.SUPERBALL:
                // A regular ball is preferred, then a fireball; if every ball is already a
                // superball, nothing changes.
                foreach (var item in _ballList)
                {
                    if (item.Mode == Ball.B_MODE.REGULAR)
                    {
                        tempList.Add(item);
                    }
                }

                if (tempList.Count == 0)
                {
                    foreach (var item in _ballList)
                    {
                        if (item.Mode == Ball.B_MODE.FIREBALL)
                        {
                            tempList.Add(item);
                        }
                    }
                }

                if (tempList.Count > 0)
                {
                    tempList[UnityEngine.Random.Range(0, tempList.Count)].SetMode(Ball.B_MODE.SUPERBALL);
                }

                break;

            case Powerup.PU_TYPE.FIREBALL:

                // A regular ball is preferred, then a superball; if every ball is already a
                // fireball, nothing changes.
                foreach (var item in _ballList)
                {
                    if (item.Mode == Ball.B_MODE.REGULAR)
                    {
                        tempList.Add(item);
                    }
                }

                if (tempList.Count == 0)
                {
                    foreach (var item in _ballList)
                    {
                        if (item.Mode == Ball.B_MODE.SUPERBALL)
                        {
                            tempList.Add(item);
                        }
                    }
                }

                if (tempList.Count > 0)
                {
                    tempList[UnityEngine.Random.Range(0, tempList.Count)].SetMode(Ball.B_MODE.FIREBALL);
                }
                break;
            case Powerup.PU_TYPE.ENLARGER:
                _playerC.EnlargeCapsule(true);
                break;
            case Powerup.PU_TYPE.BLACKHOLE:
                break;
            default:
                break;
        }
    }

    /// Out of bounds
    public bool CheckBall(Ball b)
    {
        // True only when one active ball remains, whichever ball is passed in.
        if (_ballList.Count == 1)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// Powerup Pool management
    public void SpawnPowerup(Vector3 pos, Powerup.PU_TYPE pt)
    {
        // The slot at _currentPowerupPoolIndex is filled. When that is the last slot,
        // _pupPoolWindowIncrement inactive copies are appended under the first powerup's parent,
        // so a pool of 5 grows to 8 with an increment of 3. The increment must be at least 1 for
        // the next spawn to have a slot.
        _powerupPoolList[_currentPowerupPoolIndex].SetupPowerup(pt, pos);
        _powerupPoolList[_currentPowerupPoolIndex].gameObject.SetActive(true);

        // If the next spawn is out of the pool bounds we extend it with N more
        if (_currentPowerupPoolIndex == _powerupPoolList.Count - 1)
        {
            for(int i=0; i < _pupPoolWindowIncrement; ++i)
            {
                _powerupPoolList.Add(Instantiate(_pupPrefab, _powerupPoolList[0].transform.parent));
                _powerupPoolList[_powerupPoolList.Count - 1].gameObject.SetActive(false);
            }
        }
        _currentPowerupPoolIndex++;

    }

    public void PowerupDestroyed(Powerup pup)
    {
        // Skipping powerups that are not running keeps one from being returned twice, which would
        // push the free index below the real active count.
        if (pup._State != Powerup.PU_STATE.RUN)
            return;

        // The powerup moves to the slot just below the old free index, which becomes the first
        // free slot: active A,B,C with A destroyed gives B,C,A and an index of 2.
        _currentPowerupPoolIndex--;
        _powerupPoolList.Remove(pup);
        _powerupPoolList.Insert(_currentPowerupPoolIndex, pup);
        pup._State = Powerup.PU_STATE.IDLE;
        pup.gameObject.SetActive(false);
    }

    /// Slider update
    public void UpdateBallSpeed(float ratio)
    {
        // Linear map of the slider ratio: with 5 and 15, a ratio of 0.5 gives 10; the ratio is not
        // clamped, so 1.2 gives 17. The null check covers calls made before InitGameData creates
        // the list.
        Instance.BallSpeedValue = _minBallSpeed + (_maxBallSpeed - _minBallSpeed) * ratio;

        if (_ballList != null)
        {
            foreach (var item in _ballList)
            {
                item.Speed = Instance.BallSpeedValue;
            }

        }
    }
    public void UpdateCapsuleSpeed(float ratio)
    {
        float updatedSpeed = _minCapsuleSpeed + (_maxCapsuleSpeed - _minCapsuleSpeed) * ratio;

        // Looked up on demand when called before InitGameData has set _playerC.
        if (_playerC == null)
        {
            _playerC = GameObject.FindGameObjectWithTag("Player").GetComponent<Playercontroller>();
        }

        _playerC.Speed = updatedSpeed;
        
    }

    public void Pause(bool pause)
    {
        // The character model is found by the Male tag, or else by the Female tag.
        GameObject model = GameObject.FindGameObjectWithTag("Male");
        if (model == null)
        {
            model = GameObject.FindGameObjectWithTag("Female");
        }
        
        // The state checks keep a second pause from overwriting _lastState with PAUSED; the menu,
        // balls, powerups and player still receive the pause flag on every call.
        if (pause && _state != GAME_STATE.PAUSED)
        {
            _lastState = _state;
            _state = GAME_STATE.PAUSED;
            UnityEngine.Cursor.visible = true;
            model.GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
        }
        else if (!pause && _state == GAME_STATE.PAUSED)
        {
            _state = _lastState;
            // On resume, the cursor stays visible only if the sliders are shown.
            UnityEngine.Cursor.visible = UIHelper.Instance.SlidersShown;
            model.GetComponentInChildren<SkinnedMeshRenderer>().enabled = true;
        }

        
        UIHelper.Instance.ShowPauseMenu(pause);
        // Pause balls and powerups

        foreach (var ball in _ballList)
        {
            ball.Pause(pause);
        }

        // Every pooled powerup, active or not, receives the flag.
        foreach (var pup in _powerupPoolList)
        {
            pup.Pause(pause);
        }

        _playerC.Pause(pause);
    }

    /// Other gameobject Materials required
    public Material GetBrickMaterial(Brick.B_TYPE bt, bool damaged = false)
    {
        // Damaged hard bricks use the first damaged material; otherwise the enum value indexes
        // _brickTypeBaseMat, so that list must follow B_TYPE order.
        if (bt == Brick.B_TYPE.HARD && damaged)
        {
            return _hardDamagedMatList[0];
        }

        return _brickTypeBaseMat[(int)bt];
    }
    public Material GetPowerupMat(Powerup.PU_TYPE pt)
    {
        // Indexed by the PU_TYPE value, so _powerupMatList must follow that enum's order.
        return _powerupMatList[(int)pt];
    }

    /// Reset management
    public void CleanupPowerups()
    {
        // Walking down from the last active slot leaves each returned powerup in the slot it
        // already holds, so the slots still to be visited do not shift.
        int activeCount = _currentPowerupPoolIndex;
        for (int i = activeCount - 1; i >= 0; i--)
        {
            PowerupDestroyed(_powerupPoolList[i]);
        }
    }

    public void ResetInstructionsTimer()
    {
        // In INSTRUCTIONS this restarts the countdown to StartGame.
        _timer = 0f;
    }

    public bool RankScreenEnabled ()
    {
        // True while the ranking HUD, switched on by CloseSDK, is active in the hierarchy.
        return _rH.gameObject.activeInHierarchy;
    }
    /// Public members
    ///  Get and Set calls
    public LevelDescr CurrentLvl { get { return _levelDescrList[_currentLvlIndex]; } private set { } }
    public List<LevelDescr> LevelDataList { get { return _levelDescrList; } private set { } }
    public Transform BallPool { get { return _ballPool; } private set { } }
    /// <summary>
    /// The public setter lets other scripts change the state directly, without the _lastState
    /// bookkeeping done in Pause.
    /// </summary>
    public GAME_STATE _State { get { return _state; } set { _state = value; } }
    public Playercontroller PlayerC { get { return _playerC; } private set { _playerC = value; } }
    public int Score { get { return _score; } private set { } }
    public Gradient SuperballGrad { get { return _superballGrad; } private set { _superballGrad = value; } }
    public Gradient FireballGrad { get { return _fireballGrad; } private set { _fireballGrad = value; } }
    public Material RegularMat { get { return _regularballMat; } private set { } }
    public Material FireballMat { get { return _fireballMat; } private set { } }
    public Material SuperballMat { get { return _superballMat; } private set { } }
    public List<Material> HardBlockDamagedMatList { get { return _hardDamagedMatList; } private set { } }
    public string Version { get { return _version; } private set { } }
    /// <summary>
    /// Holds the stored slider value read in StartSDK until UpdateBallSpeed replaces it with the
    /// mapped speed.
    /// </summary>
    public float BallSpeedValue { get { return _ballSpeedValue; } set { _ballSpeedValue = value; } }
    public LayerMask BricksMask { get { return _bricksMask; } private set { } }
    public LayerMask WallMask { get { return _wallMask; } private set { } }

}
