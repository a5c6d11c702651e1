using UnityEngine;


public class Tracking : MonoBehaviour
{

    public delegate void TrackingAction(IIRC.PareticSide hand);
    // Start is called before the first frame update
    public static event TrackingAction OnTrackingReconnect;
    public static event TrackingAction OnTrackingLost;

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
