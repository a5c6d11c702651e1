/*
 * Models one brick whose B_TYPE sets its hit points, material and sound, and how it reacts when a
 * ball hits it. Ball calls SolveBrickCollision, which uses BrickDamaged to remove one hit point.
 * The brick then either shows its damaged look or is deactivated and reported to GameMgr.
 * SetupBrick readies a brick for reuse, and Update steps a hard brick through GameMgr's damaged
 * materials.
 */
using UnityEngine;

/// <summary>
/// Brick object, has further info on itself, it's functionality, and it's hp...
/// </summary>
public class Brick : MonoBehaviour 
{
    #region Variables
    public enum B_TYPE { REGULAR, HARD, TALL, RANDOMIZE_DIRECTION, INDESTRUCTIBLE, PUP_BONUS };

    [SerializeField]
    private B_TYPE _type;

    [SerializeField]
    private Texture _regularBrTx;

    [SerializeField]
    private Texture _hardBrTx;

    [SerializeField]
    private Texture _tallBrTx;

    [SerializeField]
    private Texture _rndmBrTx;

    [SerializeField]
    private Texture _indesBrTx;

    [SerializeField]
    private Texture _hardDmgedTx;

    [SerializeField]
    private float _damagedTxAnimTime;

    private Material _mat;
    private int _hp;

    private float _timer;
    private bool _animating;
    private int _animationIndex;

    private bool _destroyed;
    #endregion

    #region Getters / Setters
    public B_TYPE _Type {
        get {
            return _type;
        }
        set {
            _type = value;
        }
    }

    public int Hp {
        get {
            return _hp;
        }
        set {
            _hp = value;
        }
    }

    public bool Destroyed {
        get {
            return _destroyed;
        }
        set {
            _destroyed = value;
        }
    }
    #endregion

    #region Functions
    void Update() {
        // Once _damagedTxAnimTime has passed, each frame moves to the next entry of
        // HardBlockDamagedMatList until the last one, then animation stops.
        if ( _animating ) {
            _timer += Time.deltaTime;
            if ( _timer >= _damagedTxAnimTime ) {
                if ( _animationIndex < GameMgr.Instance.HardBlockDamagedMatList.Count - 1 ) {
                    _animationIndex++;

                    GetComponent<Renderer>().material = GameMgr.Instance.HardBlockDamagedMatList[_animationIndex];
                }
                else {
                    _animating = false;
                }
            }
        }
    }

    public void SolveBrickCollision(Ball ball) {
        // Bricks already destroyed or out of hit points ignore further hits, e.g. a second hit
        // from the same ball's sphere-cast pass.
        if ( _destroyed  || _hp <= 0 ) {
            return;
        }

        switch ( _type ) {
            case B_TYPE.REGULAR:
            case B_TYPE.PUP_BONUS:
                BrickDamaged(ball);
                GameMgr.Instance.SetBrickExplosion(transform.position + Vector3.up * 0.5f, ball.Dir, _type, ball);

                AudioController.Play("aud_brick_01");
            break;
            case B_TYPE.HARD:
                // A hard brick that survives only plays a crack, with no explosion.
                if ( BrickDamaged(ball) ) {
                    GameMgr.Instance.SetBrickExplosion(transform.position + Vector3.up * 0.5f, ball.Dir, _type, ball);

                    AudioController.Play("aud_brick_01");
                }
                else {
                    AudioController.Play("aud_crack");
                }
            break;
            // Breaks with an explosion but plays no sound here.
            case B_TYPE.RANDOMIZE_DIRECTION:
                BrickDamaged(ball);
                GameMgr.Instance.SetBrickExplosion(transform.position + Vector3.up * 0.5f, ball.Dir, _type, ball);
            break;
            case B_TYPE.TALL:
                BrickDamaged(ball);
                GameMgr.Instance.SetBrickExplosion(transform.position + Vector3.up * 0.5f, ball.Dir, _type, ball);

                AudioController.Play("aud_brick_01");
            break;
            // Only plays a sound; hit points are never reduced.
            case B_TYPE.INDESTRUCTIBLE:
                AudioController.Play("aud_gold_brick_01");
            break;
        }

        // A fireball explodes at the ball's position on every brick hit, indestructible bricks
        // included.
        if ( ball.Mode == Ball.B_MODE.FIREBALL ) {
            GameMgr.Instance.SetFireBallExplosion(ball.transform.position, ball);
        }
    }

    /// <summary>
    /// Returns true when the brick is destroyed. A hard brick with hit points left after the
    /// decrement takes its damaged material, starts the animation and scores 1 point. A superball
    /// skips that branch, so it breaks a hard brick in one hit.
    /// </summary>
    public bool BrickDamaged(Ball b) {
        _hp--;
        if ( _type == B_TYPE.HARD && _hp > 0 && b.Mode != Ball.B_MODE.SUPERBALL ) {
            GetComponent<Renderer>().material = GameMgr.Instance.GetBrickMaterial(B_TYPE.HARD, true);
            _animating = true;
            _animationIndex = 0;
            _timer = 0;

            GameMgr.Instance.AddScore(GameMgr._hardBlockHitScore);

            return false;
        }
        else {
            gameObject.SetActive(false);
            GameMgr.Instance.BrickDestroyed(this);
            _destroyed = true;
            return true;
        }
    }

    /// <summary>
    /// Hard bricks get 2 hit points and all others 1, so a regular ball breaks a hard brick on its
    /// second hit; clearing _destroyed and _animating lets a deactivated brick be used again.
    /// </summary>
    public void SetupBrick(B_TYPE type) {
        _type = type;
        _destroyed = false;
        if ( _type == B_TYPE.HARD ) {
            _hp = 2;
        }
        else {
            _hp = 1;
        }

        GetComponent<Renderer>().material = GameMgr.Instance.GetBrickMaterial(_type, false);
        _animating = false;
    }
    #endregion
}
