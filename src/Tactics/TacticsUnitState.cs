/*
 * Serializable snapshots of a tactics unit. TacticsUnitAnimatorState records an Animator's enabled
 * flag, the value of every parameter, and each layer's current state hash, normalized time and
 * weight, and can write them back. It uses one-letter XML element names to keep saves small.
 * GetAnimatorState appends without clearing, so it expects a fresh instance. TacticsUnitState adds
 * per-unit combat values and one such animator snapshot on top of TacticsObjectState.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class TacticsUnitAnimatorState
{
	/// <summary>
	/// Only the value field matching Type is meaningful; triggers use BoolValue.
	/// </summary>
	public class ParameterState
	{
		[XmlElement(ElementName = "N")]
		public int NameHash { get; set; }
		[XmlElement(ElementName = "T")]
		public AnimatorControllerParameterType Type { get; set; }

		[XmlElement(ElementName = "B")]
		public bool BoolValue { get; set; }
		[XmlElement(ElementName = "I")]
		public int IntValue { get; set; }
		[XmlElement(ElementName = "F")]
		public float FloatValue { get; set; }
	}

	public class LayerState
	{
		[XmlElement(ElementName = "I")]
		public int LayerIndex { get; set; }
		[XmlElement(ElementName = "N")]
		public int StateName { get; set; }
		[XmlElement(ElementName = "P")]
		public float Position { get; set; }
		[XmlElement(ElementName = "W")]
		public float Weight { get; set; }
	}


	[XmlArray("Ps"), XmlArrayItem("P")]
	public List<ParameterState> Parameters { get; set; } = new List<ParameterState>();
	[XmlArray("Ls"), XmlArrayItem("L")]
	public List<LayerState> Layers { get; set; } = new List<LayerState>();

	public bool IsEnabled { get; set; }
	

	public void GetAnimatorState(Animator animator)
	{
		IsEnabled = animator.enabled;

		foreach (AnimatorControllerParameter p in animator.parameters)
		{
			Parameters.Add(GetParamState(animator, p));
		}

		for (int i = 0; i < animator.layerCount; i++)
		{
			Layers.Add(GetLayerState(animator, i));
		}
	}

	public void ApplyAnimatorState(Animator animator)
	{
		// Enabled is restored first, then parameters by name hash, then layers.
		animator.enabled = IsEnabled;

		for (int i = 0; i < Parameters.Count; i++)
		{
			ApplyParamState(animator, Parameters[i]);
		}

		for (int i = 0; i < Layers.Count; i++)
		{
			ApplyLayerState(animator, Layers[i]);
		}
	}



	ParameterState GetParamState(Animator animator, AnimatorControllerParameter p)
	{
		ParameterState state = new ParameterState();
		state.Type = p.type;
		state.NameHash = p.nameHash;

		switch (p.type)
		{
			case AnimatorControllerParameterType.Bool:
				state.BoolValue = animator.GetBool(state.NameHash);
				break;
			case AnimatorControllerParameterType.Float:
				state.FloatValue = animator.GetFloat(state.NameHash);
				break;
			case AnimatorControllerParameterType.Int:
				state.IntValue = animator.GetInteger(state.NameHash);
				break;
			case AnimatorControllerParameterType.Trigger:
				// Reading a trigger with GetBool tells whether it is currently set and not yet
				// consumed.
				state.BoolValue = animator.GetBool(state.NameHash);
				break;
			default:
				break;
		}

		return state;
	}

	void ApplyParamState(Animator animator, ParameterState state)
	{
		switch (state.Type)
		{
			case AnimatorControllerParameterType.Bool:
				animator.SetBool(state.NameHash, state.BoolValue);
				break;
			case AnimatorControllerParameterType.Float:
				animator.SetFloat(state.NameHash, state.FloatValue);
				break;
			case AnimatorControllerParameterType.Int:
				animator.SetInteger(state.NameHash, state.IntValue);
				break;
			case AnimatorControllerParameterType.Trigger:
				// A false value resets the trigger, so a pending trigger from before the load does
				// not fire.
				if (state.BoolValue)
					animator.SetTrigger(state.NameHash);
				else
					animator.ResetTrigger(state.NameHash);
				break;
			default:
				break;
		}
	}


	LayerState GetLayerState(Animator animator, int layerIndex)
	{
		LayerState state = new LayerState();
		AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(layerIndex);

		state.LayerIndex = layerIndex;
		state.StateName = info.fullPathHash;
		// Normalized time can exceed 1 for looping states, with the integer part counting
		// completed loops.
		state.Position = info.normalizedTime;
		state.Weight = animator.GetLayerWeight(layerIndex);

		return state;
	}

	void ApplyLayerState(Animator animator, LayerState state)
	{
		// Only layers 0 and 2 are replayed to their saved state and time; every layer gets its
		// weight back.
		if (state.LayerIndex == 0 || state.LayerIndex == 2)
		{
			animator.Play(state.StateName, state.LayerIndex, state.Position);
		}
		animator.SetLayerWeight(state.LayerIndex, state.Weight);
	}
}


public class TacticsUnitState : TacticsObjectState
{
	public int ActionPoints { get; set; }

	public InjuryBodyParts Injury { get; set; }
	public int BloodlossTurnsTillDeath { get; set; }
	public int BloodlossTurns { get; set; }
	public bool IsBloodStopped { get; set; }


	public bool IsDead { get; set; }
	public int PhaseToDisappear { get; set; }

	public int RemainingStunnedTurns { get; set; }
	public int StunnedTurns { get; set; }

	public int FreezeTurns { get; set; }
	public int RemainingFreezeTurns { get; set; }

	public bool InLowCover { get; set; }
	public bool IsCarrying { get; set; }
	public bool IsLyingOnTheSide { get; set; }

	public List<bool> ItemsInHand { get; set; } = new List<bool>();

	public TacticsUnitAnimatorState AnimationState { get; set; } = new TacticsUnitAnimatorState();
}
