/*
 * Lets a subclass broadcast a signature to all registered listeners, with its GameObject's name as
 * sender.
 */
using UnityEngine;

/// <summary>
/// A custom event that allows other scripts to invoke a function on all registered objects.
/// </summary>
public class MonoBehaviourEventSender : MonoBehaviour {

	protected void Trigger(string signature) {

		MonoBehaviourEventListener.CustomEvent.Trigger(gameObject.name, signature);

	}

}
