/*
 * Loads a story scene prefab by id from an asset bundle, instantiates it under StoryRoot and plays
 * it, forwarding skip, pause and resume to the running StorySceneObject. Show stores the id in a
 * static field before calling the base Show, because ShowCoroutine reads it later. ShowCoroutine
 * waits for bundle loading, shows a full-screen "Not Found" message when the asset is missing, and
 * otherwise fades in, enables the skip button and waits until the scene reports IsFinished.
 * CleanUp stops vibration, shows the cursor, destroys the instance and unloads its bundle.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StorySceneObjectPlayer : GenericStoryScene<StorySceneObjectPlayer>
{
    [SerializeField]
    private SkipButton SkipButton;

    [SerializeField]
    private Transform StoryRoot;
    
		[SerializeField]
		private StorySceneSubtitle LeftSubtitle;

		[SerializeField]
		private StorySceneSubtitle CenterSubtitle;

		private static string sceneId;
    private StorySceneObject current;

    public static void Show(string id, Action callback)
    {
        sceneId = id;
        Show(AssetCategory.StoryPlayers, callback);
    }

    /// <summary>
    /// Stop fades the audio out and then sets IsFinished, which ends the wait in ShowCoroutine.
    /// </summary>
    public void Skip()
    {
        if (current == null || current.IsFinished == true)
        {
            return;
        }
        current.Stop();
    }

    public override void Pause()
    {
        if (current == null || current.IsFinished == true)
        {
            return;
        }
        current.Pause();
        SkipButton.Disable();
    }
    public override void Resume()
    {
        if (current == null || current.IsFinished == true)
        {
            return;
        }
        current.Resume();
        SkipButton.Enable();
    }

    protected override IEnumerator ShowCoroutine()
    {
        ScreenFade.FadeOut();
        PresenceManager.UpdatePresence();

			// The scene with id "SZ" switches to the centred subtitle; other ids leave both
			// subtitle objects as they are.
			if (sceneId == "SZ")
			{
				LeftSubtitle.gameObject.SetActive(false);
				CenterSubtitle.gameObject.SetActive(true);
			}

			yield return GameAssetBundleManager.WaitWhileLoading();
        var request = GameAssetBundleManager.LoadStorySceneAsync<GameObject>(sceneId);
        yield return request;

        if (request == null || request.asset == null)
        {
            bool showingMessage = true;
            string id = "'" + sceneId + "' Not Found";
            ScreenFade.ShowFullScreenMessage(id, "OK", null, (int response) => { showingMessage = false; });
            // Waits until the message callback clears the flag, then ends with current still null,
            // so CleanUp has nothing to destroy or unload.
            yield return new WaitWhile(() => showingMessage == true);
            ScreenFade.HideFullScreenMessage();
            yield break;
        }

        var template = (request.asset as GameObject).GetComponent<StorySceneObject>();
        current = Instantiate(template);
        current.transform.SetParent(StoryRoot, false);

        ScreenFade.FadeIn();

        SkipButton.Enable();

        // false routes the audio through the cutscene mixer group.
        current.Play(false);

        yield return new WaitUntil(() => current.IsFinished == true);
    }

    protected override void CleanUp()
    {
        VibrationManager.StopVibration(0);
        CustomCursor.IsVisible = true;

        if (current != null)
        {
            Destroy(current.gameObject);
            current = null;
            GameAssetBundleManager.UnloadStoryScene(sceneId);
        }
    }
}
