/*
 * Moves this object along world X at Speed units per second from its starting position; the offset
 * keeps growing for as long as the object updates.
 */
using UnityEngine;

public class CloudsCookieAnimator : MonoBehaviour
{
	[SerializeField]
	private Light Light;

	[SerializeField]
	private float Speed = 1f;

	private Vector3 offset = Vector3.zero;

	private Vector3 initialPosition;

	private void Reset()
	{
		Light = GetComponent<Light>();
	}

	private void Start()
	{
		initialPosition = base.transform.position;
	}

	private void Update()
	{
		offset.x += Speed * Time.deltaTime;
		base.transform.position = initialPosition + offset;
	}
}
