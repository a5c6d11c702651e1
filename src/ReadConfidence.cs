/*
 * Works out whether each hand is tracked from the wrist confidence values that
 * H_Anim_GenericController keeps in its shared table, and answers per-hand queries for
 * CharacterAPI. Start seeds both keys with 0 so the table accepts incoming values, and Update
 * reads them every frame.
 */
using UnityEngine;

public class ReadConfidence : Singleton<ReadConfidence>
{
    // Start is called before the first frame update
    private bool l_hand_tracked;
    private bool r_hand_tracked;
    void Start()
    {
        H_Anim_GenericController.GenericControllers["l_wrist_confidence"] = 0.0f;
        H_Anim_GenericController.GenericControllers["r_wrist_confidence"] = 0.0f;
    }

    public bool GetTrackingState(IIRC.PareticSide hand)
    {
        switch (hand)
        {
            case IIRC.PareticSide.LEFT:
                return l_hand_tracked;
            case IIRC.PareticSide.RIGHT:
                return r_hand_tracked;
            default:
                // Any other side reports tracked only when both hands are tracked.
                return r_hand_tracked && l_hand_tracked;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Any nonzero confidence, such as 0.2, counts as tracked; only exactly 0 clears the flag.
        if (float.Parse(H_Anim_GenericController.GenericControllers["l_wrist_confidence"].ToString()) == 0.0f)
        {
            if (l_hand_tracked)
            {
                l_hand_tracked = false;
            }

        }
        else
        {
            if (!l_hand_tracked)
            {
                l_hand_tracked = true;
            }

        }

        if (float.Parse(H_Anim_GenericController.GenericControllers["r_wrist_confidence"].ToString()) == 0.0f)
        {
            if (r_hand_tracked)
            {
                r_hand_tracked = false;
            }

        }
        else
        {
            if (!r_hand_tracked)
            {
                r_hand_tracked = true;
            }

        }

    }
}
