/*
 * Checks each frame whether the tracked elbow and hand of each arm lie inside their safety boxes,
 * and publishes one out-of-bounds flag per arm for other components to read. Start looks up the
 * four boxes and four tracked joints by name once; Update then tests the joint positions against
 * the boxes' current renderer bounds.
 */
using UnityEngine;

public class BiomechanicsValidation : MonoBehaviour
{
    private GameObject leftElbowLimits;
    private GameObject rightElbowLimits;

    private GameObject leftHandLimits;
    private GameObject rightHandLimits;

    private Transform realLeftElbow;
    private Transform realRightElbow;

    private Transform realLeftHand;
    private Transform realRightHand;

    [HideInInspector]
    public bool leftArmOutOfBounds = true;
    [HideInInspector]
    public bool rightArmOutOfBounds = true;

    // Initialization

    public void Start()
    {
        leftElbowLimits = GameObject.Find("LeftElbowSafeTrackingBox");
        leftHandLimits = GameObject.Find("LeftHandSafeTrackingBox");

        rightElbowLimits = GameObject.Find("RighElbowSafeTrackingBox");
        rightHandLimits = GameObject.Find("RightHandSafeTrackingBox");

        realLeftElbow = GameObject.Find("RealLeftElbow").transform;
        realLeftHand = GameObject.Find("RealLeftHand").transform;

        realRightElbow = GameObject.Find("RealRightElbow").transform;
        realRightHand = GameObject.Find("RealRightHand").transform;
    }

    // Update is called once per frame
    void Update()
    {
        // Renderer.bounds is the world-space axis-aligned box around the mesh and is read fresh
        // each frame, so a moved box is followed; a rotated box covers a larger region than its
        // mesh.
        Bounds leftElbow = leftElbowLimits.GetComponent<Renderer>().bounds;
        Bounds leftHand = leftHandLimits.GetComponent<Renderer>().bounds;

        Bounds rightElbow = rightElbowLimits.GetComponent<Renderer>().bounds;
        Bounds rightHand = rightHandLimits.GetComponent<Renderer>().bounds;

        Vector3 le = realLeftElbow.position;
        Vector3 lh = realLeftHand.position;

        Vector3 re = realRightElbow.position;
        Vector3 rh = realRightHand.position;

        // An arm is out of bounds if either joint is outside its box; both joints must be inside
        // to clear the flag.
        leftArmOutOfBounds = !(leftElbow.Contains(le) && leftHand.Contains(lh));
        rightArmOutOfBounds = !(rightElbow.Contains(re) && rightHand.Contains(rh));


    }

}
