/*
 * Persistent singleton for the screen fade animator, the save message, a full-screen message, a
 * car loading animation and letterbox bars. The first instance survives scene loads and later
 * duplicates destroy themselves. FadeIn clears the animator's IsVisible bool and FadeOut sets it,
 * queuing callbacks that run when FadeInEnded or FadeOutEnded is called. If there is no instance
 * or the target is already reached, the callback runs immediately. Update separately ramps a 0–1
 * visibility toward the fade direction for AudioManager and shows black bars when the aspect ratio
 * is not 16:9.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
public class ScreenFade : MonoBehaviour
{
    public static bool FadeInEnabled { get; set; } = true;

    static int showHandle = Animator.StringToHash("Show");
    static int showSmallHandle = Animator.StringToHash("ShowSmall");
    static int hideHandle = Animator.StringToHash("Hide");
    static int isVisibleHandle = Animator.StringToHash("IsVisible");

    [SerializeField] Animator SaveMessageAnimator;
    [SerializeField] FullScreenMessageWindow FullScreenMessage;
    [SerializeField] CanvasGroup CanvasGroup;
    [SerializeField] Image Overlay;
    [SerializeField] Image Vingette;

    [SerializeField] GameObject BlackBars;
    [SerializeField] GameObject CarAnimationRoot;

    bool carAnimationLoaded = false;
    const string carAnimationPrefabName = "LoadingCarScreen";

    static Action fadeInCallback;
    static Action fadeOutCallback;

    bool fadeOutEnded = true;
    bool fadeInEnded = false;

	/// <summary>
	/// Reads false only once a fade-in has ended and no new fade has started; initially
	/// fadeOutEnded is true, so it reads true.
	/// </summary>
	public static bool IsFading => instance != null && (!instance.fadeInEnded || instance.fadeOutEnded);

    static ScreenFade instance;
    Animator animator;

    float defaultScale;
    const float WideScreenAspectRatio = 16f / 9f;

    float visibility = 0;
    const float fadeSpeed = 1.5f;
    bool isFadingIn = false;

    float life;

    public static bool FullscreenMessageVisible { get; private set; }

    public static void SetFadeColor(Color color)
    {
        if (instance == null)
        {
            return;
        }

        instance.Overlay.color = color;
        instance.Vingette.color = color;
    }

	public static void FadeIn(Action callback = null)
    {
        // With fading disabled the animator is left alone and the callback runs at once.
        if (!FadeInEnabled)
        {
			if (callback != null)
			{
				callback();
			}
			return;
        }

		// Already at the target, or no instance: the bool and direction are still set so they stay
		// consistent, and the callback runs now instead of being queued.
		if (instance == null || instance.fadeInEnded || instance.animator.GetCurrentAnimatorStateInfo(0).IsName("ScreenVisible"))
        {
            if (instance != null)
            {
                instance.animator.SetBool(isVisibleHandle, false);
                instance.isFadingIn = true;
            }

            if (callback != null)
            {
                callback();
            }
            return;
        }

		// Clearing both flags keeps IsFading true until FadeInEnded is called.
		instance.fadeInEnded = false;
		instance.fadeOutEnded = false;

        SetFadeInCallback(callback);
        instance.animator.SetBool(isVisibleHandle, false);
        instance.isFadingIn = true;
	}

    public static IEnumerator FadeInCoroutine()
    {
        bool fading = true;
        FadeIn(() => 
        {
            fading = false;
        });
        // Ends when the fade callback runs; if that happens synchronously, the wait finishes at
        // once.
        yield return new WaitWhile(() => { return fading; });
    }

    public static IEnumerator FadeOutCouroutine()
    {
        bool fading = true;
        FadeOut(() =>
        {
            fading = false;
        });
        yield return new WaitWhile(() => { return fading; });
    }

    public static IEnumerator LoadCarAnimation()
    {
        if (instance == null)
        {
            yield break;
        }

        AssetBundleLoadAssetOperation loading = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.UI, carAnimationPrefabName);
        yield return loading;

        (Instantiate(loading.asset) as GameObject).transform.SetParent(instance.CarAnimationRoot.transform, false);

        instance.CarAnimationRoot.SetActive(false);
        instance.carAnimationLoaded = true;
    }

    public static void ToggleCarAnimation(bool active)
    {
        if (instance == null)
        {
            return;
        }

        if (!instance.carAnimationLoaded)
        {
            // Loads synchronously when the async preload has not marked the animation as loaded
            // yet.
            GameObject carAnimation = GameAssetBundleManager.Load<GameObject>(AssetCategory.UI, carAnimationPrefabName);
            (Instantiate(carAnimation) as GameObject).transform.SetParent(instance.CarAnimationRoot.transform, false);

            instance.carAnimationLoaded = true;
        }

        instance.CarAnimationRoot.SetActive(active);
    }

    /// <summary>
    /// Chains callbacks so earlier ones run first, e.g. queuing A then B runs A then B; a null
    /// newCallback leaves the queue as it is.
    /// </summary>
    static void SetFadeInCallback(Action newCallback)
    {
        if (fadeInCallback != null)
        {
            if (newCallback != null)
            {
                Action oldCallback = fadeInCallback;
                fadeInCallback = () =>
                {
                    oldCallback();
                    newCallback();
                };
            }
        }
        else
        {
            fadeInCallback = newCallback;
        }
    }

	public static void FadeOut(Action callback = null)
	{
		if (instance == null || instance.fadeOutEnded || instance.animator.GetCurrentAnimatorStateInfo(0).IsName("ScreenBlack"))
		{
            if (instance != null)
            {
                instance.animator.SetBool(isVisibleHandle, true);
                instance.isFadingIn = false;
            }

			if (callback != null)
			{
				callback();
			}
			return;
		}

		instance.fadeInEnded = false;
		instance.fadeOutEnded = false;

		SetFadeoutCallback(callback);
        instance.animator.SetBool(isVisibleHandle, true);
        instance.isFadingIn = false;
	}

	static void SetFadeoutCallback(Action newCallback)
    {
        if (fadeOutCallback != null)
        {
            if (newCallback != null)
            {
                Action oldCallback = fadeOutCallback;
                fadeOutCallback = () =>
                {
                    oldCallback();
                    newCallback();
                };
            }
        }
        else
        {
            fadeOutCallback = newCallback;
        }
    }

	/// <summary>
	/// Dereferences instance without a check, so it must only run after an instance has awoken; the
	/// same holds for HideSaveMessage.
	/// </summary>
	public static void ShowSaveMessage(bool full = true)
	{
		if (full)
		{
			instance.SaveMessageAnimator.SetTrigger(showHandle);
		}
		else
		{
			instance.SaveMessageAnimator.SetTrigger(showSmallHandle);
		}
	}

	public static void HideSaveMessage()
	{
		instance.SaveMessageAnimator.SetTrigger(hideHandle);
	}

    public static void ShowFullScreenMessage(string message, string option1, string option2, Action<int> callback)
    {
        if (instance == null)
        {
            return;
        }

        // A second request while one is showing is dropped, callback included.
        if (FullscreenMessageVisible)
        {
            return;
        }

        // Set before the fade so focus checks such as NavigationGroupSwitcher's stop input during
        // the fade-out too.
        FullscreenMessageVisible = true;
        FadeOut(() =>
        {
            // Runs only after the fade-out ends: the cursor comes back, the car animation hides
            // and the canvas starts accepting input before the message opens.
            CustomCursor.FadeIn();
            instance.CarAnimationRoot.SetActive(false);
            instance.CanvasGroup.interactable = true;
            instance.CanvasGroup.blocksRaycasts = true;
            instance.FullScreenMessage.Show(message, option1, option2, callback);
        });
    }

    public static void HideFullScreenMessage(Action callback = null)
    {
        // With no open message the flag is cleared and the callback runs at once.
        if (instance == null || !instance.FullScreenMessage.IsOpen)
        {
            FullscreenMessageVisible = false;
            callback?.Invoke();
            return;
        }

        // Input is blocked right away, but the flag clears only when the hide completes.
        instance.CanvasGroup.interactable = false;
        instance.CanvasGroup.blocksRaycasts = false;
        instance.FullScreenMessage.Hide(() =>
        {
            FullscreenMessageVisible = false;
            callback?.Invoke();
        });
    }

    /// <summary>
    /// Lets the message be tried from the component's Inspector context menu.
    /// </summary>
    [ContextMenu("ShowTestMessage")]
    public void ShowTestMessage()
    {
        ShowFullScreenMessage("Message", "Close", "", (int choice) => 
        {
            HideFullScreenMessage();
            FadeIn();
        });
    }

    public void FadeInEnded()
    {
        fadeOutEnded = false;
        fadeInEnded = true;

        // Every completed fade-in hides the car loading animation.
        ToggleCarAnimation(false);

        if (fadeInCallback != null)
        {
            // The field is cleared before invoking, so a callback that starts another fade queues
            // a fresh callback instead of having it wiped.
            Action callback = fadeInCallback;
            fadeInCallback = null;
            callback();
        }
    }

    public void FadeOutEnded()
    {
        fadeInEnded = false;
        fadeOutEnded = true;

        if (fadeOutCallback != null)
        {
            Action callback = fadeOutCallback;
            fadeOutCallback = null;
            callback();
        }
    }

    void Awake()
    {
		// A duplicate from a reloaded scene removes itself and keeps the existing instance.
		if (instance != null && instance != this)
        {
			Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        animator = this.GetComponent<Animator>();
        // Starts with IsVisible set, matching the initial flags where fadeOutEnded is true.
        animator.SetBool(isVisibleHandle, true);
        instance = this;
    }

    void Update()
    {
        if (isFadingIn)
        {
            // At 1.5 per second, a full ramp from 0 to 1 takes about 0.67 s of scaled time, so it
            // holds still when the time scale is zero.
            visibility += Time.deltaTime * fadeSpeed;
        }
        else
        {
            visibility -= Time.deltaTime * fadeSpeed;
        }

        visibility = Mathf.Clamp01(visibility);
        AudioManager.SetScreenVisibility(visibility);

        float screenAspectRatio = (float)Screen.width / (float)Screen.height;
        // E.g. 1920×1080 gives about 1.778 and hides the bars, while 1920×1200 gives 1.6 and shows
        // them.
        BlackBars.SetActive(!Mathf.Approximately(screenAspectRatio, WideScreenAspectRatio));
    }
}
