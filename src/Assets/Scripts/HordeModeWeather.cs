/*
 * Changes weather, lighting and music as a horde mission moves from one wave to the next. Update
 * watches for a new-wave turn while the banner is showing and starts one OnNewWave coroutine for
 * it. The doneNewWave flag blocks a second start and is cleared once the banner hides on the
 * player's turn. Each coroutine moves to the next lighting setup, then ramps rain, fog alpha or
 * snow a little every frame until a target is reached.
 */
using System.Collections;
using UnityEngine;

public class HordeModeWeather : MonoBehaviour
{
	[SerializeField]
	private Battle Battle;

	[SerializeField]
	private TacticsLighting Lighting;

	[SerializeField]
	private LightningEffect Lightning;

	[SerializeField]
	private TacticsParticleColor FogParticleColor;

	private HordeModeMission hordeMission;

	private int wave;

	private bool doneNewWave;

	private void Start()
	{
		hordeMission = Battle.Mission as HordeModeMission;
		Battle.CameraController.Rain.SetRain(true);
		Battle.CameraController.Rain.SetFog(true);
		Battle.CameraController.SetLeaves(active: false, side: false, center: false);
	}

	private void Update()
	{
		if (!(Battle == null) && Battle.Initialized)
		{
			// The banner check ties the change to the wave announcement, and doneNewWave stops
			// later frames of the same banner from starting another coroutine.
			if (hordeMission.NewWaveTurn && !doneNewWave && Battle.TacticsUI.Banner.IsVisible)
			{
				doneNewWave = true;
				// Waves past 5 match no case below, so for them only the lighting changes.
				wave = hordeMission.WaveCount + 1;
				StartCoroutine(OnNewWave());
			}
			if (!Battle.TacticsUI.Banner.IsVisible && Battle.PhaseController.CurrentSide == TeamSide.Player)
			{
				doneNewWave = false;
			}
		}
	}

	private IEnumerator OnNewWave()
	{
		Lighting.ChangeToNextLighting();
		switch (wave)
		{
		case 1:
			Lightning.LightningEnabled = false;
			Battle.MusicPlayer.OverrideMusicTrack(4);
			// Rate falls by half a unit per second, so going from 1 to 0.5 takes about one second.
			while (Battle.CameraController.Rain.Rate > 0.5f)
			{
				Battle.CameraController.Rain.Rate -= Time.deltaTime / 2f;
				yield return null;
			}
			break;
		case 2:
		{
			Lightning.FadeOutRainSound(4f);
			Color fogColor = FogParticleColor.Color;
			// Fog alpha rises at half a unit per second while rain falls at a quarter, so the fog
			// thickens twice as fast as the rain thins.
			while (Battle.CameraController.Rain.Rate > 0f)
			{
				fogColor.a += Time.deltaTime / 2f;
				FogParticleColor.Color = fogColor;
				Battle.CameraController.Rain.Rate -= Time.deltaTime / 4f;
				yield return null;
			}
			Battle.CameraController.SetLeaves(active: true, side: true, center: true);
			break;
		}
		case 3:
			Battle.MusicPlayer.OverrideMusicTrack(6);
			Battle.CameraController.SetLeaves(active: false, side: false, center: false);
			// Snow is reset and cleared before it builds up. At 0.1 per second it takes 2.5
			// seconds to reach 0.25.
			Battle.CameraController.Snow.Rate = 0f;
			Battle.CameraController.Snow.ClearSnow();
			while (Battle.CameraController.Snow.Rate < 0.25f)
			{
				Battle.CameraController.Snow.Rate += Time.deltaTime / 10f;
				yield return null;
			}
			break;
		case 4:
		{
			Color fogColor = FogParticleColor.Color;
			// Waves 4 and 5 start from wherever the last wave left the snow; going from 0.25 to
			// 0.65 takes about 4 seconds, while Speed rises at half that pace.
			while (Battle.CameraController.Snow.Rate < 0.65f)
			{
				fogColor.a += Time.deltaTime / 10f;
				FogParticleColor.Color = fogColor;
				Battle.CameraController.Snow.Rate += Time.deltaTime / 10f;
				Battle.CameraController.Snow.Speed += Time.deltaTime / 20f;
				yield return null;
			}
			break;
		}
		case 5:
		{
			Color fogColor = FogParticleColor.Color;
			while (Battle.CameraController.Snow.Rate < 1.2f)
			{
				fogColor.a += Time.deltaTime / 10f;
				FogParticleColor.Color = fogColor;
				Battle.CameraController.Snow.Rate += Time.deltaTime / 10f;
				Battle.CameraController.Snow.Speed += Time.deltaTime / 20f;
				yield return null;
			}
			// The music changes only after the snow ramp has finished.
			Battle.MusicPlayer.OverrideMusicTrack(8);
			break;
		}
		}
	}
}
