/*
 * Sends an object through endless leaps on a parabola in its parent's space, with a splash at
 * take-off and another at landing, and offers a static wall-clock timer. Each cycle resets the
 * object to its start spot at height zero and waits a random part of a second. It then steps the
 * arc once per frame until the height drops below zero. Pitch follows the height change since the
 * last frame. While hidden is set, the object is held at its start spot and no splashes are made.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class SystemTime
{
    public static double time
    {
        get
        {

            var ticks = System.DateTime.Now.Ticks;
            // DateTime ticks are 100-nanosecond units, so this factor turns them into seconds.
            double timeVal = ticks * 0.0000001;
            return timeVal;
        }
    }

    public static double timeSinceLaunch
    {
        get
        {
            return time - _timeAtLaunch;
        }
    }

    /// <summary>
    /// Set once when the class is initialised, so timeSinceLaunch counts from then, not from
    /// application start.
    /// </summary>
    static double _timeAtLaunch = time;
}


public class ParabolicTrajectory : MonoBehaviour
{
    public GameObject splash;
    private GameObject splashInstanceIn;
    private GameObject splashInstanceOut;
    public bool collect;

    private Vector3 initPos;

    public bool hidden;

    public float lean = -10;

    void Start()
    {
        // The height is dropped so every leap starts at zero, the same level the flight loop below
        // treats as the water.
        initPos = Vector3.Scale(transform.localPosition, new Vector3(1, 0, 1));

        StartCoroutine(Parabolic());
    }

    IEnumerator Parabolic()
    {
        while (true)
        {
            transform.localPosition = initPos;
            transform.localEulerAngles = new Vector3(40, 0, 0);

            if (hidden)
            {
                yield return null;
                continue;
            }
            else
            {
                yield return new WaitForSeconds(Random.value);

                float takeOffTime = Time.time;

                float last_y = 0f;

                Destroy(splashInstanceOut, 0f);
                yield return null;
                splashInstanceOut = Instantiate(splash);
                splashInstanceOut.transform.position = Vector3.Scale(this.transform.position, new Vector3(1, 0, 1));

                // Scales only the height: between 0.8 and 1.2 times the base arc.
                float heightMultiplier = 0.8f + Random.value * 0.4f;

                // Entered on the first frame because the reset put the height at exactly zero.
                while (transform.localPosition.y >= 0f)
                {

                    float t = Time.time - takeOffTime;  // Total elapsed time
                    float t2 = t * t;  // Square of total time

                    float x = initPos.x;
                    // The base arc returns to zero at t = 1.4 s for any multiplier, peaking at t =
                    // 0.7 s; at multiplier 1 the peak is 12.25 and z has moved 42.
                    float y = heightMultiplier * (35 * t - 25 * t2);
                    float z = initPos.z + 30 * t;


                    transform.localPosition = new Vector3(x, y, z);

                    float slope = y - last_y;

                    //Check to see if the ball is rising
                    if (slope > 0)
                    {
                        transform.localEulerAngles = new Vector3(40, 0, 0);
                    }
                    //if the ball is falling
                    else
                    {
                        // Here the slope is zero or negative, so the pitch rises past 40 as the
                        // drop grows; a drop of 0.1 since the last frame gives 60 degrees.
                        transform.localEulerAngles = new Vector3(40 - (200 * slope), 0, 0);
                    }

                    transform.rotation *= Quaternion.AngleAxis(2 * transform.localPosition.x, transform.up);
                    last_y = y;
                    yield return null;
                }
            }
            Destroy(splashInstanceIn, 0f);
            yield return null;
            splashInstanceIn = Instantiate(splash);
            // Placed under the landing point at world height zero, matching the take-off splash.
            splashInstanceIn.transform.position = Vector3.Scale(this.transform.position, new Vector3(1, 0, 1));
        }
    }
}
