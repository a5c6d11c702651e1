/*
 * Stores named generic controller values from incoming messages in a static table shared by all
 * components, and defines the abstract mapper base that H_Anim_Controller feeds. The table only
 * updates names that other components have seeded, as ReadConfidence does in Start; those
 * components then poll it each frame. The base also gives subclasses orientation parsing and
 * quaternion normalization.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class H_Anim_GenericController : H_Anim_Mapper
{
    public override void GetLabel() { }


    public static Dictionary<string, float> GenericControllers = new Dictionary<string, float>();

    public override void Map(IIRC.Biomechanics.BiomechanicalIRCMessage _biomechanical_IRC_message)
    {
        
        
        // Compares the exact runtime class name, so only messages of that class are read.
        if (_biomechanical_IRC_message.GetType().Name.Equals("IGenericController"))
        {
            IIRC.Biomechanics.IGenericController controller = (IIRC.Biomechanics.IGenericController)_biomechanical_IRC_message;

            // Names that are not already in the table are dropped, never added.
            if (GenericControllers.ContainsKey(controller.controller_name))
            {
                GenericControllers[controller.controller_name] = controller.amount;            
            }
        }



    }


}

public abstract class H_Anim_Mapper : MonoBehaviour, Mapper
{

	protected string IRCMessageInfo;

	// Map takes on of the biomechanical values and maps it into the H-Anim variable
	public abstract void Map(IIRC.Biomechanics.BiomechanicalIRCMessage _biomechanical_IRC_message);

	// get the label for debug
	public abstract void GetLabel();

	/// <summary>
	/// H_Anim_Controller checks this field, not the component's enabled flag, before calling Map.
	/// </summary>
	public bool enabled = true;

	public void SetIRCMessageInfo(string info)
	{ IRCMessageInfo = info; }

	private void LateUpdate()
	{
		QuaternionCorrector.Reset();
	}

	/// <summary>
	/// Expects "YPR yaw pitch roll" or "Quaternion x y z w", space-separated, with
	/// invariant-culture numbers. A wrong count or an unknown type throws ArgumentException, and an
	/// unparseable number throws from Convert; mapIndex is not read.
	/// </summary>
	protected static Quaternion parseIRCOrientation(string IRC_Orientation, int mapIndex = -1)
	{
		string[] IRCOrientationArray = IRC_Orientation.Split(' ');

		Quaternion orientationResult = Quaternion.identity;

		switch (IRCOrientationArray[0])
		{
			case "YPR":
				if (IRCOrientationArray.Length != 4)
				{
					throw new System.ArgumentException("Invalid parameter count:" + IRCOrientationArray.Length + ". Expecting 4.");
				}
				{
					Quaternion toblenderaxisyaw = Quaternion.identity;
					Quaternion toblenderaxispitch = Quaternion.identity;
					Quaternion toblenderaxisroll = Quaternion.identity;
					// An "unknown" angle leaves that axis at identity; for example, "YPR 0 90 0"
					// cancels the -90 pitch offset and gives identity.
					if (IRCOrientationArray[1] != "unknown")
						toblenderaxisyaw = Quaternion.Euler(0, -(float)Convert.ToDouble(IRCOrientationArray[1], CultureInfo.InvariantCulture), 0);
					if (IRCOrientationArray[2] != "unknown")
						toblenderaxispitch = Quaternion.Euler((float)Convert.ToDouble(IRCOrientationArray[2], CultureInfo.InvariantCulture) - 90, 0, 0);
					if (IRCOrientationArray[3] != "unknown")
						toblenderaxisroll = Quaternion.Euler(0, 0, -(float)Convert.ToDouble(IRCOrientationArray[3], CultureInfo.InvariantCulture));

					orientationResult = toblenderaxisroll * toblenderaxisyaw * toblenderaxispitch;
				}
				break;
			case "Quaternion":
				if (IRCOrientationArray.Length != 5)
				{
					throw new System.ArgumentException("Invalid parameter count:" + IRCOrientationArray.Length + ". Expecting 5.");
				}
				// x, y and z are negated, and w is kept.
				orientationResult.x = -Convert.ToSingle(IRCOrientationArray[1], CultureInfo.InvariantCulture);
				orientationResult.y = -Convert.ToSingle(IRCOrientationArray[2], CultureInfo.InvariantCulture);
				orientationResult.z = -Convert.ToSingle(IRCOrientationArray[3], CultureInfo.InvariantCulture);
				orientationResult.w = Convert.ToSingle(IRCOrientationArray[4], CultureInfo.InvariantCulture);


				break;
			default:
				Debug.Log("Unknow orientation info");
				throw new System.ArgumentException("Unknow orientation info");
		}
		return orientationResult;
	}

	protected static void NormalizeQuaternion(ref Quaternion q)
	{
		float lengthD = 0.0f;
		for (int i = 0; i < 4; i++)
		{
			lengthD += q[i] * q[i];
		}
		// Example: (0,0,0,2) sums to 4, giving a factor of 0.5 and the result (0,0,0,1); a zero
		// quaternion gives NaN components.
		float length = 1.0f / Mathf.Sqrt(lengthD);
		for (int i = 0; i < 4; i++)
		{
			q[i] *= length;
		}
	}
	
}
