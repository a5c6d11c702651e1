/*
 * Moves this object toward a noisy target with adaptive smoothing. It keeps a smoothed per-frame
 * displacement of the target and uses it to raise the follow rate when the target moves fast; when
 * the filter is off, it snaps straight to the target.
 */
using UnityEngine;

public class Filter : MonoBehaviour
{

    public GameObject noisyTarget;

    public bool FilterActive = true;
    public float avgAmount = .1f;
    public float amplify = .01f;
    public float gainlower = 0.01f;

    Vector3 averageDisplacement;
    Vector3 lastTargetPosition;
    Vector3 velocity;


    void Update()
    {
        avgAmount = Mathf.Max(avgAmount, 0);
        amplify = Mathf.Max(amplify, .01f);

        // lastTargetPosition starts at zero, so the first frame's displacement is the target's
        // full position.
        Vector3 displacement = noisyTarget.transform.position - lastTargetPosition;
        lastTargetPosition = noisyTarget.transform.position;
        averageDisplacement = Vector3.SmoothDamp(averageDisplacement, displacement, ref velocity, avgAmount * Time.deltaTime * 100);
        if (FilterActive)
        {



            // Example: a still target gives gain 0.01, and at deltaTime 0.02 the lerp fraction is
            // 0.02, closing 2% of the gap each frame; Lerp clamps fractions above 1.
            float gain = amplify * Mathf.Max(averageDisplacement.magnitude, 0) + gainlower;
            float px = Mathf.Lerp(transform.position.x, noisyTarget.transform.position.x, gain * Time.deltaTime * 100);
            float py = Mathf.Lerp(transform.position.y, noisyTarget.transform.position.y, gain * Time.deltaTime * 100);
            float pz = Mathf.Lerp(transform.position.z, noisyTarget.transform.position.z, gain * Time.deltaTime * 100);
            transform.position = new Vector3(px, py, pz);
        }
        else
        {
            transform.position = noisyTarget.transform.position;
        }
    }
}
