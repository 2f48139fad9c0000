/*
 * Cancels the parent's local scale each LateUpdate by using its reciprocal; for example, a parent
 * scale of 2 gives 0.5.
 */
using UnityEngine;

public class NoScaling : MonoBehaviour {
	void LateUpdate () {
		Vector3 parentScale = transform.parent.localScale;
		transform.localScale = new Vector3(1.0f / parentScale.x, 1.0f / parentScale.y, 1.0f / parentScale.z);
	}
}
