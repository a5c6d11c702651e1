/*
 * Moves a ball that enters this trigger to the x of _targetTransform, keeping its y and z, and
 * mirrors its direction on x with y zeroed.
 */
using UnityEngine;

public class TeleportWall : MonoBehaviour
{
    [SerializeField]
    private Transform _targetTransform;

    private void OnTriggerEnter(Collider other)
    {
        if(other.CompareTag("Ball"))
        {
            other.transform.position = new Vector3(_targetTransform.position.x, other.transform.position.y, other.transform.position.z);
            other.GetComponent<Ball>().Dir = new Vector3(-other.GetComponent<Ball>().Dir.x, 0.0f, other.GetComponent<Ball>().Dir.z);
        }
    }
}
