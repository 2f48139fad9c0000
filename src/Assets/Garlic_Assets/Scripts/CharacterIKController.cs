/*
 * Only stores inspector references to an animator, two foot transforms and a unit.
 */
using UnityEngine;

public class CharacterIKController : MonoBehaviour {
	[SerializeField]
	Animator Animator;

	[SerializeField]
	Transform LeftFoot;

	[SerializeField]
	Transform RightFoot;

	[SerializeField]
	TacticsUnit Unit;
}
