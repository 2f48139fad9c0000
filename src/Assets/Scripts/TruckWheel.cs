/*
 * Spins a wheel about its local z axis by the distance its parent has travelled along its front,
 * divided by the wheel radius.
 */
using UnityEngine;

public class TruckWheel : MonoBehaviour
{
	[SerializeField]
	private float Radius = 1; 

	private Vector3 lastPosition;
	private float angle;

	private void LateUpdate()
	{
		Vector3 currentPos = transform.position;
		currentPos.y = 0;
		Vector3 delta = currentPos - lastPosition;


		// -parent right as front
		Vector3 parentFront = -transform.parent.right;
		// Distance along the forward
		float f = Vector3.Dot(delta, parentFront) / Radius;
		angle += f;

		transform.localRotation = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg);

		lastPosition = currentPos;
	}
}
