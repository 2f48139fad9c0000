/*
 * Keeps a static pool of OutlineEffect instances and lists of active ones, all reached through
 * static methods that do nothing until Awake has set the instance. Automatic outlines are keyed by
 * object in outlinesDic, so asking again for the same object only recolours it. Manual outlines
 * stay out of the dictionary, so an object can have several of them, and they return themselves to
 * the pool through OnOutlineManuallyCleared. The outlines list holds every active effect for the
 * alpha fade and culling refresh. Awake also creates two orthographic cameras above the game
 * camera, whose size follows the game camera each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OutlineEffectManager : MonoBehaviour
{
	[SerializeField] public Camera GameCamera;
	[SerializeField] private OutlineEffect EffectPrefab;
	[SerializeField] private LayerMask OutlineGatherLayer;
	[SerializeField] private LayerMask OutlineOverlayLayer;
	/// <summary>
	/// Global multiplier read by every effect's UpdateColor.
	/// </summary>
	public static float Alpha { get; private set; }
	private Camera outlineCamera;
	private Camera overlayCamera;
	/// <summary>
	/// Static collections shared by all code and emptied in OnDestroy.
	/// </summary>
	private static List<OutlineEffect> effectsPool = new List<OutlineEffect>();
	private static Dictionary<GameObject, OutlineEffect> outlinesDic = new Dictionary<GameObject, OutlineEffect>();
	private static List<OutlineEffect> outlines = new List<OutlineEffect>();
	private static OutlineEffectManager instance;
	/// <summary>
	/// For an existing automatic outline, only the colour is updated and additional is ignored. If
	/// the effect finds no renderers, it goes back to the pool and null is returned.
	/// </summary>
	public static OutlineEffect SetOutline(GameObject obj, GameObject additional, Color color, bool handledManually = false)
	{
		if (instance == null)
			return null;
		if (!handledManually && outlinesDic.ContainsKey(obj))
		{
			OutlineEffect effect = outlinesDic[obj];
			effect.Color = color;
			return effect;
		}
		else
		{
			OutlineEffect effect = null;
			if (effectsPool.Count > 0)
			{
				effect = effectsPool.PopItem();
			}
			else
			{
				effect = Object.Instantiate(instance.EffectPrefab);
				effect.Initialize(instance);
			}
			effect.SetOutlineObject(obj, additional, color);
			if (!effect.IsActive)
			{
				// Outline was not set properly, don't add it
				effectsPool.Add(effect);
				return null;
			}
			effect.IsHandledManually = handledManually;
			if (!handledManually)
			{
			outlinesDic[obj] = effect;
			}
			outlines.Add(effect);
			return effect;
		}
	}
	public static OutlineEffect SetOutline(GameObject obj)
	{
		return SetOutline(obj, null, Color.white);
	}
	/// <summary>
	/// Returns early when obj is already the only automatic outline, without changing its colour.
	/// Manual outlines are left in place.
	/// </summary>
	public static void SetOutlineExclusive(GameObject obj, GameObject additional, Color color)
	{
		if (instance == null)
			return;
		if (outlinesDic.Count == 1 && outlinesDic.ContainsKey(obj))
		{
			return;
		}
		ClearAllAutoOutlines();
		SetOutline(obj, additional, color, false);
	}
	/// <summary>
	/// Affects only automatic outlines; manual ones must be cleared through the effect itself.
	/// </summary>
	public static void ClearOutline(GameObject obj)
	{
		if (instance == null)
			return;
		if (!outlinesDic.ContainsKey(obj))
		{
			return;
		}
		OutlineEffect effect = outlinesDic[obj];
		effect.ClearOutline();
		outlinesDic.Remove(obj);
		outlines.Remove(effect);
		effectsPool.Add(effect);
	}
	public static void ClearAllAutoOutlines()
	{
		if (outlinesDic.Count == 0 || instance == null)
			return;
		// Automatic effects have IsHandledManually false, so their ClearOutline does not call back
		// and change the lists during this loop. The dictionary is emptied after the loop, not
		// during it.
		foreach (var kv in outlinesDic)
		{
			kv.Value.ClearOutline();
			effectsPool.Add(kv.Value);
			outlines.Remove(kv.Value);
		}
		outlinesDic.Clear();
	}
	/// <summary>
	/// Each call starts a separate coroutine, so overlapping calls fade faster.
	/// </summary>
	public static void FadeOutAllOutlines()
	{
		if (instance == null)
			return;
		instance.StartCoroutine(instance.FadeOutCoroutine());
	}
	public static void ResetOutlineAlpha()
	{
		if (instance == null)
			return;
		// Stops any running fade before restoring full alpha.
		instance.StopAllCoroutines();
		Alpha = 1f;
		for (int i = 0; i < outlines.Count; i++)
		{
			outlines[i].UpdateColor();
		}
	}
	public void OnOutlineManuallyCleared(OutlineEffect outline)
	{
		outlines.Remove(outline);
		effectsPool.Add(outline);
	}
	public static void OnGameLoaded()
	{
		foreach (var outline in outlines)
		{
			outline.SetDirtyCulling();
		}
	}
	/// <summary>
	/// The gather camera draws at game depth +1 and the overlay at +2. Both clear only depth, so
	/// they draw over the game image. Their starting size uses the zoom multiplier until LateUpdate
	/// syncs them.
	/// </summary>
	void Awake()
	{
		var camObj = new GameObject("OutlineCamera");
		camObj.hideFlags = HideFlags.DontSave;
		camObj.transform.SetParent(GameCamera.transform, false);
		camObj.transform.localPosition = Vector3.zero;
		camObj.transform.localScale = Vector3.one;
		outlineCamera = camObj.AddComponent<Camera>();
		outlineCamera.clearFlags = CameraClearFlags.Depth;
		outlineCamera.orthographic = true;
		outlineCamera.orthographicSize = GameCamera.orthographicSize * GameCamera.GetComponent<TacticsCamera>().InitialCameraZoomMultiplier;
		outlineCamera.cullingMask = OutlineGatherLayer;
		outlineCamera.depth = GameCamera.depth + 1;
		outlineCamera.farClipPlane = GameCamera.farClipPlane;
		outlineCamera.allowMSAA = false;
		outlineCamera.useOcclusionCulling = false;
		// Overlay camera for outlines
		var overlayCamObj = new GameObject("OutlineOverlayCamera");
		overlayCamObj.hideFlags = HideFlags.DontSave;
		overlayCamObj.transform.SetParent(GameCamera.transform, false);
		overlayCamObj.transform.localPosition = Vector3.zero;
		overlayCamObj.transform.localScale = Vector3.one;
		var overlayCam = overlayCamObj.AddComponent<Camera>();
		overlayCamera = overlayCam;
		overlayCam.clearFlags = CameraClearFlags.Depth;
		overlayCam.orthographic = true;
		overlayCam.orthographicSize = GameCamera.orthographicSize * GameCamera.GetComponent<TacticsCamera>().InitialCameraZoomMultiplier;
		overlayCam.cullingMask = OutlineOverlayLayer;
		overlayCam.depth = GameCamera.depth + 2;
		overlayCam.farClipPlane = GameCamera.farClipPlane;
		overlayCam.allowMSAA = false;
		overlayCam.useOcclusionCulling = false;
		instance = this;
		Alpha = 1f;
	}
	void LateUpdate()
	{
		outlineCamera.orthographicSize = GameCamera.orthographicSize;
		overlayCamera.orthographicSize = GameCamera.orthographicSize;
	}
	private IEnumerator FadeOutCoroutine()
	{
		while (Alpha > 0f)
		{
			// Subtracts elapsed time, so alpha goes from 1 to 0 in about one second.
			Alpha = Mathf.Clamp01(Alpha - Time.deltaTime);
			for (int i = 0; i < outlines.Count; i++)
			{
				outlines[i].UpdateColor();
			}
			yield return null;
		}
	}
	private void OnDestroy()
	{
		effectsPool.Clear();
		outlinesDic.Clear();
		outlines.Clear();
		instance = null;
	}
}
