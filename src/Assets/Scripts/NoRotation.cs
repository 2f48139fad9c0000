/*
 * Holds the object's world rotation at identity, reapplied in LateUpdate after the frame's other
 * updates.
 */
using UnityEngine;

public class NoRotation : MonoBehaviour {
	void LateUpdate () {
		transform.rotation = Quaternion.identity;
	}
}
