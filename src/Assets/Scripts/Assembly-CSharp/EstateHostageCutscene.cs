/*
 * Plays a cutscene in which the construction-site hostage is killed and removed. Initialize stores
 * the hostage and its start position, which LoadState puts back. While any cutscene plays,
 * LateUpdate pins the hostage to HostagePosition, and Play briefly reveals the hostage's roof and
 * room.
 */
using System.Collections;
using UnityEngine;

public class EstateHostageCutscene : BaseTacticsCutscene
{
	[SerializeField]
	private Transform HostagePosition;

	[SerializeField]
	private AudioSource Sound;

	private Battle battle;

	private Civilian constructionHostage;

	private Vector3 initialPosition;

	public void Initialize(Battle battle, Civilian constructionHostage)
	{
		this.battle = battle;
		this.constructionHostage = constructionHostage;
		initialPosition = constructionHostage.transform.position;
	}

	public override void LoadState(Battle battle, int cellToggleGroupId, bool cutscenePlayed)
	{
		base.LoadState(battle, cellToggleGroupId, cutscenePlayed);
		if (constructionHostage != null)
		{
			constructionHostage.transform.position = initialPosition;
		}
		Sound.Stop();
	}

	public IEnumerator Play()
	{
		if (constructionHostage == null)
		{
			Debug.LogError("Construction hostage is not set.");
			yield break;
		}
		Sound.outputAudioMixerGroup = SoundEffectManager.FXAudioChannel;
		Sound.Play();
		BaseTacticsCutscene.Playing = true;
		int cellIndex = battle.grid.GetCellIndex(constructionHostage.GridX, constructionHostage.GridY);
		int roofIndex = battle.grid.CellRoofAreas[cellIndex];
		TacticsRoof roof = battle.Battleground.GetRoof(roofIndex);
		// Only a visible roof is hidden and only a hidden room gets sniper visibility, so the
		// cleanup after the cutscene undoes just these changes.
		bool roofVisible = roof.IsVisible;
		if (roofVisible)
		{
			roof.SetVisibility(visible: false);
		}
		int roomId = battle.grid.CellRoomIds[cellIndex];
		bool roomVisible = battle.FogOfWar.IsRoomVisible(roomId);
		if (!roomVisible)
		{
			battle.FogOfWar.SetSniperVisibleRoom(roomId);
		}
		// Assigned before Play(battle) runs; when invoked it kills the hostage with markers and
		// makes it disappear.
		OnCutsceneEvent = delegate
		{
			constructionHostage.Kill(showMarkers: true);
			constructionHostage.Disappear();
		};
		yield return Play(battle);
		yield return new WaitForSeconds(1f);
		if (!roomVisible)
		{
			battle.FogOfWar.ClearSniperVisibleRoom();
		}
		if (roofVisible)
		{
			roof.SetVisibility(visible: true);
		}
		BaseTacticsCutscene.Playing = false;
	}

	private void LateUpdate()
	{
		// Playing is a static flag shared by all cutscenes, so the hostage is pinned whenever any
		// of them runs.
		if (BaseTacticsCutscene.Playing && constructionHostage != null)
		{
			constructionHostage.transform.position = HostagePosition.position;
		}
	}
}
