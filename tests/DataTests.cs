/*
 * Checks the game's data tables against fixed content: localized texts before and after a language
 * switch, the sound effect path through the audio mixer, and one or more sample lookups in each
 * database the jobs use. The language test changes global state and restores it in a finally block
 * so that later tests read English texts again.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Xunit;

public class DataTests : GameTest
{
	[Fact]
	public void TextsAreInTheCurrentLanguageAndFollowAChange()
	{
		TextDatabase texts = TextDatabase.Instance;
		// German is not among the loaded languages in this setup, so the lookup falls back to
		// English.
		Assert.Equal(SystemLanguage.English, texts.GetPossibleLanguage(SystemLanguage.German));
		Assert.Equal("Old Money", MissionDatabase.Instance[RiptonMapLocations.Estate].Title);

		// Passing the result of GetPossibleLanguage, rather than French itself, applies whatever
		// language the database actually holds.
		texts.ApplyLanguageChange(texts.GetPossibleLanguage(SystemLanguage.French));
		try
		{
			Assert.Equal("Vieille fortune", MissionDatabase.Instance[RiptonMapLocations.Estate].Title);
			Assert.Equal("Français", TextDatabase.GetLocalizedLanguageName(texts.Languages[texts.GetLanguageIndex(SystemLanguage.French)]));
			Assert.Equal("", TextDatabase.Localize("Estate_OBJECTIVE2_HARD"));
		}
		finally
		{
			// Restoring the default inside finally keeps a failed assertion from leaving every
			// later test in French.
			texts.ApplyLanguageChange(texts.DefaultLanguage);
		}
	}

	[Fact]
	public void ASoundPlaysOnceOnTheEffectsChannelAtTheSettingsVolume()
	{
		// The volume is written to the mixer before the sound plays, so the channel's level can be
		// read back afterwards.
		new GameSettings { SFXVolume = 0.5f }.ApplyAudioOptions();

		AudioSource click = SoundEffectManager.PlaySound("Click", true, true);

		Assert.Equal("Click", click.clip.name);
		Assert.False(click.loop);
		Assert.Same(SoundEffectManager.FXAudioChannel, click.outputAudioMixerGroup);
		Assert.True(click.outputAudioMixerGroup.audioMixer.GetFloat("SFXVolume", out float decibels));
		// A linear volume of 0.5 becomes 20 × log10(0.5) ≈ -6.021 dB on the mixer, compared here
		// to three decimals.
		Assert.Equal(20f * System.MathF.Log10(0.5f), decibels, 3);
	}

	[Fact]
	public void EveryDatabaseLoadsAndAnswersTheLookupsOfTheJobs()
	{
		Assert.Equal(GenderTypes.Female, EmployeeDatabase.Instance["COP0001"].Gender);
		// An unknown id gives null rather than throwing, as the unknown loot below gives a price
		// of 0 and the Bank contract gives no reward.
		Assert.Null(EmployeeDatabase.Instance["COP9999"]);
		Assert.Equal("Lily Hart", new Employee("COP0001").FullName);
		Assert.Equal("November1", ShopDatabase.Instance.GetShopItemsForDay(1).Id);
		Assert.Equal(60, LootDatabase.Instance.GetSellPrice("Ring"));
		Assert.Equal(0, LootDatabase.Instance.GetSellPrice("NoSuchLoot"));
		Assert.Equal("Ring", LootDatabase.GetName("Ring"));
		MissionContractData contract = MissionDatabase.Instance[RiptonMapLocations.Estate].Contracts[1];
		Assert.Equal("Tom Reed", contract.Name);
		Assert.Equal(TacticsItems.BodyArmor, ContractRewardDatabase.Instance.GetRewardForContract(contract.MissionId, contract.Index).Items[0].Item);
		Assert.Null(ContractRewardDatabase.Instance.GetRewardForContract("Bank", 1));
		Assert.NotNull(TacticsDatabase.GetActionIcon(TacticsActions.Move));
		Assert.Equal("1.0.0", BuildInfo.Instance.VersionNumber);
		Assert.Equal("S01", StorySceneDatabase.Instance.GetAllStorySceneIds().Single());
		Assert.Equal("Yes, sir.", TextDatabase.Localize(StorySceneDatabase.Instance.Items[1].Id));
		Assert.Equal("HordeMode Blizzard", GameParametersDatabase.Instance.MusicTracks[8].AssetName);
		Assert.Equal("COP0001", InfluencerDatabase.Instance.GetReplacementId("COP0001"));
		Assert.NotEmpty(CreditsDatabase.Instance.Items);
		Assert.NotNull(InputIconsDatabase.GetIcon(InputActions.Submit, InputDevices.MouseAndKeyboard));
	}
}
