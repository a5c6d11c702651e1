/*
 * Holds the inspector-authored description of one level and exposes it through properties: size,
 * index, brick placements, powerup odds, background texture, ground and wall materials and tips.
 * Start turns the powerup probabilities into a cumulative list, SpawnRatioIntervalList. Its bounds
 * split 0 to 1 into one slice per powerup entry, in list order, each slice as wide as that entry's
 * _Prob.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelDescr : MonoBehaviour
{

    public enum L_SIZE
    {
        SMALL,
        MEDIUM,
        LARGE
    }

    [System.Serializable]
    public class BrickDescr
    {
        public Brick.B_TYPE _Type;
        public Vector3 _Pos;
    }

    [System.Serializable]
    public class PowerupDescr
    {
        public Powerup.PU_TYPE _Type;
        public float _Prob;
    }
	
    [SerializeField]
    private L_SIZE                      _size;
    
    [SerializeField]
    private int                         _levelIndex;

    [SerializeField]
    private List<BrickDescr>            _brickDescrList;
    [SerializeField]
    private List<PowerupDescr>          _powerupDescrList;
    [SerializeField]
    private Texture                     _bgTexture;
    [SerializeField]
    private Material                    _groundMat;
    [SerializeField]
    private Material                    _wallMat;
    [SerializeField]
    private List<UIHelper.TIP_TYPE>     _tipList;

    /// <summary>
    /// Null until Start runs, so SpawnRatioIntervalList returns null before then.
    /// </summary>
    private List<float>                 _spawnRatioIntervalList;



    private void Start()
    {
        //Compute powerup spawn probability intervals
        //Must sum 1.0f
        float prevValue = 0.0f;
        // Example: probabilities 0.5, 0.3 and 0.2 produce 0.5, 0.8 and 1.0.
        _spawnRatioIntervalList = new List<float>();
        foreach(PowerupDescr pd in _powerupDescrList)
        {
            prevValue += pd._Prob;
            _spawnRatioIntervalList.Add(prevValue);
        }
        // Only a non-empty list is checked. A sum that differs from 1 by 0.001 or more logs an
        // error, but the computed list is still kept.
        if(_powerupDescrList.Count != 0)
            if(Mathf.Abs(1.0f - prevValue) >= 0.001f)
                Debug.LogError("Review powerup chance list for lvl: " + _levelIndex);
    }
    public List<BrickDescr> BrickDescrList
    {
        get
        {
            return _brickDescrList;
        }
        private set
        {
            _brickDescrList = value;
        }
    }
    public List<PowerupDescr> PowerupDescrList
    {
        get
        {
            return _powerupDescrList;
        }
        private set
        {
            _powerupDescrList = value;
        }
    }
    public Texture BgTexture
    {
        get
        {
            return _bgTexture;
        }
        private set
        {
            _bgTexture = value;
        }
    }
    public Material GroundMat
    {
        get
        {
            return _groundMat;
        }
        private set
        {
            _groundMat = value;
        }
    }
    public Material WallMat
    {
        get
        {
            return _wallMat;
        }
        private set
        {
            _wallMat = value;
        }
    }
    public List<float> SpawnRatioIntervalList
    {
        get
        {
            return _spawnRatioIntervalList;
        }
        private set
        {
            _spawnRatioIntervalList = value;
        }
    }
    public L_SIZE LevelSize
    {
        get
        {
            return _size;
        }
        private set
        {
            _size = value;
        }
    }
    public List<UIHelper.TIP_TYPE> TipList
    {
        get
        {
            return _tipList;
        }

        // Unlike the other properties, this setter is public.
        set
        {
            _tipList = value;
        }
    }
    public int LevelIndex
    {
        get
        {
            return _levelIndex;
        }

        private set
        {
            _levelIndex = value;
        }
    }
}
