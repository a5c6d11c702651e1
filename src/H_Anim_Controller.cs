/*
 * Each frame, pulls the pending biomechanical messages from the IRC proxy and hands every message
 * to each enabled mapper below this object, in the order Start found them.
 */
using UnityEngine;

public class H_Anim_Controller : MonoBehaviour
{

	private H_Anim_Mapper[] mappedElements;
	private IIRC.Biomechanics.BiomechanicalIRCMessage[] IRC_Biomechanical = null;

	[SerializeField]
	private bool DebugMsg;


	void Start()
	{
		// The mappers are collected only once, so mappers added later are never fed.
		mappedElements = GetComponentsInChildren<H_Anim_Mapper>();
	}

    void Update()
    {
        System.Collections.Queue biomechanicalIRCMessages = new System.Collections.Queue(20);
        // Any exception from the proxy is swallowed, and the frame continues with whatever was
        // queued, possibly nothing; 20 is only the queue's starting capacity.
        try { Singleton<IRC_Proxy>.Instance.GetBiomechanicalModel(ref biomechanicalIRCMessages); } catch { }
        foreach (IIRC.Biomechanics.BiomechanicalIRCMessage ircBiomechanicalMessage in biomechanicalIRCMessages)
        {
            if (DebugMsg)
            {
                Debug.Log(ircBiomechanicalMessage.getLabel() + " " + ircBiomechanicalMessage.getValue());
            }
            foreach (H_Anim_Mapper mapping in mappedElements)
            {
                if (!mapping.enabled) continue;
                mapping.Map(ircBiomechanicalMessage);
            }
        }
        //to avoid enigne leaking
        biomechanicalIRCMessages = null;

    }
	

}
