/*
 * Builds the scene at startup: it loads the character and biomechanics scenes additively, sets
 * this object to the inverse of a fixed calibration transform, parents the dummy and character
 * under it, and points every IKControl at the dummy's IK targets. It then picks the avatar gender
 * and runs SpecificInit, which makes the dummy follow the character, disables arm validation and
 * the warning renderers, and turns off the first-person camera.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SetupLoader : MonoBehaviour
{

    /// <summary>
    /// Subscene reads this in its Awake, so this Awake has to run before any Subscene's Awake.
    /// </summary>
    public static Scene mainScene;
    private GameObject dummy;
    private GameObject character;

    void Awake()
    {
        mainScene = SceneManager.GetActiveScene();
        SceneManager.LoadScene("CharacterPack", LoadSceneMode.Additive);
        SceneManager.LoadScene("Biomechanics", LoadSceneMode.Additive);
    }

    // Start is called before the first frame update
    void Start()
    {
        Matrix4x4 globalToCalibratedTransform = new Matrix4x4();
        // After normalizing and mirroring in x, from and to are nearly perpendicular (dot product
        // about -0.000009), so together with their cross product the three columns are close to a
        // rotation basis.
        Vector3 from = Vector3.Normalize(new Vector3(-3 / 1000f, 450 / 1000f, 894 / 1000f));
        Vector3 to = Vector3.Normalize(new Vector3(3 / 1000f, 894 / 1000f, -450 / 1000f)); // invert lateral axis too
        from.x = -from.x;
        to.x = -to.x;
        Vector3 right = Vector3.Cross(from, to);
        // The columns are x = right, y = to, z = from and w = translation.
        globalToCalibratedTransform.SetColumn(0, right);
        globalToCalibratedTransform.SetColumn(1, to);
        globalToCalibratedTransform.SetColumn(2, from);
        globalToCalibratedTransform.SetColumn(3, new Vector4(6 / 1000f, -200 / 1000f, 790 / 1000f, 1)); // translational calibration offset
        //Invert calibration mapping because camera is not the coordinate origin, but the coordinate tracked.
        Matrix4x4 calibratedToGlobalTransform = globalToCalibratedTransform.inverse;


        // The position comes from the translation column of the inverse, and the rotation from
        // inverting the forward rotation, so this object carries the inverse calibration pose.
        transform.localPosition = new Vector3(calibratedToGlobalTransform.m03,
                               calibratedToGlobalTransform.m13,
                               calibratedToGlobalTransform.m23);

        transform.localRotation = Quaternion.Inverse(Utils.GetRotation(globalToCalibratedTransform));


        dummy = GameObject.Find("BiomechanicsDummy");

        character = GameObject.Find("RGS_Character");

        // The dummy is placed on this object's pose before parenting, so after parenting its local
        // position is zero and its rotation is identity.
        dummy.transform.position = transform.position;
        dummy.transform.rotation = transform.rotation;

        dummy.transform.parent = transform;
        character.transform.parent = transform;
        // Setting the parent keeps the world pose, and the character's local position is then
        // overwritten with a fixed offset.
        character.transform.localPosition = new Vector3(0, -1.057f, 1.695f);



        // Moves render-excluded objects, and the four safety boxes below, onto the "Ignore FP_CAM"
        // layer.
        GameObject[] excludedFromRender = GameObject.FindGameObjectsWithTag("ExcludeFromRender");
        foreach (GameObject goj in excludedFromRender)
        {
            goj.layer = LayerMask.NameToLayer("Ignore FP_CAM");
        }

        GameObject.Find("LeftElbowSafeTrackingBox").layer = LayerMask.NameToLayer("Ignore FP_CAM");
        GameObject.Find("LeftHandSafeTrackingBox").layer = LayerMask.NameToLayer("Ignore FP_CAM");
        GameObject.Find("RighElbowSafeTrackingBox").layer = LayerMask.NameToLayer("Ignore FP_CAM");
        GameObject.Find("RightHandSafeTrackingBox").layer = LayerMask.NameToLayer("Ignore FP_CAM");


        IKControl[] ikControl = character.GetComponentsInChildren<IKControl>();


        Transform dummyIKLeftHand = dummy.transform.Find("IK_LeftHand");
        Transform dummyIKRightHand = dummy.transform.Find("IK_RightHand");
        Transform dummyIKLeftElbow = dummy.transform.Find("IK_LeftElbow");
        Transform dummyIKRightElbow = dummy.transform.Find("IK_RightElbow");


        // Every IKControl under the character gets the same four dummy targets, so both avatars
        // follow the same tracking.
        foreach (IKControl ik in ikControl)
        {
            ik.IKLeftHand = dummyIKLeftHand;
            ik.IKRightHand = dummyIKRightHand;
            ik.IKLeftElbow = dummyIKLeftElbow;
            ik.IKRightElbow = dummyIKRightElbow;

        }

        //#General setup procedures here

        Debug.Log(Singleton<IRC_Proxy>.Instance.gender);
        IIRC.Gender gender = Singleton<IRC_Proxy>.Instance.gender;
        if (gender == IIRC.Gender.UNSPECIFIED)
        {
            // An unspecified gender is replaced by a random one, with about even odds.
            gender = Random.value > 0.5f ? IIRC.Gender.MALE : IIRC.Gender.FEMALE;
        }
        character.GetComponent<CharacterAPI>().SetGender(gender);

        SpecificInit();



    }

    void TakeCharacterToBiomechanics()
    {
    }

    void TakeBiomechanicsToCharacter()
    {
        dummy.transform.eulerAngles = new Vector3(0, 180, 0);

        IKControl[] iks = FindObjectsOfType<IKControl>();

        foreach (IKControl ik in iks)
        {
            ik.shiftIkTracker = dummy.transform;
            // Each IK pass then shifts the dummy so its neck lands on BiomechanicalDummyIKRoot.
            ik.shiftIkRoot = dummy.transform.Find("UpperBody/Neck");
        }
    }

    void SpecificInit()
    {

        H_Anim_Generic left_hand_constraint = GameObject.Find("ConstraintLeftHand").GetComponent<H_Anim_Generic>();
        H_Anim_Generic left_elbow_constraint = GameObject.Find("ConstraintLeftElbow").GetComponent<H_Anim_Generic>();

        H_Anim_Generic right_hand_constraint = GameObject.Find("ConstraintRightHand").GetComponent<H_Anim_Generic>();
        H_Anim_Generic right_elbow_constraint = GameObject.Find("ConstraintRightElbow").GetComponent<H_Anim_Generic>();

        left_hand_constraint.HeightConstraint = false;
        left_elbow_constraint.HeightConstraint = false;
        right_hand_constraint.HeightConstraint = false;
        right_elbow_constraint.HeightConstraint = false;

        TakeBiomechanicsToCharacter();

        // With validation off, CharacterAPI clears both halts and stops driving the warnings.
        character.GetComponent<BiomechanicsValidation>().enabled = false;
        DelayedRenderer[] allRenderers = FindObjectsOfType<DelayedRenderer>();
        foreach (DelayedRenderer renderer in allRenderers)
        {
            // Disabling the component stops its Update, so the mesh renderer it would toggle stays
            // off.
            renderer.enabled = false;
            renderer.gameObject.GetComponent<MeshRenderer>().enabled = false;
        }

        GameObject.Find("RGS FP Camera").SetActive(false);


    }
}
