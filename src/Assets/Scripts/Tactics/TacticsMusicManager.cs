/*
 * Switches battle music between prep, alert and two trailer-park tracks, each a MusicTrack
 * component added at runtime. Start waits for the game, builds the tracks, waits for open windows
 * to close and for Battle to initialize, then picks a starting state unless a saved tactics state
 * was loaded. After that, Update follows the alarm flag, except in horde mode, in trailer states
 * and after the game ends. Every state change goes through SetState, which ignores repeats and
 * stops all other tracks.
 */
using System.Collections;
using UnityEngine;

public class TacticsMusicManager : MonoBehaviour
{
	/// <summary>
	/// A track index above zero wins; otherwise the override name is used, and if that is empty the
	/// track stays null.
	/// </summary>
	[SerializeField] int PrepStateMusic = 1;
	[SerializeField] int AlertStateMusic = 2;

	[SerializeField] string OverridePrepStateMusic = "";
	[SerializeField] string OverrideAlertStateMusic = "";
		
	[SerializeField] Battle Battle;

	[SerializeField] AudioSource AudioSource;
	/// <summary>
	/// Only OverrideMusicTrack creates or stops this track; SetState never touches it.
	/// </summary>
	MusicTrack overrideMusicTrack;
	MusicTrack prep;
	MusicTrack alert;
	MusicTrack trailerIntro;
	MusicTrack trailerChurch;

	float Volume = 0.35f;

	bool initialized = false;

	/// <summary>
	/// The last alarm value seen by Update. It starts false, so an alarm already raised on the
	/// first Update switches to Alert.
	/// </summary>
	bool currentAlarmState;
	TacticsMusicStates currentState;

	public void StopMusic()
	{
		SetState(TacticsMusicStates.None);
	}

	public void SaveState(TacticsSaveState state)
	{
		state.MusicState = currentState;
	}

	public void LoadFromSavedState(TacticsSaveState state)
	{
		SetState(state.MusicState);
	}

	public void ArrivedInThePark()
	{
		if(Battle.PhaseController.AlarmIsRaised)
		{
			SetState(TacticsMusicStates.Alert);
		}
		else
		{
			SetState(TacticsMusicStates.Prep);
		}
	}

	public void PeopleGotOutOfChurch()
	{
		SetState(TacticsMusicStates.TrailerChurch);
	}

	/// <summary>
	/// Stops prep and any earlier override, then adds a new MusicTrack component on every call.
	/// Alert and trailer tracks keep playing, and currentState is left unchanged.
	/// </summary>
	public void OverrideMusicTrack(int trackIndex)
	{
		if(prep != null)
		{
			prep.Stop();
		}

		if(overrideMusicTrack != null)
		{
			overrideMusicTrack.Stop();
		}

		MusicTrack track = gameObject.AddComponent<MusicTrack>();

		track.Initialize(trackIndex, Volume);
		track.Play();

		overrideMusicTrack = track;
	}

	/// <summary>
	/// Unity calls Reset in the editor when the component is added or reset. It fills references
	/// from the same GameObject and sets up a looping AudioSource that does not play on awake.
	/// </summary>
	void Reset()
	{
		Battle = GetComponent<Battle>();
		AudioSource = GetComponent<AudioSource>();

		if(AudioSource == null)
		{
			AudioSource = gameObject.AddComponent<AudioSource>();
		}

		AudioSource.playOnAwake = false;
		AudioSource.loop = true;
	}
	
