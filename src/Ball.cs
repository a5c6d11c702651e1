/*
 * Drives one ball through a per-frame state machine over B_STATE. SPAWNING fades the ball in on
 * the paddle while a countdown runs, PLAY moves it along a 2D direction on the XZ plane, and
 * DISSAPEAR fades it out before it is idled or destroyed. Collisions are routed by tag to reflect
 * the direction off walls, the paddle and bricks. B_MODE chooses the material, trail and sound,
 * and whether bricks are passed through. GameMgr.CheckBall decides whether a lost ball comes back
 * or is removed, and Brick.SolveBrickCollision applies damage.
 */
using UnityEngine;

/// <summary>
/// Ball object.
/// Collides states with other objects and other utilities.
/// </summary>
public class Ball : MonoBehaviour 
{
    #region Variables
    [SerializeField]
    private AnimationCurve _spawningFadeAC;

    [SerializeField]
    private float _speed;

    /// <summary>
    /// Total length of the spawn countdown and fade-in, split into _countdownTimes equal ticks.
    /// </summary>
    [SerializeField]
    private float _spawnTime;

    [SerializeField]
    private float _dissapearTime;

    [SerializeField]
    private float _rotSpeedFactor;

    /// <summary>
    /// Scales the ball's local x offset from the paddle into the launch angle.
    /// </summary>
    [SerializeField]
    private float _startOffsetDir;

    [SerializeField]
    private int _countdownTimes;


    /// <summary>
    /// Seconds during which brick collisions are ignored after one contact hit several bricks.
    /// </summary>
    [SerializeField]
    private float _brickMultiCollisionCooldown;

    public enum B_MODE { REGULAR, SUPERBALL, FIREBALL };
    public enum B_STATE { IDLE, SPAWNING, PLAY, DISSAPEAR, PAUSED }

    private B_MODE _mode;
    private B_STATE _state;
    private B_STATE _lastState;
    private Material _mat;

    /// <summary>
    /// _dir.x maps to world X and _dir.y to world Z; the ball never moves in Y.
    /// </summary>
    private Vector2 _dir;

    private float _timer;
    private float _countdownTimer;
    private int _countdownIndex;

    private TrailRenderer _tR;

    private float _cooldownTimer;
    private bool _avoidBrickCollisions;
    #endregion

    #region Getters / Setters
    public B_MODE Mode {
        get {
            return _mode;
        }
        set {
            _mode = value;
        }
    }

    /// <summary>
    /// Converts between the 2D direction and a world vector, with _dir.y in z.
    /// </summary>
    public Vector3 Dir {
        get {
            return new Vector3(_dir.x, 0f, _dir.y);
        }
        set {
            _dir = new Vector2(value.x, value.z);
        }
    }

    public float Speed {
        get {
            return _speed;
        }
        set {
            _speed = value;
        }
    }
    #endregion

    #region MonoBehaviour functions
    /// <summary>
    /// Fills only caches that are still empty, since RespawnBall, SetMode or InitBall may already
    /// have set them.
    /// </summary>
    void Start () {
	    if ( _mat == null ) {
            _mat = GetComponent<Renderer>().material;
        }

        if ( _tR == null ) {
            _tR = GetComponent<TrailRenderer>();
        }
	}

