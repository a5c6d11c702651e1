/*
 * Pins this object to an offset in a found root's local space, blending rotation between level yaw
 * and full orientation.
 */
using UnityEngine;

public class CameraTrackerFollower : MonoBehaviour
{
	public float tiltHorizonAmpunt;

	private Transform ct;

	public Vector3 posOffset;

	public float tilt;

	private void Start()
	{
		this.ct = GameObject.Find("BiomechanicalDummyIKRoot").transform;
	}

	private void Update()
	{
		Mathf.Clamp01(this.tiltHorizonAmpunt);
		this.transform.position = this.ct.TransformPoint(this.posOffset);
		Quaternion b = Quaternion.Euler(0f, this.ct.eulerAngles.y, 0f);
		// A blend of 0 keeps the horizon level; 1 copies the root's full tilt.
		this.transform.rotation = Quaternion.Slerp(b, this.ct.rotation, this.tiltHorizonAmpunt);
		// Pitch is overwritten with tilt after the blend.
		this.transform.localEulerAngles = new Vector3(this.tilt, this.transform.localEulerAngles.y, this.transform.localEulerAngles.z);
	}
}
