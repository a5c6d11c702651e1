/*
 * Holds three enums of joint, anatomy and segment names. The mappers compare HAnimJoints member
 * names, via ToString, with incoming joint_name values, so renaming a member changes which
 * messages match.
 */
using UnityEngine;
using UnityEngine.UI;


public class H_Anim_Specification:ScriptableObject {

	public enum HAnimJoints{
		l_clavicle,
		l_shoulder,
		l_elbow,
		l_elbow_pos,
		l_wrist,
		l_wrist_pos,
		r_clavicle,
		r_shoulder,
		r_elbow,
		r_elbow_pos,
		r_wrist,
		r_wrist_pos,
		head,
		trunk,
	}
	
	public enum HAnimAnatomy{
		l_thumb_flexion,
		l_index_flexion, 
		l_middle_flexion,
		l_ring_flexion,
		l_pinky_flexion,
		l_hand_flexion,
		r_thumb_flexion,
		r_index_flexion, 
		r_middle_flexion,
		r_ring_flexion,
		r_pinky_flexion,
		r_hand_flexion,
	}

	public enum HAnimSegments{
		l_upperarm,
		l_forearm,
		l_hand,
		r_upperarm,
		r_forearm,
		r_hand,

	}
}