    void Update() {
        switch ( _state ) {
            case B_STATE.IDLE:
            break;

            case B_STATE.SPAWNING:
                _timer += Time.deltaTime;
                _countdownTimer += Time.deltaTime;

                // Ticks every _spawnTime/_countdownTimes seconds; e.g. 3 s and 3 ticks give one
                // tick about every second, taking _countdownIndex from 3 down to 0.
                if ( _countdownTimer >= _spawnTime / (float)_countdownTimes ) {
                    _countdownTimer = 0;
                    _countdownIndex--;

                    UIHelper.Instance.ShowCountdown(_countdownIndex, _spawnTime/(float)_countdownTimes);

                    // The rigidbody that RespawnBall put to sleep is woken on each tick.
                    GetComponent<Rigidbody>().WakeUp();
                }

                // Alpha follows the fade curve over normalized spawn time; Mathf.Lerp clamps its
                // parameter, so curve values outside 0..1 still give an alpha within 0..1.
                _mat.color = new Color(1f, 1f, 1f, Mathf.Lerp(0f, 1f, _spawningFadeAC.Evaluate(_timer/_spawnTime)));
                if ( _timer >= _spawnTime ) {
                    UIHelper.Instance.HideCountdown();

                    GetComponent<Renderer>().material = GameMgr.Instance.RegularMat;

                    _state = B_STATE.PLAY;
                    // The ball is still a child of the paddle here, so localPosition.x is its
                    // offset from it; e.g. x 0.5 with _startOffsetDir 1 gives (0.5, 1), normalized
                    // to about (0.447, 0.894).
                    _dir = new Vector2(transform.localPosition.x * _startOffsetDir, 1f).normalized;
                    transform.LookAt(transform.position + Vector3.forward * _dir.y + Vector3.right * _dir.x);
                    // Reparenting to BallPool stops the ball from following the paddle once it is
                    // launched.
                    transform.parent = GameMgr.Instance.BallPool;

                    AudioController.Play("aud_ball_01");
                }
            break;

            case B_STATE.PLAY:
                // Counts down the cooldown set by a multi-brick hit and enables brick collisions
                // again when it runs out.
                if ( _avoidBrickCollisions ) {
                    _cooldownTimer += Time.deltaTime;
                    if ( _cooldownTimer >= _brickMultiCollisionCooldown ) {
                        _cooldownTimer = 0;
                        _avoidBrickCollisions = false;
                    }
                }
                // Moves the transform directly at _speed units per second along _dir.
                transform.position += (Vector3.forward * _dir.y + Vector3.right * _dir.x) * _speed * Time.deltaTime;
                transform.Rotate(Vector3.right * _speed * _rotSpeedFactor * Time.deltaTime, Space.Self);
            break;

            case B_STATE.DISSAPEAR:
                _timer += Time.deltaTime;
                _mat.color = new Color(1f, 1f, 1f, Mathf.Lerp(1f, 0f, _spawningFadeAC.Evaluate(_timer/_dissapearTime)));
                // When the fade ends, a ball that GameMgr still accepts through CheckBall is only
                // deactivated; otherwise DestroyBall reports it.
                if ( _timer >= _dissapearTime ) {
                    if (GameMgr.Instance.CheckBall(this)) {
                        _state = B_STATE.IDLE;
                        gameObject.SetActive(false);
                    } 
                    else {
                        DestroyBall();
                    }
                }
            break;
        }
    }

