/*
 * Base for per-frame gesture state machines. Update runs the subclass's StateLogic unless halted,
 * and on any status change fires stateChange with the new state, halting first when haltOnResolve
 * is set and the state is SUCCESS or FAIL. Callers poll GetStatus and IsSolved or listen to
 * stateChange, and use Reset, Halt and Release to control when stepping happens.
 */
using UnityEngine;
using UnityEngine.Events;

[System.Serializable]
public class StateChange : UnityEvent<JointObserverBase.STATES> { };

public abstract class JointObserverBase : MonoBehaviour
{
    public enum STATES
    {
        INACTIVE,
        ARM,
        STARTED,
        TRANSITION,
        SUCCESS,
        FAIL
    }
   
    public Vector3 trackedCoords;
    public Vector3 InitCoords;
    public Vector3 TargetCoords;
    public float DistanceTresholdEnter = 0.10f;
    public float DistanceTresholdExit = 0.10f;
    protected float chrono;
    public float timeout = 2;
    protected bool halt = false; 
    [HideInInspector] public bool haltOnResolve = false;

    [HideInInspector] public StateChange stateChange;

    protected STATES status = STATES.INACTIVE;

    // Use this for initialization
    private void Awake()
    {
        // Created in Awake so listeners added from other components' Start find it non-null.
        stateChange = new StateChange();
    }

    // Update is called once per frame
    void Update () {
        if (halt) return;

        STATES previousStatus = status;
        StateLogic();
        if (previousStatus != status)
            Transition();
	}
    
    protected virtual void StateLogic()
    {
    }

    public STATES GetStatus()
    {
        return status;
    }

    public bool IsSolved()
    {
        return (status == STATES.SUCCESS || status == STATES.FAIL) ? true : false;
    }

    private void Transition()
    {
        // Halting happens before the event fires, so listeners already see the observer frozen on
        // its result.
        if (haltOnResolve && IsSolved() && !halt)
            Halt();

        stateChange.Invoke(status);
      
    }
    public void Reset(bool release = false)
    {
        status = STATES.INACTIVE;
        // A plain Reset() leaves the observer halted in INACTIVE until Release or Arm is called.
        halt = release ? false : true; 
    }

    public void Halt()
    {
        halt = true;
    }
    public void Release()
    {
        halt = false;
    }
}
