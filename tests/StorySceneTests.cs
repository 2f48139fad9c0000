/*
 * Drives story scenes through the engine frame by frame and checks what they show and that they
 * call back. Each test loads scene 0, waits for the main menu, starts a story whose callback sets
 * a local flag, then steps frames with EnginePlayer.RunUntil until that flag or another condition
 * holds within a frame budget. RunCollectingSubtitles serves both the picture scene and the video
 * tests: on every frame it adds the texts of all live subtitles to a set, so the final assertions
 * check that each expected line appeared at some point.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StorySceneTests : GameTest
{
	// The texts that the scene's subtitles show while it runs until the condition holds.
	private static bool RunCollectingSubtitles(HashSet<string> subtitles, System.Func<bool> condition, int maxFrames) =>
		EnginePlayer.RunUntil(() =>
		{
			// Subtitle objects come and go, so the search runs again on every frame, and the set
			// keeps texts seen earlier even after their object is gone.
			foreach (StorySceneSubtitle subtitle in Object.FindObjectsOfType<StorySceneSubtitle>())
			{
				// UnionWith drops duplicates, so a line shown over many frames is stored once.
				subtitles.UnionWith(subtitle.GetComponentsInChildren<TextMeshProUGUI>().Select(text => text.text));
			}
			// The condition is evaluated after collecting, so the frame on which it first holds
			// still adds its subtitles.
			return condition();
		}, maxFrames);

	[Fact]
	public void AStorySceneShowsItsPagesFramesAndSubtitlesThenCallsBack()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		bool ended = false;
		StorySceneObjectPlayer.Show("S01", () => ended = true);
		StorySceneObject scene = null;
		// The assignment inside the lambda keeps the found story object in scene. RunUntil returns
		// false if none appears within 30 frames, which fails the assertion.
		Assert.True(EnginePlayer.RunUntil(() => (scene = Object.FindObjectOfType<StorySceneObject>()) != null, 30));
		Assert.True(BaseStoryScene.AnyStoryVisible);

		bool secondVariation = false, secondFrame = false, secondPage = false;
		var subtitles = new HashSet<string>();
		Assert.True(RunCollectingSubtitles(subtitles, () =>
		{
			// Unity's overloaded equality makes a destroyed object compare equal to null, so these
			// checks run only while the story object exists.
			if (scene != null)
			{
				// The flags are or-ed, so each one records whether its state was ever reached, not
				// whether it still holds when the story ends.
				secondVariation |= scene.Pages[0].Frames[0].Variations[1].gameObject.activeSelf;
				secondFrame |= scene.Pages[0].Frames[1].HasActiveVariant;
				secondPage |= scene.Pages[1].HasActiveFrame;
			}
			return ended;
		}, 30 * 10));

		Assert.True(secondVariation && secondFrame && secondPage);
		Assert.All(new[] { "Jack", "Cop", TextDatabase.Localize("S01_0001"), TextDatabase.Localize("S01_0002"), TextDatabase.Localize("S01_0003") }, text => Assert.Contains(text, subtitles));
		Assert.False(BaseStoryScene.AnyStoryVisible);
		// Compared with == rather than Assert.Null so that Unity's overloaded equality applies:
		// this confirms the story object was destroyed by the time the callback ran.
		Assert.True(scene == null);
	}

	[Fact]
	public void ASkippedStorySceneStillCallsBack()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		bool ended = false;
		StorySceneObjectPlayer.Show("S01", () => ended = true);
		StorySceneObjectPlayer player = null;
		Assert.True(EnginePlayer.RunUntil(() => (player = Object.FindObjectOfType<StorySceneObjectPlayer>()) != null && Object.FindObjectOfType<StorySceneObject>() != null, 30));
		// The story runs for 30 more frames, so the skip happens while it is already under way.
		EnginePlayer.Step(30);

		player.Skip();
		Assert.True(EnginePlayer.RunUntil(() => ended, 40));
		Assert.False(StorySceneObjectPlayer.IsVisible);
		// A skipped story must still leave the time scale at 1.
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void ThePauseMenuPausesAStorySceneAndResumesIt()
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		GameManager.NewGame(GameDifficulties.Normal);
		GameLevelManager.LoadLevel("RiptonMap");
		Assert.True(EnginePlayer.RunUntil(() => SceneManager.GetActiveScene().name == "RiptonMap" && !ScreenFade.IsFading, 300));
		bool ended = false;
		StorySceneObjectPlayer.Show("S01", () => ended = true);
		Assert.True(EnginePlayer.RunUntil(() => Object.FindObjectOfType<StorySceneObject>() != null && !ScreenFade.IsFading, 60));
		// The true argument includes inactive children, so the skip button is found even while it
		// is hidden.
		SkipButton skip = Object.FindObjectOfType<StorySceneObjectPlayer>().GetComponentsInChildren<SkipButton>(true)[0];
		Assert.True(skip.gameObject.activeSelf);

		// A press of the menu action is simulated by holding the button for one frame and then
		// releasing it.
		Rewired.ReInput.players.GetPlayer(0).SetButton((int)InputActions.Menu, true);
		EnginePlayer.Step();
		Rewired.ReInput.players.GetPlayer(0).SetButton((int)InputActions.Menu, false);
		WaitOpen(PauseMenu.Instance);
		// While the pause menu is open, the skip button is hidden and the story must not reach its
		// end, even after 240 frames.
		Assert.False(skip.gameObject.activeSelf);
		EnginePlayer.Step(30 * 8);
		Assert.False(ended);

		PauseMenu.Instance.Close();
		Assert.True(EnginePlayer.RunUntil(() => !PauseMenu.IsVisible, 60));
		Assert.True(skip.gameObject.activeSelf);
		Assert.True(EnginePlayer.RunUntil(() => ended, 30 * 10));
	}

	[Theory]
	[InlineData(VideoPlayback.Standard)]
	[InlineData(VideoPlayback.Safe)]
	public void AStoryVideoPlaysItsMoviesWithSubtitlesToTheEnd(VideoPlayback playback)
	{
		EnginePlayer.LoadScene(0);
		WaitMainMenu();
		// The theory runs once for each playback mode, and the mode is set before the video
		// starts.
		GameSettings.Current.Video = playback;
		bool ended = false;
		StorySceneVideoPlayer.Show("V01", () => ended = true);
		MyVideoPlayer video = null;
		Assert.True(EnginePlayer.RunUntil(() => Object.FindObjectOfType<StorySceneVideoObject>() != null && (video = Object.FindObjectOfType<MyVideoPlayer>()).IsPlaying, 30));
		float playedTime = 0f;
		var subtitles = new HashSet<string>();
		Assert.True(RunCollectingSubtitles(subtitles, () =>
		{
			if (video != null)
			{
				// Max keeps the furthest playback time reached, so the check below is not affected
				// by what Time reads once the video ends.
				playedTime = Mathf.Max(playedTime, video.Time);
			}
			return ended;
		}, 30 * 8));

		Assert.True(playedTime >= 4f);
		Assert.Contains(TextDatabase.Localize("V01_0001"), subtitles);
		Assert.False(BaseStoryScene.AnyStoryVisible);
	}
}
