using UnityEngine;

public class JointClone : MonoBehaviour {

	/// <summary>
	/// Joint to copy it's position/ orientation to this GameObject.
	/// </summary>
	public GameObject JointToClone; 
	/// <summary>
	/// If true the Joint's orientation will be copied.
	/// </summary>
	public bool cloneOrientation;

    public Vector3 positionOffset = Vector3.zero;

    public Quaternion rotationOffset = Quaternion.identity;

    void LateUpdate() {
        transform.position = JointToClone.transform.position+positionOffset;
		if(cloneOrientation)
            transform.rotation = JointToClone.transform.rotation*rotationOffset;
	}
}
