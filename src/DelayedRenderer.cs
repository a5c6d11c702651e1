/*
 * Shows or hides this object's renderer after a frame delay, using a four-state machine. In and
 * Out start coroutines that pass through a transition state, and Update enables the renderer only
 * in ACTIVE.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayedRenderer : MonoBehaviour
{
    private enum STATES { TRANSITION_ACTIVE, ACTIVE, TRANSITION_INACTIVE, INACTIVE };
    private STATES status = STATES.INACTIVE;

    void Update()
    {
        GetComponent<Renderer>().enabled = status == STATES.ACTIVE;
    }

    public void In(int delay)
    {
        // Repeated calls while already showing, or on the way there, do nothing, so a caller can
        // call In every frame without restarting the countdown.
        if (status != STATES.ACTIVE && status != STATES.TRANSITION_ACTIVE)
        {
            StopAllCoroutines();
            StartCoroutine(CIn(delay));
        }
    }

    public void Out(int delay)
    {
        if (status != STATES.INACTIVE && status != STATES.TRANSITION_INACTIVE)
        {
            StopAllCoroutines();
            StartCoroutine(COut(delay));
        }
    }

    IEnumerator CIn(int delay)
    {
        status = STATES.TRANSITION_ACTIVE;
        // The delay counts frames; with 0, the coroutine reaches its final state before
        // StartCoroutine returns.
        for (int i = 0; i < delay; ++i) { yield return null; }
        status = STATES.ACTIVE;
        yield return null;
    }

    IEnumerator COut(int delay)
    {
        status = STATES.TRANSITION_INACTIVE;
        for (int i = 0; i < delay; ++i) { yield return null; }
        status = STATES.INACTIVE;
        yield return null;
    }
}
