/*
 * Drives a two-step gesture test. Each frame it copies three transforms into two observers: the
 * continuous one runs from init to end, and the stay one checks the end point. It also colours the
 * spheres from the continuous observer's state. A coroutine loops forever: it resets both, waits
 * for the continuous gesture to resolve, and on SUCCESS arms the stay check and waits for it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TestJointObserver : MonoBehaviour {

    public Transform tracked;
    public Transform init;
    public Transform end;

    JointObservedContinuous joc;
    JointObserverStay jot;

    // Use this for initialization
    void Start()
    {
        joc = GetComponentInChildren<JointObservedContinuous>();
        joc.stateChange.AddListener(OnStateChangedJoc);
        // Both observers start halted, so neither steps until the coroutine resets or arms it.
        // haltOnResolve then freezes each on its result.
        joc.Halt();

        jot = GetComponentInChildren<JointObserverStay>();
        jot.stateChange.AddListener(OnStateChangedJot);
        jot.Halt();

        joc.haltOnResolve = true;
        jot.haltOnResolve = true;

        StartCoroutine(RecognizeGesture());

    }
	
	// Update is called once per frame
	void Update () {

        joc.InitCoords = init.position;
        joc.TargetCoords = end.position;
        joc.trackedCoords = tracked.position;

        // The stay observer's start is the end sphere, so it checks that the tracked point holds
        // at the end the first gesture reached.
        jot.InitCoords = end.position;
        jot.TargetCoords = init.position;
        jot.trackedCoords = tracked.position;
        
        ColorSpheres();
    }

    void OnStateChangedJoc( JointObserverBase.STATES state)
    {

    }

    void OnStateChangedJot(JointObserverBase.STATES state)
    {

    }

    IEnumerator RecognizeGesture()
    {
        int steps = 0;  

        while (true)
        {
            Debug.Log("--------------------" + steps + "------------------");
            steps += 1; 

            // joc.Reset(true) restarts and releases the continuous observer. jot.Reset() puts the
            // stay observer in INACTIVE but leaves it halted until Arm.
            joc.Reset(true);
            jot.Reset();

            yield return null;

            while (!joc.IsSolved())
            {
                yield return null;
            }

            if (joc.GetStatus() == JointObserverBase.STATES.SUCCESS)
            {
                
                // Arm(true, true) resets and releases the stay observer, and haltOnResolve freezes
                // it again on SUCCESS or FAIL.
                jot.Arm(true,true);

                while (!jot.IsSolved())
                {
                    yield return null;
                }

                if (jot.GetStatus() == JointObserverBase.STATES.SUCCESS)
                {
                    Debug.Log("Bien!");
                    // A full success waits half a second before the next round, while every
                    // failure path restarts after one frame.
                    yield return new WaitForSeconds(0.5f);
                    continue;
                }
                else
                {

                    yield return null;
                    continue;
                }
            }
            else
            {
                yield return null;
                continue;
            }
        }
    }
    
    void DebugStatus(string step)
    {
        Debug.Log(step + " " + joc.GetStatus().ToString() + " " + jot.GetStatus().ToString());
    }

    void ColorSpheres()
    {
        // Only the continuous observer drives the colours. ARM and STARTED share blue on init with
        // end grey.
        switch ( joc.GetStatus())
        {
            
            case JointObserverBase.STATES.INACTIVE:
                init.gameObject.GetComponent<Renderer>().material.color = Color.grey;
                end.gameObject.GetComponent<Renderer>().material.color = Color.grey;
                break;

            case JointObserverBase.STATES.ARM:
            case JointObserverBase.STATES.STARTED:
                init.gameObject.GetComponent<Renderer>().material.color = Color.blue;
                end.gameObject.GetComponent<Renderer>().material.color = Color.grey;
                break;

            case JointObserverBase.STATES.FAIL:
                init.gameObject.GetComponent<Renderer>().material.color = Color.red;
                end.gameObject.GetComponent<Renderer>().material.color = Color.red;
                break;

            case JointObserverBase.STATES.TRANSITION:
                init.gameObject.GetComponent<Renderer>().material.color = Color.blue;
                end.gameObject.GetComponent<Renderer>().material.color = Color.blue;
                break;

            case JointObserverBase.STATES.SUCCESS:
                init.gameObject.GetComponent<Renderer>().material.color = Color.white;
                end.gameObject.GetComponent<Renderer>().material.color = Color.white;
                break;
        }
    }
}
