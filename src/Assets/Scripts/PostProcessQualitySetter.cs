/*
 * Camera component that toggles effects on a shared post-processing profile according to
 * FXQuality, blur and the global post-effects switch. Awake records the profile's original toggles
 * and exposure, then registers with GraphicsQualityManager, which calls the handler at once. Each
 * change rewrites the profile. OnDestroy writes the recorded values back, because the profile is
 * an asset shared beyond this object.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

public class PostProcessQualitySetter : MonoBehaviour, IGraphicsQualityListener
{
	[SerializeField]
	public PostProcessingProfile PostEffect;
	
	bool ambientOcclusion;
	bool antiAliasing;
	bool depthOfField;
	bool colorGrading;
	bool aberration;
	bool bloom;

	Camera gameCamera;
	OffscreenCamera offscreenCamera;
	float originalExposure;

	void Awake()
	{
		ambientOcclusion = PostEffect.ambientOcclusion.enabled;
		antiAliasing = PostEffect.antialiasing.enabled;
		depthOfField = PostEffect.depthOfField.enabled;
		colorGrading = PostEffect.colorGrading.enabled;
		aberration = PostEffect.chromaticAberration.enabled;
		bloom = PostEffect.bloom.enabled;

		// The base value for the handheld exposure boost and for the restore.
		originalExposure = PostEffect.colorGrading.settings.basic.postExposure;

		// On Switch the recorded toggles are cleared for everything except color grading, so later
		// notifications and the restore keep those effects off.
		if (UnityEngine.Application.platform == RuntimePlatform.Switch)
		{
			ambientOcclusion = false;
			antiAliasing = false;
			depthOfField = false;
			aberration = false;
			bloom = false;
		}

		// Registration calls the handler immediately. At that point offscreenCamera is still
		// unassigned, so the first call skips offscreen initialization.
		GraphicsQualityManager.RegisterListener(this);

		gameCamera = gameObject.GetComponent<Camera>();
		offscreenCamera = OffscreenCamera.SetOffscreenCamera(gameCamera);
	}
	
	void OnDestroy()
	{
		RestorePostEffect();
        GraphicsQualityManager.RemoveListener(this);
	}

	void IGraphicsQualityListener.OnGraphicsQualityChanged()
	{
		PostEffect.colorGrading.enabled = colorGrading && GraphicsQualityManager.PostEffectsEnabled;

		// In handheld mode color grading is forced on and exposure is raised by 1 over the
		// original, even when post effects are switched off.
		if (SwitchConnector.IsHandheldMode)
		{
			var colorGradingCopy = PostEffect.colorGrading.settings;
            colorGradingCopy.basic.postExposure = originalExposure + 1.0f;

            PostEffect.colorGrading.settings = colorGradingCopy;
			PostEffect.colorGrading.enabled = true;
		}
		else
		{
			var colorGradingCopy = PostEffect.colorGrading.settings;
			colorGradingCopy.basic.postExposure = originalExposure;

			PostEffect.colorGrading.settings = colorGradingCopy;
		}

		// Depth of field, chromatic aberration and bloom need FXQuality 1 or more; ambient
		// occlusion and antialiasing need 2. All of them stay off while a blur is visible or post
		// effects are off. GameSettings.Current must already be set.
		PostEffect.depthOfField.enabled = depthOfField && !CameraBlurController.IsBlurVisible && GameSettings.Current.FXQuality > 0 && GraphicsQualityManager.PostEffectsEnabled;
		PostEffect.ambientOcclusion.enabled = ambientOcclusion && !CameraBlurController.IsBlurVisible && GameSettings.Current.FXQuality > 1 && GraphicsQualityManager.PostEffectsEnabled;
		PostEffect.antialiasing.enabled = antiAliasing && !CameraBlurController.IsBlurVisible && GameSettings.Current.FXQuality > 1 && GraphicsQualityManager.PostEffectsEnabled;
		PostEffect.chromaticAberration.enabled = aberration && !CameraBlurController.IsBlurVisible && GameSettings.Current.FXQuality > 0 && GraphicsQualityManager.PostEffectsEnabled;
		PostEffect.bloom.enabled = bloom && !CameraBlurController.IsBlurVisible && GameSettings.Current.FXQuality > 0 && GraphicsQualityManager.PostEffectsEnabled;

		if (offscreenCamera != null)
		{
			// Re-applies the resolution scale; for example, FXQuality 1 on desktop gives 0.85.
			offscreenCamera.Initialize(gameCamera, GameSettings.ResolutionScale);
		}
	}

	void RestorePostEffect()
	{
		PostEffect.ambientOcclusion.enabled = ambientOcclusion;
		PostEffect.antialiasing.enabled = antiAliasing;
		PostEffect.depthOfField.enabled = depthOfField;
		PostEffect.colorGrading.enabled = colorGrading;
		PostEffect.chromaticAberration.enabled = aberration;
		PostEffect.bloom.enabled = bloom;

		var colorGradingCopy = PostEffect.colorGrading.settings;
		colorGradingCopy.basic.postExposure = originalExposure;
		PostEffect.colorGrading.settings = colorGradingCopy;
	}
}
