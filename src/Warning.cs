/*
 * Blinks a warning figure on this object's renderer every 0.8 s while isActive, alternating the up
 * and down textures for one gender. When inactive, it hides the renderer and resets so the next
 * active blink shows the up texture.
 */
using UnityEngine;

public class Warning : MonoBehaviour {


    public bool isActive;
    bool upDown;
    
    SetupLoader sl;

    public Texture2D man_up;
    public Texture2D man_down;
    public Texture2D woman_up;
    public Texture2D woman_down;

    IIRC.Gender gender;
    
	// Use this for initialization
	void Start () {
        sl = FindObjectOfType<SetupLoader>();
        

        InvokeRepeating("Blink", 0, 0.8f);
        // A NOT_SPECIFIED gender is replaced once, in Start, by a random choice between male and
        // female.
        if (gender == IIRC.Gender.NOT_SPECIFIED)
            gender = UnityEngine.Random.value > 0.5f ? IIRC.Gender.MALE : IIRC.Gender.FEMALE;
    }
	
	// Update is called once per frame
	void Update () {
    }

    void Blink()
    {
        if (isActive)
        {
            GetComponent<Renderer>().enabled = true;
            Texture2D tex;
            if (upDown)
                tex = (gender == IIRC.Gender.MALE) ? man_up : woman_up;
            else
                tex = (gender == IIRC.Gender.MALE) ? man_down : woman_down;

            GetComponent<Renderer>().material.mainTexture = tex;
            upDown = !upDown;

        }
        else
        {
            upDown = true;
            GetComponent<Renderer>().enabled = false;
        }
    }
}
