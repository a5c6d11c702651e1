/*
 * Blinks a UI arrow image: Blink flips isOn every 0.4 s, and Update shows that phase only while
 * the static flag for this arrow's side is set, otherwise hiding the image.
 */
using UnityEngine;

public class HCI_Arrow : MonoBehaviour
{
    public bool isLeft;
    bool isOn;

    public static bool activeLeft;
    public static bool activeRight;


    // Use this for initialization
    void Start () {
        InvokeRepeating("Blink", 0, 0.4f);
	}
	
	// Update is called once per frame
	void Update () {
        if ((activeLeft && isLeft) || (activeRight && !isLeft))
            GetComponent<UnityEngine.UI.Image>().enabled = isOn;
        else
            GetComponent<UnityEngine.UI.Image>().enabled = false;
    }

    void Blink()
    {
        isOn = !isOn;
    }
}
