using UnityEngine;

public class HCI_Gizmo : MonoBehaviour {


    Equilibrium eq;


	// Use this for initialization
	void Start () {
        eq = FindObjectOfType<Equilibrium>();
    }

    // Update is called once per frame
    void Update () {

        transform.localPosition = new Vector3(eq.Axes.x * 100 ,eq.Axes.y * 100, transform.localPosition.z);
    }
}
