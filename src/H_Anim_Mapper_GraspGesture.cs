/*
 * Turns hand flexion values from anatomy messages into grasp and release events for each hand. Map
 * keeps the latest left and right flexion and invokes the matching event only when a hand switches
 * between zero and nonzero flexion.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;


public class H_Anim_Mapper_GraspGesture : H_Anim_Mapper
{

	public float l_hand_flexion;
	public float r_hand_flexion;

	private bool l_hand_tracked = false;
	private bool r_hand_tracked = false;

	public L_hand_graspEvent L_hand_Grasp;
	public R_hand_graspEvent R_hand_Grasp;

	private bool l_hand_grasp = false;
	private bool r_hand_grasp = false;


	[System.Serializable]
	public class L_hand_graspEvent : UnityEvent<bool> { }

	[System.Serializable]
	public class R_hand_graspEvent : UnityEvent<bool> { }


	void Awake()
	{
		// Events left unset in the Inspector are created here, so Invoke always has a target.
		L_hand_Grasp = L_hand_Grasp ?? new L_hand_graspEvent();
		R_hand_Grasp = R_hand_Grasp ?? new R_hand_graspEvent();
	}



	void Start()
	{

		

	}

	public override void Map(IIRC.Biomechanics.BiomechanicalIRCMessage _biomechanical_IRC_message)
	{
		if (_biomechanical_IRC_message.GetType().Name.Equals("IAnatomyController"))
		{
			IIRC.Biomechanics.IAnatomyController anatomyController = (IIRC.Biomechanics.IAnatomyController)_biomechanical_IRC_message;

			if (anatomyController.part_name.Equals("r_hand_flexion"))
			{
				r_hand_flexion = Convert.ToSingle(anatomyController.getValue(), CultureInfo.InvariantCulture);
			}

			if (anatomyController.part_name.Equals("l_hand_flexion"))
			{
				l_hand_flexion = Convert.ToSingle(anatomyController.getValue(), CultureInfo.InvariantCulture);
			}

		}


		// This runs on every message, not just anatomy ones, but fires only on a change: flexion
		// 0.3 after 0 invokes true once, and a later 0 invokes false once.
		if (l_hand_flexion != 0f && !l_hand_grasp)
		{
			L_hand_Grasp.Invoke(true);
			l_hand_grasp = true;
		}
		else if (l_hand_flexion == 0f && l_hand_grasp)
		{
			L_hand_Grasp.Invoke(false);
			l_hand_grasp = false;
		}



		if (r_hand_flexion != 0f && !r_hand_grasp)
		{
			R_hand_Grasp.Invoke(true);
			r_hand_grasp = true;
		}
		else if (r_hand_flexion == 0f && r_hand_grasp)
		{
			R_hand_Grasp.Invoke(false);
			r_hand_grasp = false;
		}


	}

	public override void GetLabel() { }


}
