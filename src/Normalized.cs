/*
 * Holds a float kept between 0 and 1.
 */
using UnityEngine;

public class Normalized : ScriptableObject {

	private float normalizedValue;

	private Normalized () {

		value = 0;
	}

	private Normalized (float _value) {

		value = _value;
	}


	public float value {
		get {
			return normalizedValue;
		}
		set {
			// Clamps on every write: 1.5 is stored as 1 and -0.2 as 0.
			normalizedValue = Mathf.Clamp (value, 0.0f, 1.0f);
		}
	}

}
