/*
 * Turns a GameObject to follow orientation messages for one joint. Map keeps only
 * IDirectJointController messages whose joint_name equals the chosen HAnimJoints member's name,
 * then parses, inverts, offsets and optionally mirrors the orientation. It can also pass the
 * result through ApplyRollConstraint before writing transform.rotation.
 */
using System.Collections.Generic;
using UnityEngine;
using IIRC.Biomechanics;
using System;


public class H_Anim_Mapper_Joint:H_Anim_Mapper {
	public H_Anim_Specification.HAnimJoints HAnimJoint;

	public Vector3 eulerCorrection=Vector3.zero;
    public bool mirror;
    public bool rollContraint;
    public float rollCorrectionAmount;

    List<Vector3> prevPosition = new List<Vector3>();

    void Start() {
        prevPosition.Add(Vector3.zero);
    }

	public override void Map(BiomechanicalIRCMessage _biomechanical_IRC_message) {
        // The test uses the runtime type's simple name, so a subclass of IDirectJointController
        // does not match.
        if (_biomechanical_IRC_message.GetType().Name.Equals("IDirectJointController")) 
		{
			IDirectJointController idc=(IDirectJointController)_biomechanical_IRC_message;
			if(idc.joint_name.Equals(this.HAnimJoint.ToString())){				

				Quaternion quaternion=Quaternion.identity;
				// Any parse failure falls back to identity, so a bad message sets the joint to the
				// Euler offset alone rather than leaving it as it was.
				try{
					Quaternion khronosQuat=H_Anim_Mapper.parseIRCOrientation(idc.orientation_info+" "+idc.orientation);
				    // Negating x and y while keeping z and w gives the same rotation seen with the
				    // Z axis reversed.
				    quaternion=new Quaternion(-khronosQuat.x,-khronosQuat.y,khronosQuat.z,khronosQuat.w);
				}catch{
					quaternion=Quaternion.identity;
				}


				Quaternion correctedQuaternion = Quaternion.Inverse(quaternion) * Quaternion.Euler(this.eulerCorrection);

                if (mirror)
                {
                    // (0,1,0,0) is a half-turn about Y, so multiplying on both sides turns the
                    // rotation's frame by 180 degrees about Y.
                    correctedQuaternion = new Quaternion(0, 1, 0, 0) * correctedQuaternion * new Quaternion(0, 1, 0, 0);
                }

                Vector3 past = prevPosition[0];
                for(int i=1; i < prevPosition.Count; i++)
                {
                    past = (past + prevPosition[i]) / 2;
                }

                if (rollContraint)
                {
                    ApplyRollConstraint(ref correctedQuaternion);
                }
                transform.rotation = correctedQuaternion;

                prevPosition.Add(transform.position);
                if (prevPosition.Count > 20)
                {
                    prevPosition.RemoveAt(0);
                }
                
                

            }
		}

	}

	public override void GetLabel(){
	}


    /// <summary>
    /// Builds the unit vector perpendicular to the joint's right axis that lies in the vertical
    /// plane through that axis. It then turns the rotation about its own X axis by the angle from
    /// its up vector to that vector, plus rollCorrectionAmount, using a throwaway GameObject that
    /// is destroyed on both return paths.
    /// </summary>
    public void ApplyRollConstraint(ref Quaternion corrected)
    {
        GameObject _clone = new GameObject();
        _clone.transform.rotation = corrected;
        _clone.transform.position = this.transform.position;
        Vector3 euler = _clone.transform.localEulerAngles;

        Vector3 correction = Vector3.zero;

        Vector3 newX = _clone.transform.right;

        if (newX.x == 0)
        {
            GameObject.Destroy(_clone);
            return;
        }
        //complete with any if its unitary module is 1
        if (newX.y != 0)
        {

            // Chosen so (1, y_0, z_0) is perpendicular to newX; e.g. newX (0.707, 0.707, 0) gives
            // y_0 = -1, z_0 = 0 and a correction of (0.707, -0.707, 0).
            float y_0 = -(Mathf.Pow(newX.z, 2) + Mathf.Pow(newX.x, 2)) / (newX.x * newX.y);
            float z_0 = newX.z / newX.x;



            correction.x = Mathf.Sqrt(1 / (1 + Mathf.Pow(y_0, 2) + Mathf.Pow(z_0, 2)));
            correction.y = y_0 * correction.x;
            correction.z = z_0 * correction.x;

        }
        else
        {
            correction = Vector3.up;
        }

        if (euler.x < 0)
        {
            correction = -correction;
        }


        float correctionAngle = Vector3.Angle(_clone.transform.up, correction);

        correctionAngle += this.rollCorrectionAmount;
        if (correctionAngle > 180)
        {
            correctionAngle = -correctionAngle;
        }

        // Turning in Space.Self about local X keeps the right axis where it was and changes only
        // the roll.
        _clone.transform.Rotate(correctionAngle, 0, 0, Space.Self);
        corrected = _clone.transform.rotation;
        GameObject.Destroy(_clone);

    }

}