    void OnCollisionEnter(Collision col) {
        // Any collider not tagged Player, Brick or DeathZone is handled as a wall.
        if ( col.collider.CompareTag("Player") ) {
            BallCollidedAgainstPlayer(col);
        } 
        else if ( col.collider.CompareTag("Brick") ) {
            BallCollidedAgainstBrick(col);
        }
        else if ( col.collider.CompareTag("DeathZone") ) {
            // If CheckBall allows it, the ball respawns and powerups and paddle are reset;
            // otherwise the ball is removed.
            if (GameMgr.Instance.CheckBall(this)) {
                RespawnBall();
                GameMgr.Instance.CleanupPowerups();
                GameMgr.Instance.PlayerC.ResetPlayer();               
            }
            else {
                DestroyBall();
            }
        }
        else {
            BallCollidedAgainstWall(col);
        }
    }
    #endregion
    #region Collision functions
    public void BallCollidedAgainstBrick(Collision col) {
        // Ignored outside PLAY and during the cooldown after a multi-brick hit.
        if ( _state != B_STATE.PLAY || _avoidBrickCollisions ) {
            return;
        }

        col.transform.GetComponent<Brick>().SolveBrickCollision(this);

        // A zero-length sphere cast, with the ball's scale as radius, collects overlapping bricks
        // on BricksMask; every one other than the brick touched is also hit, and any such extra
        // hit starts the cooldown so the collision events that follow are ignored.
        RaycastHit[] spCastResult = Physics.SphereCastAll(transform.position, transform.lossyScale.x, Vector3.one, 0f, (int)GameMgr.Instance.BricksMask);
        for ( int i = 0; i < spCastResult.Length; i++ ) {
            if ( spCastResult[i].transform != col.transform ) {
                spCastResult[i].transform.GetComponent<Brick>().SolveBrickCollision(this);

                _avoidBrickCollisions = true;
                _cooldownTimer = 0f;
            }
        }

        // A superball keeps its course through bricks and bounces only off indestructible ones;
        // other modes always bounce.
        if ( _mode != B_MODE.SUPERBALL || _mode == B_MODE.SUPERBALL && col.collider.GetComponent<Brick>()._Type == Brick.B_TYPE.INDESTRUCTIBLE ) {
            // One axis flips per hit, z tested first, when the contact normal opposes that
            // component; e.g. _dir (0.6, 0.8) meeting a normal of (0, 0, -1) becomes (0.6, -0.8).
            if ( col.contacts[0].normal.z > 0f && _dir.y < 0f || col.contacts[0].normal.z < 0f && _dir.y > 0f) {
                _dir.y *= -1f;
            }
            else if ( col.contacts[0].normal.x > 0f && _dir.x < 0f || col.contacts[0].normal.x < 0f && _dir.x > 0f) {
                _dir.x *= -1f;
            }

            Debug.Log("Result dir after brick col: "+_dir.x+" / "+_dir.y);

            // Facing along _dir makes the local spin in Update roll the ball in its direction of
            // travel.
            transform.LookAt(transform.position + Vector3.forward * _dir.y + Vector3.right * _dir.x);
        }
    }

    public void BallCollidedAgainstWall(Collision col) {
        if ( _state != B_STATE.PLAY ) {
            return;
        }

        // Side walls flip the x component; every other wall flips the z component stored in
        // _dir.y.
        if ( col.collider.CompareTag("SideWall") ) {
            _dir = new Vector2(-_dir.x, _dir.y);
        }
        else {
            _dir = new Vector2(_dir.x, -_dir.y);
        }

        transform.LookAt(transform.position + Vector3.forward * _dir.y + Vector3.right * _dir.x);

        switch (_mode) {
            case B_MODE.REGULAR:
                AudioController.Play("aud_ball_regular_wall");
                break;
            case B_MODE.FIREBALL:
                AudioController.Play("aud_fire_ball");
                break;
            case B_MODE.SUPERBALL:
                AudioController.Play("aud_iron_ball_wall_01");
                break;
        }
    }

