/*
 * Plays randomized police-radio voice lines for cops on battle events, one line at a time. Each
 * event builds a clip name from an event prefix, a voice group taken from the cop's gender and
 * age, and a random index. PlayRadioEffect then layers a radio effect clip and sets the shared
 * nextSoundTime to when that effect ends. While that time has not passed, most events are dropped,
 * but some reschedule themselves through CoroutineScheduler for the remaining time. Many events
 * also stay silent for injured cops.
 */
using System;
using UnityEngine;

public class TacticsCallOuts
{
	/// <summary>
	/// Time (in timeSinceLevelLoad seconds) until which the radio counts as busy. It is static, so
	/// it is shared by every call-out and survives level changes.
	/// </summary>
	static float nextSoundTime;

	public static void EnemySpotted(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		// Unity's integer Random.Range excludes the upper bound, so this picks index 1 to 5.
		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "EnemySpotted", UnityEngine.Random.Range(1, 6))));
	}

	public static void Confirmation(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}
		
		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		int confirmationCount = 10;

		// The old female voice has 11 confirmation clips; all other voices have 10.
		if(cop.EmployeeData.Age == AgeGroups.Old && cop.EmployeeData.Gender == GenderTypes.Female)
		{
			confirmationCount = 11;
		}
		
		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "Confirmation", UnityEngine.Random.Range(1, confirmationCount + 1))));
	}

	public static void Refuse(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}
		
		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "Refuse", UnityEngine.Random.Range(1, 6))));
	}

	public static void HeavyLosses(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			// Retries once the current line should be over; the retry checks the gate again, so it
			// reschedules again if another line took the slot. Unlike most events, there is no
			// injury check here.
			CoroutineScheduler.Invoke(() => HeavyLosses(cop), TimeTillSoundStop);
			return;
		}

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "HeavyLosses", UnityEngine.Random.Range(1, 7))));
	}
	public static void CopEvacuated(Cop cop, TacticsUnit evacuatedUnit)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			CoroutineScheduler.Invoke
			(() => 
			{
				CopEvacuated(cop, evacuatedUnit);
			},
			TimeTillSoundStop);
			
			return;
		}

		int index;
		
		// An Enemy or a male cop gets index 1 or 3; a female cop or any other unit gets 2 or 4,
		// each with 50% chance.
		if(evacuatedUnit is Enemy || (evacuatedUnit is Cop evacuatedCop && evacuatedCop.EmployeeData.Gender == GenderTypes.Male))
		{
			index = UnityEngine.Random.value < 0.5 ? 1 : 3;
		}
		else
		{
			index = UnityEngine.Random.value < 0.5 ? 2 : 4;
		}
							
		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "CopEvacuated", index)));
	}

	public static void TrapSpotted(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		GenderTypes gender = cop.EmployeeData.Gender; 
		int quotesCount = gender == GenderTypes.Female ? 5 : 1;
							
		// Trap clips depend only on gender, not age: "TrapBombSpotted Female 1" to "Female 5",
		// while Male has only index 1.
		PlayRadioEffect(SoundEffectManager.PlaySound("TrapBombSpotted " + gender + " " + UnityEngine.Random.Range(1, quotesCount + 1)));
	}

	public static void BombSpotted(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "BombSpotted", UnityEngine.Random.Range(1, 4))));
	}

	public static void AlarmState(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			CoroutineScheduler.Invoke(() => AlarmState(cop), TimeTillSoundStop);
			return;
		}

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "AlarmState", UnityEngine.Random.Range(1, 5))));
	}

	public static void Triangulation(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}

		GenderTypes gender = cop.EmployeeData.Gender; 
		// Like TrapSpotted, this varies by gender only (Female has 4 clips, Male 1), and it plays
		// even for injured cops.
		int quotesCount = gender == GenderTypes.Female ? 4 : 1;
							
		PlayRadioEffect(SoundEffectManager.PlaySound("Triangulation " + gender + " " + UnityEngine.Random.Range(1, quotesCount + 1)));
	}

	public static void Freeze(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		int freezeCount = 8;

		// Old voices have fewer freeze clips: old female 6, old male 7, everyone else 8.
		if(cop.EmployeeData.Age == AgeGroups.Old)
		{
			freezeCount = cop.EmployeeData.Gender == GenderTypes.Female ? 6 : 7;
		}

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "Freeze", UnityEngine.Random.Range(1, freezeCount + 1))));
	}

	public static void OrderToSurrender(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		int orderCount = 11;

		// The old female voice has 9 surrender orders; all others have 11.
		if(cop.EmployeeData.Gender == GenderTypes.Female && cop.EmployeeData.Age == AgeGroups.Old)
		{
			orderCount = 9;
		}

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "OrderToSurrender", UnityEngine.Random.Range(1, orderCount + 1))));
	}

	public static void DoorKick(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}
		
		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "DoorKick", UnityEngine.Random.Range(1, 4))));
	}

	public static void OpenSafe(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "OpenSafe", UnityEngine.Random.Range(1, 6))));
	}

	public static void ThrowClip(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}
		
		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "ThrowClip", UnityEngine.Random.Range(1, 4))));

	}

	public static void ArmorShot(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}
		
		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "ArmorShot", UnityEngine.Random.Range(1, 6))));
	}

	public static void Injury(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}

		// There is no injury check, so this line plays for injured cops. The old female voice has
		// 7 clips; all others have 8.
		int injuryCount = 8;

		if(cop.EmployeeData.Gender == GenderTypes.Female && cop.EmployeeData.Age == AgeGroups.Old)
		{
			injuryCount = 7;
		}
		
		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "Injury", UnityEngine.Random.Range(1, injuryCount + 1))));
	}

	public static void LootSpotted(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		// Here the injury check comes before the sound gate; both just return, so the order does
		// not change the result.
		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}

		int quoteCount = 6;

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "LootSpotted", UnityEngine.Random.Range(1, quoteCount + 1))));
	}

	public static void CodedDoorOpen(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			CoroutineScheduler.Invoke(() => CodedDoorOpen(cop), TimeTillSoundStop);
			return;
		}

		int quoteCount = 3;

		// This uses the "LootSpotted" prefix with index 1 to 3, so it draws from the same clips as
		// the first three LootSpotted lines.
		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "LootSpotted", UnityEngine.Random.Range(1, quoteCount + 1))));
	}

	public static void LootCollect(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			CoroutineScheduler.Invoke(() => LootCollect(cop), TimeTillSoundStop);
			return;
		}

		int quoteCount = 7;

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "LootCollect", UnityEngine.Random.Range(1, quoteCount + 1))));
	}

	public static void Guardian(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			return;
		}

		// Guardian plays even for injured cops and is dropped, not rescheduled, while the radio is
		// busy.
		int quoteCount = 7;

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "Guardian", UnityEngine.Random.Range(1, quoteCount + 1))));
	}

	public static void Heal(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			CoroutineScheduler.Invoke(() => Heal(cop), TimeTillSoundStop);
			return;
		}

		int quoteCount = 4;

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "Heal", UnityEngine.Random.Range(1, quoteCount + 1))));
	}

	public static void BossSpotted(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			CoroutineScheduler.Invoke(() => BossSpotted(cop), TimeTillSoundStop);
			return;
		}

		int quoteCount = 2;

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "BossSpotted", UnityEngine.Random.Range(1, quoteCount + 1))));
	}

	public static void HeavySpotted(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			CoroutineScheduler.Invoke(() => HeavySpotted(cop), TimeTillSoundStop);
			return;
		}

		int quoteCount = 3;

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "HeavySpotted", UnityEngine.Random.Range(1, quoteCount + 1))));
	}

	public static void HeavyHit(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			CoroutineScheduler.Invoke(() => HeavyHit(cop), TimeTillSoundStop);
			return;
		}

		int quoteCount = 2;

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "HeavyHit", UnityEngine.Random.Range(1, quoteCount + 1))));
	}

	public static void TakenHostage(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			CoroutineScheduler.Invoke(() => TakenHostage(cop), TimeTillSoundStop);
			return;
		}

		int quoteCount = 2;

		// The clip prefix is "HostageTaken", not the method name.
		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "HostageTaken", UnityEngine.Random.Range(1, quoteCount + 1))));
	}

	public static void Zuev(Cop cop)
	{
		if(cop == null)
		{
			return;
		}

		if(cop.Injury != InjuryBodyParts.None)
		{
			return;
		}

		if(IsSoundPlaying)
		{
			CoroutineScheduler.Invoke(() => Zuev(cop), TimeTillSoundStop);
			return;
		}

		int quoteCount = 3;

		PlayRadioEffect(SoundEffectManager.PlaySound(GetFileName(cop.EmployeeData, "Zuev", UnityEngine.Random.Range(1, quoteCount + 1))));
	}

	public static void SniperShot()
	{
		if(IsSoundPlaying)
		{
			return;
		}

		// Sniper lines have no voice group: index 1 to 8 here, 1 to 7 for misses and 1 to 5 for
		// pin points.
		PlayRadioEffect(SoundEffectManager.PlaySound("SniperShot " + UnityEngine.Random.Range(1, 9)));
	}

	public static void SniperMiss()
	{
		if(IsSoundPlaying)
		{
			return;
		}

		PlayRadioEffect(SoundEffectManager.PlaySound("SniperMiss " + UnityEngine.Random.Range(1, 8)));
	}

	public static void SniperPinPoint()
	{
		if(IsSoundPlaying)
		{
			return;
		}
		
		PlayRadioEffect(SoundEffectManager.PlaySound("SniperPinPoint " + UnityEngine.Random.Range(1, 6)));
	}

	public static void CasinoCall(string fileName)
	{
		// Plays the given clip name at full volume, skipping the busy check, but still marks the
		// radio busy afterward.
		PlayRadioEffect(SoundEffectManager.PlaySound(fileName), 1);
	}

	/// <summary>
	/// Builds the clip name. Young women share the middle-aged clips, and middle-aged voices get no
	/// age suffix. For example, a young female with prefix "Freeze" and index 3 gives "Freeze
	/// Female 3"; an old male gives "Freeze MaleOld 3".
	/// </summary>
	static string GetFileName(Employee cop, string prefix, int index)
	{
		AgeGroups age = cop.Age;
		if(cop.Gender == GenderTypes.Female && age == AgeGroups.Young)
		{
			age = AgeGroups.MiddleAged;
		}

		string employeeType = cop.Gender + (age != AgeGroups.MiddleAged ? age.ToString() : "");

		return prefix + " " + employeeType + " " + index;
	}

	static void PlayRadioEffect(AudioSource source, float volume = 0.9f)
	{
		// Scales the voice clip's volume; the default factor is 0.9.
		source.volume *= volume;

		AudioSource radioSource = null;
		// Chooses the radio effect by the voice clip's length: under 1.5 s gives Short, under 3 s
		// gives Long, and longer gives VeryLong. A 2 s clip therefore gets the Long effect.
		if(source.clip.length < 1.5f)
		{
			radioSource = SoundEffectManager.PlaySound("PoliceRadioEffect Short", false, true);
		}
		else if(source.clip.length < 3)
		{
			radioSource = SoundEffectManager.PlaySound("PoliceRadioEffect Long", false, true);
		}
		else
		{
			radioSource = SoundEffectManager.PlaySound("PoliceRadioEffect VeryLong", false, true);
		}

		// The busy window follows the radio effect's length, not the voice clip's.
		nextSoundTime = Time.timeSinceLevelLoad + radioSource.clip.length;
	}
	
	static bool IsSoundPlaying => Time.timeSinceLevelLoad < nextSoundTime;
	static float TimeTillSoundStop => nextSoundTime - Time.timeSinceLevelLoad;

	/// <summary>
	/// timeSinceLevelLoad starts from zero on each new level, so a value left from the last level
	/// would keep IsSoundPlaying true until that time is reached again. Setting it to zero frees
	/// the radio right away.
	/// </summary>
	public static void ResetSoundTimings()
	{
		nextSoundTime = 0;
	}
}
