/*
 * Moves the player sideways by the Equilibrium x axis while in RUN, stopping short of walls found
 * by a raycast, and handles the capsule size power-up with its timeout and reset.
 * GetDeviationVector and GetInertiaVector expose how a hit should deflect and the last movement
 * step. Start caches the regular scale, collider size and start position that EnlargeCapsule and
 * ResetPlayer restore from, so it must run before them.
 */
using System.Collections.Generic;
using UnityEngine;

public class Playercontroller : MonoBehaviour
{
    public enum P_STATE
    {
        IDLE,
        RUN,
        PAUSED
    }
    public enum C_SIZE
    {
        REGULAR,
        LARGE,
        EXTRA_LARGE,
        EXTRA_EXTRA_LARGE
    }

    [SerializeField]
    private GameObject          _capsule;
    [SerializeField]
    private Equilibrium         _eq;
    [SerializeField]
    private float               _speed;
    [SerializeField]
    private LayerMask           _wallLayerMask;
    [SerializeField]
    private float               _sideDetectionDistOffset;
    [SerializeField]
    private float               _midCapsuleZoneWidth;
    [SerializeField]
    private Vector3             _minRightDeviation;
    [SerializeField]
    private Vector3             _maxRightDeviation;
    [SerializeField]
    private Vector3             _minLeftDeviation;
    [SerializeField]
    private Vector3             _maxLeftDeviation;
    [SerializeField]
    private float               _inertiaMultiplier;
    [SerializeField]
    private float               _capsuleSizeBonusTime;
    /// <summary>
    /// Both lists are indexed by (int)C_SIZE, so each needs four entries, REGULAR through
    /// EXTRA_EXTRA_LARGE.
    /// </summary>
    [SerializeField]
    private List<float>         _sizeModList;
    [SerializeField]
    private List<float>         _colliderSizeModList;

    /// <summary>
    /// Updated only in RUN, so while IDLE or PAUSED GetInertiaVector keeps returning the last step.
    /// </summary>
    private Vector3             _step;
    private P_STATE             _state;
    private P_STATE             _lastState;
    private C_SIZE              _size;
    private RaycastHit          _hit;
    private float               _timer;
    private Vector3             _regularSize;
    private Vector3             _colliderRegularSize;
    private Vector3             _initPos;
    private BoxCollider         _boxC;

    
    
    private void Start()
    {
        _state = P_STATE.IDLE;
        _regularSize = _capsule.transform.localScale;
        _boxC = GetComponent<BoxCollider>();
        if (_boxC == null)
            Debug.LogError("No collider atached to player!");
        _colliderRegularSize = _boxC.size;
        _initPos = transform.position;
    }
    private void Update()
    {
        switch (_state)
        {
            case P_STATE.IDLE:
                break;
            case P_STATE.RUN:
                _step = transform.right * _eq.Axes.x * _speed * Time.deltaTime;
                // The ray starts at the capsule, points along the step and reaches half the
                // collider width plus _sideDetectionDistOffset. A hit on the wall layers cancels
                // the whole step for that frame.
                if(!Physics.Raycast(_capsule.transform.position, _step.normalized, _boxC.size.x * 0.5f + _sideDetectionDistOffset, _wallLayerMask))
                     transform.position += _step;
                //Enlarger Power-up
                if(_size != C_SIZE.REGULAR)
                {
                    _timer += Time.deltaTime;
                    if(_timer >= _capsuleSizeBonusTime)
                       EnlargeCapsule(false);
                }
                break;
        }
    }

    public void SetState(P_STATE st)
    {
        _state = st;
    }
    /// <summary>
    /// Hits within _midCapsuleZoneWidth of the capsule centre on x give zero. Further out, the
    /// distance past that zone is divided by half the capsule's world y scale minus the zone, and
    /// the result blends that side's min and max deviation. Example: centre x 0, zone 0.5,
    /// lossyScale.y 3 and a hit at x 1 give 0.5 / 1 = 0.5, halfway between min and max. Lerp clamps
    /// values above 1.
    /// </summary>
    public Vector3 GetDeviationVector(Vector3 hitPos)
    {
        //Variable deviation calculation
        if (hitPos.x >= _capsule.transform.position.x + _midCapsuleZoneWidth)
            return Vector3.Lerp(_minRightDeviation, _maxRightDeviation, (hitPos.x - (_capsule.transform.position.x  + _midCapsuleZoneWidth)) / (_capsule.transform.lossyScale.y * 0.5f - _midCapsuleZoneWidth));
        else if (hitPos.x <= _capsule.transform.position.x - _midCapsuleZoneWidth)
            return Vector3.Lerp(_minLeftDeviation, _maxLeftDeviation, (_capsule.transform.position.x - _midCapsuleZoneWidth- hitPos.x ) / (_capsule.transform.lossyScale.y * 0.5f - _midCapsuleZoneWidth));
        else
            return Vector3.zero;

    }
    public Vector2 GetInertiaVector()
    {
        return new Vector2(_step.x * _inertiaMultiplier, 0.0f);
    }

    public void EnlargeCapsule(bool growUp)
    {
        // Growing at the largest size or shrinking at REGULAR does nothing, and the timer is not
        // reset either.
        if ((growUp && _size == C_SIZE.EXTRA_EXTRA_LARGE) || (!growUp && _size == C_SIZE.REGULAR))
            return;

        if (growUp)
            _size = _size + 1;
        else
            _size = _size - 1;

        // Scale and collider are rebuilt from the cached regular values plus the new size's entry,
        // so entries are offsets from regular, not cumulative steps.
        _capsule.transform.localScale = _regularSize + Vector3.up * _sizeModList[(int)_size];
        _boxC.size = _colliderRegularSize + Vector3.right * _colliderSizeModList[(int)_size];

        _timer = 0.0f;
        return;
    }

    /// <summary>
    /// Leaves _state and _timer untouched. Size returns to REGULAR, so the timer stops counting.
    /// </summary>
    public void ResetPlayer ()
    {
        _boxC.size = _colliderRegularSize;
        _capsule.transform.localScale = _regularSize;
        transform.position = _initPos;
        _size = C_SIZE.REGULAR;
    }

    public void Pause(bool pause)
    {
        // The state is saved only on entering PAUSED, so repeated pause calls cannot overwrite it
        // with PAUSED. Unpausing when not paused does nothing.
        if (pause && _state != P_STATE.PAUSED)
        {
            _lastState = _state;
            _state = P_STATE.PAUSED;
        }
        else if (!pause && _state == P_STATE.PAUSED)
        {
            _state = _lastState;
        }
    }

    public float Speed
    {
        get
        {
            return _speed;
        }

        set
        {
            _speed = value;
        }
    }
    public GameObject Capsule
    {
        get
        {
            return _capsule;
        }

        set
        {
            _capsule = value;
        }
    }
}