    public void BallCollidedAgainstPlayer(Collision col) {
        if ( _state != B_STATE.PLAY ) {
            return;
        }

        Vector3 deviation = Vector3.zero;
        // A ball at or beyond the paddle's centre in z has its z component flipped before the
        // deviation is added.
        if ( transform.position.z >= col.transform.position.z ) {
            _dir.y *= -1f;
        }

        deviation = GameMgr.Instance.PlayerC.GetDeviationVector(col.contacts[0].point);

        // The paddle's deviation for the contact point and its inertia are added, then the sum is
        // normalized; e.g. _dir (0, 1) with deviation x 0.5 and no inertia gives (0.5, 1),
        // normalized to about (0.447, 0.894).
        _dir = _dir + deviation.x * Vector2.right + deviation.z * Vector2.up + GameMgr.Instance.PlayerC.GetInertiaVector();
        _dir.Normalize();

        // If a raycast from the ball along _dir meets WallMask within 0.6 units, x is flipped to
        // steer away from the wall.
        if ( Physics.Raycast(transform.position, Dir, 0.6f, (int)GameMgr.Instance.WallMask) ) {
            _dir.x *= -1f;
        }

        transform.LookAt(transform.position + Vector3.forward * _dir.y + Vector3.right * _dir.x);

        switch (_mode) {
            case B_MODE.REGULAR:
                AudioController.Play("aud_ball_regular_wall");
                break;
            case B_MODE.FIREBALL:
                AudioController.Play("aud_fire_ball");
                break;
            case B_MODE.SUPERBALL:
                AudioController.Play("aud_iron_ball_wall_01");
                break;
        }
    }
    #endregion
    #region Inits, dissapear, custom functions...
    /// <summary>
    /// Parents the ball to the paddle so it rides along during the countdown, and sleeps the
    /// rigidbody until the first tick wakes it; the countdown index always starts at 3.
    /// </summary>
    public void RespawnBall() {
        transform.position = GameMgr.Instance.GetBallSpPos();
        transform.parent = GameMgr.Instance.PlayerC.transform;
        _state = B_STATE.SPAWNING;
        SetMode(B_MODE.REGULAR);

        _timer = 0f;
        _countdownTimer = 0;
        _countdownIndex = 3;

        UIHelper.Instance.ShowCountdown(_countdownIndex, _spawnTime/(float)_countdownTimes);

        _mat = GetComponent<Renderer>().material;
        GetComponent<Rigidbody>().Sleep();
    }

    /// <summary>
    /// Starts the fade-out; Update finishes it after _dissapearTime seconds.
    /// </summary>
    public void Dissapear() {
        _timer = 0f;
        _state = B_STATE.DISSAPEAR;
        _mat = GetComponent<Renderer>().material;
    }

    /// <summary>
    /// Deactivates the ball and hands it back to GameMgr through BallDestroyed.
    /// </summary>
    public void DestroyBall() {
        Debug.Log("Destroy Ball");
        _state = B_STATE.IDLE;
        gameObject.SetActive(false);

        GameMgr.Instance.BallDestroyed(this);
    }

    /// <summary>
    /// Fetches the trail lazily because this can run before Start; fireball and superball get their
    /// own material and trail gradient, while regular turns the trail off.
    /// </summary>
    public void SetMode(B_MODE m) {
        _mode = m;
        if ( _tR == null ) {
            _tR = GetComponent<TrailRenderer>();
        }
        switch ( m ) {
            case B_MODE.SUPERBALL:
                GetComponent<Renderer>().material = GameMgr.Instance.SuperballMat;
                _tR.colorGradient = GameMgr.Instance.SuperballGrad;
                _tR.enabled = true;
            break;
            case B_MODE.FIREBALL:
                GetComponent<Renderer>().material = GameMgr.Instance.FireballMat;
                _tR.colorGradient = GameMgr.Instance.FireballGrad;
                _tR.enabled = true;
            break;
            case B_MODE.REGULAR:
                GetComponent<Renderer>().material = GameMgr.Instance.RegularMat;
                _tR.enabled = false;
            break;
        }
    }
    #endregion

    /// <summary>
    /// Puts a ball straight into PLAY with the given direction and GameMgr's speed, skipping the
    /// spawn countdown.
    /// </summary>
    public void InitBall(Vector3 pos, Vector2 startDir) {
        if ( _tR == null ) {
            _tR = GetComponent<TrailRenderer>();
        }

        transform.position = pos;

        _dir = startDir;
        _speed = GameMgr.Instance.BallSpeedValue;

        _state = B_STATE.PLAY;

        SetMode(B_MODE.REGULAR);
        AudioController.Play("aud_ball_01");
    }

    /// <summary>
    /// The state before pausing is saved so resuming restores it; calling with true while already
    /// paused, or with false while not paused, does nothing.
    /// </summary>
    public void Pause(bool pause) {
        if ( pause && _state != B_STATE.PAUSED ) {
            _lastState = _state;
            _state = B_STATE.PAUSED;
        }
        else if ( !pause && _state == B_STATE.PAUSED ) {
            _state = _lastState;
        }
    }
}
