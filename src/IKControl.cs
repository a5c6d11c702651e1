/*
 * Drives the character's hand and elbow IK from the tracked dummy transforms, and holds an arm at
 * its last good pose while CharacterAPI sets the halt flag for that side. LateUpdate snapshots
 * each unhalted side and re-aims the hand targets. OnAnimatorIK runs in the animation pass before
 * LateUpdate and applies either the live targets or the snapshots.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]

public class IKControl : MonoBehaviour
{

    protected Animator animator;

    public bool haltLeftIK = false;

    public bool haltRightIK = false;

    public bool ikActive = true;
    /// <summary>
    /// Euler angles in degrees, applied in local space after the hand target is aimed along the
    /// forearm.
    /// </summary>
    public Vector3 LeftHandRotationCorrection = new Vector3(0, 10, -25);  
    public Vector3 RightHandRotationCorrection = new Vector3(0, 10, 25);
    /// <summary>
    /// IK rotation weight for both hands; positions and elbow hints use weight 1.
    /// </summary>
    public float rotBlending = 0.9f;


    public Transform IKLeftHand = null;
    public Transform IKLeftElbow = null;
    public Transform IKRightHand = null;
    public Transform IKRightElbow = null;
    [HideInInspector]
    public Transform shiftIkRoot = null;
    [HideInInspector]
    public Transform shiftIkTracker = null;

    /// <summary>
    /// While a side is halted, these snapshots stop updating and hold the pose from before the
    /// halt.
    /// </summary>
    private TransformData prevIKLeftHand;
    private TransformData prevIKLeftElbow;
    private TransformData prevIKRightHand;
    private TransformData prevIKRightElbow;



    void Start()
    {
        // The four IK targets must be assigned before this Start runs, since they are cloned and
        // re-aimed here.
        animator = GetComponent<Animator>();

        prevIKLeftHand = TransformUtils.Clone(IKLeftHand);
        prevIKLeftElbow = TransformUtils.Clone(IKLeftElbow);
        prevIKRightHand = TransformUtils.Clone(IKRightHand);
        prevIKRightElbow = TransformUtils.Clone(IKRightElbow);

        CorrectRotation();


    }

    void LateUpdate()
    {
        // Skipping the snapshot while halted is what freezes the arm; a halt set in Update reaches
        // the animation pass, which still uses the snapshot from the previous frame.
        if (!haltLeftIK)
        {
            prevIKLeftHand = TransformUtils.Clone(IKLeftHand);
            prevIKLeftElbow = TransformUtils.Clone(IKLeftElbow);
        }

        if (!haltRightIK)
        {
            prevIKRightHand = TransformUtils.Clone(IKRightHand);
            prevIKRightElbow = TransformUtils.Clone(IKRightElbow);
        }

        CorrectRotation();
    }

    void OnAnimatorIK()
    {

        if (shiftIkRoot != null && shiftIkTracker != null)
        {
            Vector3 biomechanicsIkRootPosition = transform.parent.Find("BiomechanicalDummyIKRoot").position;
            // Moving the tracker by the gap puts shiftIkRoot exactly on BiomechanicalDummyIKRoot
            // when the root is a descendant of the tracker.
            shiftIkTracker.position += (biomechanicsIkRootPosition - shiftIkRoot.position);
        }


        if (animator)
        {

            //if the IK is active, set the position and rotation directly to the goal.          
            if (ikActive)
            {

                // Set the left target position and rotation.
                if (IKLeftHand != null)
                {

                    animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1f); animator.SetIKRotationWeight(AvatarIKGoal.LeftHand, rotBlending); animator.SetIKHintPositionWeight(AvatarIKHint.LeftElbow, 1f);
                    // Only the position and elbow hint freeze; the hand's rotation keeps following
                    // the live target.
                    animator.SetIKPosition(AvatarIKGoal.LeftHand, haltLeftIK ? prevIKLeftHand.position : IKLeftHand.position);
                    animator.SetIKRotation(AvatarIKGoal.LeftHand, IKLeftHand.rotation);
                    animator.SetIKHintPosition(AvatarIKHint.LeftElbow, haltLeftIK ? prevIKLeftElbow.position : IKLeftElbow.position);

                }

                // Set the right target position and rotation.
                if (IKRightHand != null)
                {
                    animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1f); animator.SetIKRotationWeight(AvatarIKGoal.RightHand, rotBlending); animator.SetIKHintPositionWeight(AvatarIKHint.RightElbow, 1f);
                    animator.SetIKPosition(AvatarIKGoal.RightHand, haltRightIK ? prevIKRightHand.position : IKRightHand.position);
                    animator.SetIKRotation(AvatarIKGoal.RightHand, IKRightHand.rotation);
                    animator.SetIKHintPosition(AvatarIKHint.RightElbow, haltRightIK ? prevIKRightElbow.position : IKRightElbow.position);

                }

            }

            //if the IK is not active, set the position and rotation of the hand and head back to the original position
            else
            {
                animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0); animator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0);
                animator.SetLookAtWeight(0);
            }
        }
    }


    private void CorrectRotation()
    {
        CharacterAPI characterAPI = transform.parent.gameObject.GetComponent<CharacterAPI>();

        // The aim point lies 100 forearm lengths beyond the hand, along the elbow-to-hand
        // direction, so the target's forward axis points down the forearm; this reads
        // CharacterAPI's bones on the parent, which SetGender fills.
        Vector3 leftHandDirection = characterAPI.lefttHand.position - 100f * (characterAPI.leftElbow.position - characterAPI.lefttHand.position);
        IKLeftHand.LookAt(leftHandDirection, Vector3.up);
        IKLeftHand.Rotate(LeftHandRotationCorrection);



        Vector3 rightHandDirection = characterAPI.rightHand.position - 100f * (characterAPI.rightElbow.position - characterAPI.rightHand.position);
        IKRightHand.LookAt(rightHandDirection, Vector3.up);
        IKRightHand.Rotate(RightHandRotationCorrection);
    }

}
