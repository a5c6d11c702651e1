/*
 * Mirrors the world position each frame into an Inspector-visible field.
 */
using UnityEngine;

public class WorldTransformInspector : MonoBehaviour {

	[SerializeField]
	public Vector3 WorldTransform;
	
	private void Update() {
		
		WorldTransform = transform.position;
		
	}
}
