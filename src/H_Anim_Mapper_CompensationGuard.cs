using UnityEngine;

public class H_Anim_Mapper_CompensationGuard : MonoBehaviour
{

    public bool compensationGuardStatus;
    public GameObject Visualizer;

    // Start is called before the first frame update
    void Start()
    {
        H_Anim_GenericController.GenericControllers["compensation_guard"] = 0.0f;
        Visualizer = GameObject.Find("HeadTrackingOutOfBounds").gameObject;
    }

    // Update is called once per frame
    void Update()
    {
        if (float.Parse(H_Anim_GenericController.GenericControllers["compensation_guard"].ToString()) == 1.0f)
        {
            // Head tracking is out of bounds
            if (compensationGuardStatus == false)
            {
                compensationGuardStatus = true;
                Visualizer.GetComponent<DelayedRenderer>().In(0);
            }

        }
        else
        {
            // Head tracking is NOT out of bounds
            if (compensationGuardStatus == true)
            {
                compensationGuardStatus = false;
                Visualizer.GetComponent<DelayedRenderer>().Out(0);
            }

        }
    }
}
