using UnityEngine;

public class Warnings : MonoBehaviour
{

    public GameObject wrw;
    public GameObject wre;
    
    public GameObject wlw;
    public GameObject wle;



    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
