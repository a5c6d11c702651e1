/*
 * Decides each frame whether each arm's IK should freeze and drives the tracking-lost warnings to
 * match. It combines the tracking state from ReadConfidence with the out-of-bounds flags of
 * BiomechanicsValidation on the same object, then passes the result to the IKControl below it.
 * SetGender picks one of two avatars and collects its elbow and hand bones; RetargetCharacter
 * needs SetGender to have run first.
 */
using UnityEngine;

public class CharacterAPI : MonoBehaviour
{

    private GameObject activeAvatar;
    public Transform leftElbow;
    public Transform rightElbow;

    public Transform lefttHand;
    public Transform rightHand;


    /// <summary>
    /// Frame count passed to DelayedRenderer.In, so a warning appears only after a halt has lasted
    /// that many frames.
    /// </summary>
    public int WarningActivationDelay;

    private GameObject[] trackingLostWarnings;


    void Update()
    {

        // With validation disabled, both arms are released and the warnings are left as they are.
        if (!GetComponent<BiomechanicsValidation>().isActiveAndEnabled)
        {
            GetComponentInChildren<IKControl>().haltLeftIK = false;
            GetComponentInChildren<IKControl>().haltRightIK = false;
            return;
        }

        trackingLostWarnings = GameObject.FindGameObjectsWithTag("TrackingLostWarning");


        // An arm halts when its hand is untracked or the arm is outside its boxes, so a hand that
        // is tracked but out of bounds still halts.
        bool halt_L = !(Singleton<ReadConfidence>.Instance.GetTrackingState(IIRC.PareticSide.LEFT)) || GetComponent<BiomechanicsValidation>().leftArmOutOfBounds;
        bool halt_R = !(Singleton<ReadConfidence>.Instance.GetTrackingState(IIRC.PareticSide.RIGHT)) || GetComponent<BiomechanicsValidation>().rightArmOutOfBounds;



        foreach (GameObject gameObject in trackingLostWarnings)
        {

            // The side is taken from the parent's tag; warnings under any other parent are not
            // touched.
            if (gameObject.transform.parent.gameObject.tag == "LeftHand")
            {
                if (halt_L)
                {
                    // This is called every frame while halted, but DelayedRenderer ignores repeats
                    // during its transition, so the delay is not restarted.
                    gameObject.GetComponent<DelayedRenderer>().In(WarningActivationDelay);


                }
                else
                {

                    gameObject.GetComponent<DelayedRenderer>().Out(0);

                }


            }

            if (gameObject.transform.parent.gameObject.tag == "RightHand")
            {
                if (halt_R)
                {
                    gameObject.GetComponent<DelayedRenderer>().In(WarningActivationDelay);


                }
                else
                {

                    gameObject.GetComponent<DelayedRenderer>().Out(0);

                }
            }
        }


        GetComponentInChildren<IKControl>().haltLeftIK = halt_L;
        GetComponentInChildren<IKControl>().haltRightIK = halt_R;

    }

    public void SetGender(IIRC.Gender gender)
    {


        string activeName = "/RGS Man";
        string inactiveName = "/RGS Woman";

        // Any gender other than FEMALE, including UNSPECIFIED, uses the man avatar.
        if (gender == IIRC.Gender.FEMALE) { activeName = "/RGS Woman"; inactiveName = "/RGS Man"; }

        // Both avatars are found by path under this object's name, and GameObject.Find only finds
        // active objects, so both must still be active here.
        activeAvatar = GameObject.Find(gameObject.name + activeName);
        GameObject inactiveAvatar = GameObject.Find(gameObject.name + inactiveName);

        inactiveAvatar.SetActive(false);


        // Inactive descendants are skipped, and if a tag appears more than once the last match
        // wins.
        Transform[] allChildren = activeAvatar.GetComponentsInChildren<Transform>();

        foreach (Transform child in allChildren)
        {
            switch (child.tag)
            { 
                case "LeftElbow":
                    leftElbow = child;
                    break;
                case "LeftHand":
                    lefttHand = child;
                    break;
                case "RightElbow":
                    rightElbow = child;
                    break;
                case "RightHand":
                    rightHand = child;
                    break;
                default:
                    break;

            }
        }
    }

    public void RetargetCharacter(float userHeight)
    {

        // Example: a userHeight of 176 keeps scale 1, and 88 halves the avatar.
        float scaleMult = userHeight / 176;

        Transform root = null;

        Transform[] allChildren = activeAvatar.GetComponentsInChildren<Transform>(true);

        foreach (Transform child in allChildren)
        {
            // Inactive children are included, and the first transform tagged or named
            // RetargetingRoot is used.
            if (child.tag == "RetargetingRoot" || child.name == "RetargetingRoot")
            {
                root = child;
                break;
            }
        }
        // The avatar is scaled before the offset is computed, so root.position already reflects
        // the new size and the shift puts the root on BiomechanicalDummyIKRoot.
        activeAvatar.transform.localScale = Vector3.one * scaleMult;
        Vector3 offset = transform.Find("BiomechanicalDummyIKRoot").position - root.position;
        activeAvatar.transform.position += offset;
    }

}
