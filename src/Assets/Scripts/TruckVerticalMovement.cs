/*
 * Bobs a truck up and down while it moves: the bounce follows |sin| and is scaled by the
 * horizontal speed, so it fades to nothing when the truck stands still. Only horizontal movement
 * is measured, so the bounce itself does not count toward the speed.
 */
using UnityEngine;

public class TruckVerticalMovement : MonoBehaviour
{
	[SerializeField]
	private float MaxHeight = 0.1f;
	[SerializeField]
	private float Frequency = 1;
	[SerializeField]
	private float MaxSpeed = 10;

	private float time = 0;
	private Vector3 lastPosition;

	private void Start()
	{
		lastPosition = transform.position;
		lastPosition.y = 0;
	}

	private void LateUpdate()
	{
		// Skips paused frames, which would otherwise divide by zero when working out the speed.
		if(Time.deltaTime == 0)
		{
			return;
		}

		Vector3 p = transform.position;
		Vector3 newP = p;
		newP.y = 0;
		// Speed as a 0 to 1 fraction of MaxSpeed. For example, moving 5 units per second with
		// MaxSpeed 10 gives 0.5, so the peak lift with MaxHeight 0.1 is 0.05.
		float distanceRatio = Mathf.Clamp(Vector3.Distance(newP, lastPosition) / Time.deltaTime, 0, MaxSpeed) / MaxSpeed;
		// The |sin| bounce peaks once every 1 / Frequency seconds.
		time += Time.deltaTime * Frequency;
		float delta = (Mathf.Abs(Mathf.Sin(time * Mathf.PI)) * distanceRatio) * MaxHeight;

		p.y += delta;
		transform.position = p;

		lastPosition = newP;
	}
}
