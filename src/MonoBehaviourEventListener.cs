/*
 * Provides a static broadcast: every listener subclass registered through CustomEvent.AddListener
 * gets onEventReceived called on each CustomEvent.Trigger, with the sender's name and a signature
 * string. Trigger first drops the listeners that have been destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A custom event that allows other scripts to invoke a function on all registered objects.
/// </summary>
public class MonoBehaviourEventListener : MonoBehaviour {
	

	/// <summary>
	/// Function that is called when a trigger event is received...After registering with CustomEvent
	/// </summary>
	protected virtual void onEventReceived(string sender_name, string signature) {

	}


	public class CustomEvent : ScriptableObject {

		/// <summary>
		/// Shared by all callers; Trigger enumerates it in Stack order, newest listener first.
		/// </summary>
		static Stack ListenerList = new Stack();

		public static void AddListener(MonoBehaviour _l) {


			// Objects that are not MonoBehaviourEventListener are silently skipped, and a listener
			// pushed twice is called twice per event.
			if (_l is MonoBehaviourEventListener)
			{
				ListenerList.Push(_l);
			}

		}

		public static void Trigger(string sender_name, string sender_signature) {
		
			ListenerList = new Stack(ListenerList.ToArray().Cast<MonoBehaviour>().Where(l => l != null).Reverse().ToArray());
			foreach(MonoBehaviour myObj in ListenerList)
			{
				(myObj as MonoBehaviourEventListener).onEventReceived(sender_name, sender_signature);
			}

		}



	}


}
