/*
 * Derives a two-axis balance reading each frame from the tracked head and trunk child joints. Axes
 * is trunk minus head in x and z, so a head at (0.1, y, 0.2) over a trunk at (0, y, 0) gives
 * (-0.1, -0.2).
 */
using UnityEngine;

public class Equilibrium : MonoBehaviour {
    GameObject HeadGo,TrunkGo, RootGo;
    Vector3 hp,bp;

    public Vector2 Axes;

    // Start is called before the first frame update
    void Start()
    {
        HeadGo = transform.Find("Head").gameObject;
        TrunkGo = transform.Find("Trunk").gameObject;
        RootGo = transform.Find("SpineBase").gameObject;

    }

    // Update is called once per frame
    void Update()
    {
        hp = HeadGo.GetComponent<CustomJointMapper>().kposition;
        bp = TrunkGo.GetComponent<CustomJointMapper>().kposition;
        Axes = new Vector2(bp.x - hp.x, bp.z - hp.z);

    }
}
