/*
 * Holds the scene's tactics screen UI and exposes it read-only.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;

public class TacticsUIHandler : MonoBehaviour
{
	[SerializeField] private TacticsScreenUI tacticsUI;
	public TacticsScreenUI TacticsUI => tacticsUI;
}
