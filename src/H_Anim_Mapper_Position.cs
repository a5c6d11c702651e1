/*
 * Sets a GameObject's local position from position messages for one joint, then can smooth the
 * world position with one KalmanFilter_1DPosition per axis. Map matches messages by runtime type
 * name and joint_name. It parses three numbers, flips X, scales by retargetingFactor and applies
 * the vector only if every component is finite. Inspector settings are copied into all three
 * filters on every call.
 */
using UnityEngine;
using IIRC.Biomechanics;
using System;
using System.Globalization;

public class H_Anim_Mapper_Position:H_Anim_Mapper {
	public H_Anim_Specification.HAnimJoints HAnimJoint;
	/// <summary>
	/// Uniform scale on the parsed vector; e.g. 0.5 turns the message "1 2 3" into (-0.5, 1, 1.5).
	/// </summary>
	public float retargetingFactor=1f;

    KalmanFilter_1DPosition kf_x;
    KalmanFilter_1DPosition kf_y;
    KalmanFilter_1DPosition kf_z;
    public double positionVariance;
    public double velocityVariance;
    public double positionMeasurementVariance;
    public double velocityMeasurementVariance;

    /// <summary>
    /// Copied into each filter's friction_model, which becomes the velocity carry-over factor in
    /// its transition matrix.
    /// </summary>
    [Space]
    public double friction;
    public double velocity;

    public bool Filter;

    Vector3 lastPosition;
    Vector3 lastVelocity;

    /// <summary>
    /// The filters exist only after Start, so Map must not run before it.
    /// </summary>
    void Start() {
        kf_x = new KalmanFilter_1DPosition();
        kf_x.generate_report = false;
        kf_y = new KalmanFilter_1DPosition();
        kf_y.generate_report = false;
        kf_z = new KalmanFilter_1DPosition();
        kf_z.generate_report = false;

    }

    public override void Map(BiomechanicalIRCMessage _biomechanical_IRC_message) {
        bool measured = false;
        if (_biomechanical_IRC_message.GetType().Name.Equals("IDirectJointController"))
        {
            IDirectJointController idc = (IDirectJointController)_biomechanical_IRC_message;
            if (idc.joint_name.Equals(this.HAnimJoint.ToString()))
            {
                Vector3 vector = retargetingFactor * Parse(_biomechanical_IRC_message.getValue());
                // A vector with any NaN or infinite component is dropped, which also skips
                // filtering for this call.
                if (!float.IsNaN(vector.x) && !float.IsNaN(vector.y) && !float.IsNaN(vector.z) && !float.IsInfinity(vector.x) && !float.IsInfinity(vector.y) && !float.IsInfinity(vector.z))
                {
                    this.transform.localPosition = vector;
                    measured = true;
                }             



            }
        }

        // Copied on every call, with or without a measurement, so runtime edits reach the next
        // filtered sample.
        kf_x.positionVariance = this.positionVariance;
        kf_x.velocityVariance = this.velocityVariance;
        kf_x.positionMeasurementVariance = this.positionMeasurementVariance;
        kf_x.velocityMeasurementVariance = this.velocityMeasurementVariance;
        kf_x.velocity_model = velocity;
        kf_x.friction_model = friction;

        kf_y.positionVariance = this.positionVariance;
        kf_y.velocityVariance = this.velocityVariance;
        kf_y.positionMeasurementVariance = this.positionMeasurementVariance;
        kf_y.velocityMeasurementVariance = this.velocityMeasurementVariance;
        kf_y.velocity_model = velocity;
        kf_y.friction_model = friction;

        kf_z.positionVariance = this.positionVariance;
        kf_z.velocityVariance = this.velocityVariance;
        kf_z.positionMeasurementVariance = this.positionMeasurementVariance;
        kf_z.velocityMeasurementVariance = this.velocityMeasurementVariance;
        kf_z.velocity_model = velocity;
        kf_z.friction_model = friction;

        if (this.Filter && measured)
        {
            // Reads the world position produced by the local assignment above and writes world
            // position back; each filter derives velocity from its own previous input.
            Vector3 filtered = new Vector3(kf_x.Filter(transform.position.x), kf_y.Filter(transform.position.y), kf_z.Filter(transform.position.z));
            if (!float.IsNaN(filtered.x))
                transform.position = filtered;
        }
	}

	public override void GetLabel(){
	}

	/// <summary>
	/// Needs at least three space-separated numbers in invariant-culture format; fewer words or
	/// non-numeric text throws, and Map does not catch it.
	/// </summary>
	private Vector3 Parse(string IrcMsg){        
		string[] words=IrcMsg.Split(' ');
		return new Vector3(-Convert.ToSingle(words[0], CultureInfo.InvariantCulture),Convert.ToSingle(words[1], CultureInfo.InvariantCulture),Convert.ToSingle(words[2], CultureInfo.InvariantCulture));
	}

    

}
