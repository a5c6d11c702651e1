/*
 * Per-frame state machine for one move from InitCoords to TargetCoords, stepped by the base
 * Update. It re-arms by itself from INACTIVE, starts once the tracked point comes within
 * DistanceTresholdEnter of the start, and starts the clock when the point moves beyond
 * DistanceTresholdExit.
 */
using UnityEngine;

public class JointObservedContinuous : JointObserverBase
{
    protected override void StateLogic()
    {
        switch (status)
        {
            case STATES.INACTIVE:
              status = STATES.ARM;
              break;

            case STATES.ARM:
                if (Vector3.Distance( trackedCoords, InitCoords) < DistanceTresholdEnter)
                    status = STATES.STARTED;
                break;

            case STATES.STARTED:
                if (Vector3.Distance(trackedCoords, InitCoords) > DistanceTresholdExit)
                {
                    status = STATES.TRANSITION;
                    chrono = Time.time;
                }
                break;

            case STATES.TRANSITION:
                // Timeout is checked first, so reaching the target too late still fails. Returning
                // near the start goes back to STARTED, and the clock restarts when the point
                // leaves again.
                if (Time.time - chrono > timeout)
                    status = STATES.FAIL;
                else if (Vector3.Distance(trackedCoords, InitCoords) < DistanceTresholdEnter)
                    status = STATES.STARTED;
                else if (Vector3.Distance(trackedCoords, TargetCoords) < DistanceTresholdEnter)
                    status = STATES.SUCCESS;
                break;
            case STATES.SUCCESS:
                if (Vector3.Distance(trackedCoords, TargetCoords) > DistanceTresholdExit)
                    status = STATES.INACTIVE;
                break;
            case STATES.FAIL:
                status = STATES.INACTIVE;
                break;

        }
    }
}
