/*
 * Detects a move from InitCoords to TargetCoords within timeout after arming. The clock starts on
 * entering the start zone, the point must then leave it beyond DistanceTresholdExit, and it must
 * come within DistanceTresholdExit of the target. It disarms after SUCCESS or FAIL, so Arm is
 * needed for each attempt.
 */
using UnityEngine;

public class JointObserverTriggered : JointObserverBase
{
    bool armed;

    public void Arm(bool reset = true, bool release = false)
    {
        if (reset)
            Reset(release);
        else
            if (release) Release();

        if (!armed)
            armed = true;
    }

    protected override void StateLogic()
    {
        // The timeout covers both STARTED and TRANSITION, so lingering in the start zone also
        // fails. It is checked before the switch, so a late arrival at the target fails rather
        // than succeeds.
        if (status == STATES.STARTED || status == STATES.TRANSITION)
        {
            if (Time.time - chrono > timeout)
            {
                status = STATES.FAIL;
                return;
            }
        }

        switch (status)
        {
            case STATES.INACTIVE:
                if (armed)
                    status = STATES.ARM;
                break;

            case STATES.ARM:
                if (Vector3.Distance(trackedCoords, InitCoords) < DistanceTresholdEnter)
                {
                    chrono = Time.time;
                    status = STATES.STARTED;
                }
                break;

            case STATES.STARTED:
                if (Vector3.Distance(trackedCoords, InitCoords) > DistanceTresholdExit)
                {
                    status = STATES.TRANSITION;
                }
                break;

            case STATES.TRANSITION:
                // Arrival at the target uses the exit threshold as its radius, not the enter
                // threshold.
                if (Vector3.Distance(trackedCoords, TargetCoords) < DistanceTresholdExit)
                {
                    status = STATES.SUCCESS;
                }
                break;
            case STATES.SUCCESS:
                if (Vector3.Distance(trackedCoords, TargetCoords) > DistanceTresholdExit)
                {
                    status = STATES.INACTIVE;
                    armed = false;
                }
                break;
            case STATES.FAIL:
                status = STATES.INACTIVE;
                armed = false;
                break;
        }
    }
}