	IEnumerator Start()
	{
		yield return new WaitWhile(() => !GameManager.GameInitialized);

		yield return null;
		
		// Trailer tracks exist only at the trailer park; elsewhere they stay null, and SetState's
		// null checks skip them.
		if(GameManager.State.Tactics.Location == RiptonMapLocations.TrailerPark)
		{
			trailerIntro = gameObject.AddComponent<MusicTrack>();
			trailerIntro.Initialize("TacticsAlertState (Temporary Suicide)", Volume);
			
			trailerChurch = gameObject.AddComponent<MusicTrack>();
			trailerChurch.Initialize("FinalBattle (Wrong Side of the Grave)", Volume);
		}

		if(PrepStateMusic > 0)
		{
			prep = gameObject.AddComponent<MusicTrack>();
			prep.Initialize(PrepStateMusic, Volume);
		}
		else if(!string.IsNullOrEmpty(OverridePrepStateMusic))
		{
			
			prep = gameObject.AddComponent<MusicTrack>();
			prep.Initialize(OverridePrepStateMusic, Volume);
		}
		
		if(AlertStateMusic > 0)
		{
			alert = gameObject.AddComponent<MusicTrack>();
			alert.Initialize(AlertStateMusic, Volume);
		}
		else if(!string.IsNullOrEmpty(OverrideAlertStateMusic))
		{
			alert = gameObject.AddComponent<MusicTrack>();
			alert.Initialize(OverrideAlertStateMusic, Volume);
		}

		// Waits for Battle to initialize so the alarm flag read below comes from a ready phase
		// controller.
		yield return new WaitWhile(() => WindowManager.AnyWindowOpen || !Battle.Initialized);

		// When a saved tactics state exists, no music state is chosen here.
		if(GameSaveManager.GameSave.LoadedTacticsState == null)
		{
			if(GameManager.State.Tactics.Location == RiptonMapLocations.TrailerPark)
			{
				// The trailer park starts its intro only when the default contract group is
				// present; otherwise nothing starts here, and Update starts music only if the
				// alarm becomes raised.
				if(GameManager.State.Tactics.CopGroups.Contains(Contracts.Default))
				{
					SetState(TacticsMusicStates.TrailerIntro);
				}
			}
			else if(Battle.PhaseController.AlarmIsRaised)
			{
				SetState(TacticsMusicStates.Alert);
			}
			else
			{
				SetState(TacticsMusicStates.Prep);
			}
		}
		// Set last, so Update stays idle until Start has finished.
		initialized = true;
	}

	void Update()
	{
		if(Battle == null || !initialized)
		{
			return;
		}

		if(Battle.Mission.GameEnded)
		{
			// This is called on every frame once the game ends, but SetState ignores the repeat
			// after the first stop.
			StopMusic();
			return;
		}

		if(currentState == TacticsMusicStates.TrailerChurch || currentState == TacticsMusicStates.TrailerIntro)
		{
			return;
		}

		// In horde mode the music does not follow the alarm and keeps whatever state was last set.
		if(Battle.Mission.IsHordeMode)
		{
			return; 
		}

		// Acts only when the alarm flag changes, so a steady alarm does not re-trigger SetState.
		if(currentAlarmState != Battle.PhaseController.AlarmIsRaised)
		{
			currentAlarmState = Battle.PhaseController.AlarmIsRaised;

			if(currentAlarmState)
			{
				SetState(TacticsMusicStates.Alert);
			}
			else
			{
				SetState(TacticsMusicStates.Prep);
			}
		}
	}

	void SetState(TacticsMusicStates state)
	{
		// Repeating the current state does nothing, so an already playing track is not restarted.
		if(state == currentState)
		{
			return;
		}

		currentState = state;

		switch(state)
		{
			case TacticsMusicStates.None:
				if(prep != null)
				{
					prep.Stop();
				}

				if(alert != null)
				{
					alert.Stop();
				}


				if(trailerIntro != null)
				{
					trailerIntro.Stop();
				}

				if(trailerChurch != null)
				{
					trailerChurch.Stop();
				}

				break;

			// Prep falls back to the alert track when prep is null. Alert is stopped only when
			// both exist, so the fallback is not stopped right after it starts.
			case TacticsMusicStates.Prep:
				if(prep != null)
				{
					prep.Play();
				}
				else if(alert != null)
				{
					alert.Play();
				}

				if(alert != null && prep != null)
				{
					alert.Stop();
				}

				if(trailerIntro != null)
				{
					trailerIntro.Stop();
				}

				if(trailerChurch != null)
				{
					trailerChurch.Stop();
				}

				break;
			// Mirrors Prep: prep stands in for a missing alert track and is stopped only when both
			// exist.
			case TacticsMusicStates.Alert:

				if(alert != null)
				{
					alert.Play();
				}
				else if(prep != null)
				{
					prep.Play();
				}

				if(prep != null && alert != null)
				{
					prep.Stop();
				}

				if(trailerIntro != null)
				{
					trailerIntro.Stop();
				}

				if(trailerChurch != null)
				{
					trailerChurch.Stop();
				}

				break;

			// Each trailer state plays its own track and stops prep, alert and the other trailer
			// track.
			case TacticsMusicStates.TrailerIntro:
				if(prep != null)
				{
					prep.Stop();
				}

				if(alert != null)
				{
					alert.Stop();
				}

				if(trailerIntro != null)
				{
					trailerIntro.Play();
				}

				if(trailerChurch != null)
				{
					trailerChurch.Stop();
				}

				break;

			case TacticsMusicStates.TrailerChurch:
				if(prep != null)
				{
					prep.Stop();
				}

				if(alert != null)
				{
					alert.Stop();
				}

				if(trailerIntro != null)
				{
					trailerIntro.Stop();
				}

				if(trailerChurch != null)
				{
					trailerChurch.Play();
				}
				break;
		}
	}
}
