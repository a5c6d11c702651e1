/*
 * Eases this object each frame toward the target's position plus an offset.
 */
using UnityEngine;

public class CameraFollowTarget : MonoBehaviour
{
	[SerializeField]
	private Transform _target;
	[SerializeField]
	private float _step;
	[SerializeField]
	private Vector3 _offset;

	private void Update()
	{
		// Closes step times deltaTime of the gap; a fraction above 1 snaps straight there.
		this.transform.position = Vector3.Lerp(this.transform.position, this._target.transform.position + this._offset, this._step * Time.deltaTime);
	}
}
