/*
 * Test scene that fades units in, shows helmets, and switches weapons on any button press.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterSetupTestScene : MonoBehaviour {
	[SerializeField]
	List<TacticsUnit> units = new List<TacticsUnit>();

	float timeSinceLastTest = 1;

	void Start () {
		foreach (var unit in units) {
			unit.FadeIn();
			unit.AnimationLibrary.Items.ShowHelmet();
		}

		ScreenFade.FadeIn(null);
	}

	public void Update() {
		timeSinceLastTest += Time.deltaTime;

		// The timer starts at 1, so the first press works at once; after a press, input is ignored
		// for 1 s.
		if (timeSinceLastTest < 1) {
			return;
		}

		if (InputManager.AnyButton) {
			timeSinceLastTest = 0;
			foreach (var unit in units) {
				unit.AnimationLibrary.TestWeaponSwitch();
			}
		} 
	}
}
