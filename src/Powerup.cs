using UnityEngine;

public class Powerup : MonoBehaviour {

    public enum PU_TYPE
    {
        ADDBALL,    // Spawns an extra ball
        SUPERBALL,  // Ball ignores collisions with bricks
        FIREBALL,   // Ball leaves a trail of fire that damages all bricks it collides with
        ENLARGER,   // Player capsule enlarges 
        BLACKHOLE   // Spawn an attractor in Y position of the powerup along center X axis
    }

    [SerializeField]
    private float _speed;
    [SerializeField]
    private float _rotSpeedFactor;      //Rotation speed depending on ball speed
    [SerializeField]
    private float _ballSpeedFactor;     //Percentage of Ball speed


    private PU_TYPE _type;

    public enum PU_STATE
    {
        IDLE,
        RUN,
        PAUSED
    }
    private PU_STATE _state;
    private PU_STATE _lastState;

    private Vector3 _dir;

    // Update is called once per frame
    void Update()
    {
        if (_state == PU_STATE.RUN)
        {
            transform.position += _dir * _speed * Time.deltaTime;
            transform.Rotate(Vector3.up * _speed * _rotSpeedFactor * Time.deltaTime, Space.World);
        }
    }
    private void OnCollisionEnter(Collision other)
    {
        if (other.collider.CompareTag("Player"))
        {
            GameMgr.Instance.SetPowerupEffect(_type);
            GameMgr.Instance.PowerupDestroyed(this);
        }
        else if (other.collider.CompareTag("DeathZone"))
        {
            GameMgr.Instance.PowerupDestroyed(this);
        }
    }

    public void SetupPowerup(Powerup.PU_TYPE pt, Vector3 pos)
    {  
        _type = pt;
        GetComponent<Renderer>().material = GameMgr.Instance.GetPowerupMat(pt);
        transform.position = pos;
        _state = PU_STATE.RUN;
        _dir = -Vector3.forward;
        _speed = GameMgr.Instance.BallSpeedValue * _ballSpeedFactor;
        
    }

    public void Pause(bool pause)
    {
        if (pause && _state != PU_STATE.PAUSED)
        {
            _lastState = _state;
            _state = PU_STATE.PAUSED;
        }
        else if (!pause && _state == PU_STATE.PAUSED)
        {
            _state = _lastState;
        }
    }

    public Powerup.PU_TYPE _Type
    {
        get
        {
            return _type;
        }

        set
        {
            _type = value;
        }
    }
    public PU_STATE _State
    {
        get
        {
            return _state;
        }
        set
        {
            _state = value;
        }
    }
}
