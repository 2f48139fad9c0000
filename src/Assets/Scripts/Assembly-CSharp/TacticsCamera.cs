/*
 * Drives an orthographic tactics camera over a grid. Initialize must run first: it caches the
 * transform, measures lookOffset from the camera down to the ground plane, sets grid limits and
 * stores the default orthographic size that all zoom math scales. Each frame Update advances the
 * leaf particles. Unless an intro or outro coroutine owns the camera, it then runs one movement
 * mode (follow a target, keep a target in view, or player panning), eases the zoom, adds shake and
 * writes cameraPosition plus shake to the transform. ShowObjects chains SetTarget reach callbacks
 * to fly over discovered objects one by one, then returns to the cop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TacticsCamera : MonoBehaviour
{
	public Color DefaultColor { get; private set; }

	private Transform cachedTransform;

	[SerializeField]
	private float GamepadPanSpeed = 10f;

	[SerializeField]
	private float screenEdgeMovementSpeed = 3f;

	[SerializeField]
	private float followingSpeed = 5f;

	private float screenEdgeBorder = 250f;

	private KeyCode MousePanningKey = KeyCode.Mouse1;

	public Camera GameCamera;

	public TacticsSnow Snow;

	[SerializeField]
	private GameObject LeavesLayer1;

	[SerializeField]
	private GameObject LeavesLayer2;

	[SerializeField]
	private GameObject LeavesLayer3;

	public TacticsRain Rain;

	public ObjectHighlightEffect HighlightEffect;

	public ScreenBlurEffect CameraBlur;

	[SerializeField]
	private TacticsRoomShadowManager RoomShadow;

	public bool UseScreenEdgeInput { get; set; }

	public bool LimitCameraToBounds { get; set; } = true;

	public bool InputEnabled { get; set; }

	public bool IsZoomedOut { get; set; }

	/// <summary>
	/// True while zoomed out, or while the size still differs from the default with no sniper zoom,
	/// which is the ease back to normal size.
	/// </summary>
	public bool IsDoingZoom
	{
		get
		{
			if (!IsZoomedOut)
			{
				return GameCamera.orthographicSize != defaultCameraSize && SniperZoomLevel == 0f;
			}
			return true;
		}
	}

	public float SniperZoomLevel { get; set; }

	[SerializeField]
	private float MaxZoomFactor = 2f;

	[SerializeField]
	private float MinShadowDistance = 35f;

	[SerializeField]
	private float MaxShadowDistance = 50f;

	private const float SniperMaxZoom = 0.75f;

	public float ZoomOutSpeed { get; set; } = 5f;

	public float ZoomInSpeed { get; set; } = 5f;

	/// <summary>
	/// Multiplier on defaultCameraSize: 1 is normal, MaxZoomFactor is fully out, and sniper zoom
	/// drives it down toward SniperMaxZoom.
	/// </summary>
	private float zoom = 1f;

	/// <summary>
	/// Ground positions already shown during the current ShowObjects run; objects near any of them
	/// are skipped.
	/// </summary>
	private List<Vector3> focusPositions = new List<Vector3>();

	[SerializeField]
	private int PaddingAroundTheGrid = 5;

	[SerializeField]
	public float InitialCameraZoomMultiplier = 1f;

	/// <summary>
	/// Vector from the ground point at the view centre back to the camera, so that ground point +
	/// lookOffset gives a camera position.
	/// </summary>
	private Vector3 lookOffset;

	/// <summary>
	/// World-space ground bounds including padding; the y component holds world z.
	/// </summary>
	private Vector2 limitMin;

	private Vector2 limitMax;

	private float defaultCameraSize;

	private Battle battle;

	/// <summary>
	/// Cell-index limits from OverrideLimits. When none of the four is positive, the grid-wide
	/// limits apply instead.
	/// </summary>
	private int limitMinX;

	private int limitMinY;

	private int limitMaxX;

	private int limitMaxY = -1;

	/// <summary>
	/// RaycastNonAlloc fills at most these 10 slots, so further hits are dropped.
	/// </summary>
	private RaycastHit[] rayCastBuffer = new RaycastHit[10];

	private List<RaycastHit> raycastHits = new List<RaycastHit>();

	private Vector3 shake = Vector3.zero;

	private Transform additionalTarget;

	private float additionalTargetWeight;

	private Transform targetFollow;

	private Vector3 offset;

	private bool autoResetTarget;

	private Action reachTargetCallback;

	private float smoothTimeOverride;

	private Transform taregtToKeepInView;

	/// <summary>
	/// Unshaken position edited by the movement modes; the transform receives this plus shake.
	/// </summary>
	private Vector3 cameraPosition;

	private ParticleSystem leavesLayer1Particle;

	private ParticleSystem leavesLayer2Particle;

	private ParticleSystem leavesLayer3Particle;

	/// <summary>
	/// True only for mouse panning with neither a follow target nor a keep-in-view target set.
	/// </summary>
	public bool IsPanning
	{
		get
		{
			if (ForcePanning && (UnityEngine.Object)targetFollow == (UnityEngine.Object)null)
			{
				return taregtToKeepInView == null;
			}
			return false;
		}
	}

	public bool ForcePanning
	{
		get
		{
			if (battle.TacticsUI.CursorOnMap && Input.GetKey(MousePanningKey))
			{
				return battle.InputManager.CanPlayerAct;
			}
			return false;
		}
	}

	private float shakeTime;

	private const float shakeFrequency = 15f;

	public Vector3 ShakePower { get; set; }

	private Vector3 followVelocity;

	private const float SmoothTimeDefault = 0.2f;

	private const float maxEdgeDistance = 0.25f;

	private const float topEdgeDistance = 0.12f;

	/// <summary>
	/// Last mouse position in world units. panningWasDisabled makes the next delta re-sample it, so
	/// stale values do not cause a jump.
	/// </summary>
	private Vector2 prevPos;

	private bool panningWasDisabled;

	private const float MaxDistanceBetweenObjects = 15f;

	public void SetLeaves(bool active, bool side, bool center)
	{
		LeavesLayer1.SetActive(active);
		LeavesLayer2.SetActive(side);
		LeavesLayer3.SetActive(center);
	}

	private void Awake()
	{
	}

	/// <summary>
	/// Casts a ray along the camera's forward axis to the y=0 plane; lookOffset is the reverse of
	/// that ray. Example: a camera at (0,10,-10) pitched 45° down hits the plane after about 14.14
	/// units, giving lookOffset (0,10,-10). battle is set before SetCameraLimits, which reads its
	/// grid. InitialCameraZoomMultiplier is applied before defaultCameraSize is stored, so the
	/// default includes it.
	/// </summary>
	public void Initialize(Battle battle)
	{
		this.battle = battle;
		cachedTransform = base.transform;
		Vector3 rhs = cachedTransform.forward;
		Plane plane = new Plane(Vector3.up, 0f);
		cameraPosition = cachedTransform.position;
		float enter;
		plane.Raycast(new Ray(cameraPosition, rhs), out enter);
		lookOffset = -rhs * enter;
		SetCameraLimits();
		GameCamera.orthographicSize *= InitialCameraZoomMultiplier;
		defaultCameraSize = GameCamera.orthographicSize;
		RoomShadow.Initialize(battle);
	}

	/// <summary>
	/// Converts cell limits to world units and adds PaddingAroundTheGrid cells on each side.
	/// Example with CellSize 1: minX 10, maxX 20 gives x from 5 to 25.
	/// </summary>
	public void OverrideLimits(int minX, int minY, int maxX, int maxY)
	{
		limitMinX = minX;
		limitMinY = minY;
		limitMaxX = maxX;
		limitMaxY = maxY;
		float padding = CellData.CellSize * PaddingAroundTheGrid;
		limitMin = new Vector2(minX * CellData.CellSize - padding, minY * CellData.CellSize - padding);
		limitMax = new Vector2(maxX * CellData.CellSize, maxY * CellData.CellSize) + new Vector2(padding, padding);
	}

	/// <summary>
	/// Clamps a point with a 2-cell margin around any overridden limits (with CellSize 1, cells
	/// 10..20 give 8..22). Otherwise it clamps to the bare grid without padding. Unlike
	/// LimitPosition, it ignores lookOffset and zoom.
	/// </summary>
	public void ClampPositionToCameraLimits(ref float x, ref float y)
	{
		if (limitMinX > 0 || limitMinY > 0 || limitMaxX > 0 || limitMaxY > 0)
		{
			x = Mathf.Clamp(x, (limitMinX - 2) * CellData.CellSize, (limitMaxX + 2) * CellData.CellSize);
			y = Mathf.Clamp(y, (limitMinY - 2) * CellData.CellSize, (limitMaxY + 2) * CellData.CellSize);
		}
		else
		{
			x = Mathf.Clamp(x, 0f, battle.grid.gridSizeX * CellData.CellSize);
			y = Mathf.Clamp(y, 0f, battle.grid.gridSizeY * CellData.CellSize);
		}
	}

	[ContextMenu("Clear Limits")]
	public void ClearLimits()
	{
		// Setting all four to -1 makes every "any positive" check fail, so grid-wide limits are
		// used.
		limitMinX = (limitMinY = (limitMaxX = (limitMaxY = -1)));
		SetCameraLimits();
	}

	/// <summary>
	/// Casts from the camera through the given point. The returned list is shared and cleared on
	/// every call, so callers must copy it to keep hits. RaycastNonAlloc does not sort hits by
	/// distance.
	/// </summary>
	public List<RaycastHit> Raycast(Vector3 position)
	{
		Ray ray = new Ray(cachedTransform.position, (position - cachedTransform.position).normalized);
		raycastHits.Clear();
		int hitCount = Physics.RaycastNonAlloc(ray, rayCastBuffer);
		for (int i = 0; i < hitCount; i++)
		{
			raycastHits.Add(rayCastBuffer[i]);
		}
		return raycastHits;
	}

	/// <summary>
	/// Jumps straight to the target without setting targetFollow, so nothing is followed
	/// afterwards.
	/// </summary>
	public void SetTargetImmediate(Transform target, Vector2 offsetScreenSpace)
	{
		SetOffset(offsetScreenSpace);
		cameraPosition = (cachedTransform.position = GetCameraTargetPosition(target.position));
	}

	/// <summary>
	/// additionalTargetWeight blends the two targets: 0 aims at target, 1 at additionalTarget. The
	/// keep-in-view target is cleared, so once the follow ends the camera falls back to player
	/// movement.
	/// </summary>
	public void SetTarget(Transform target, Transform additionalTarget, float additionalTargetWeight, Vector2 offsetScreenSpace, bool autoReset = true, Action callback = null, float smoothTimeOverride = 0f)
	{
		this.additionalTarget = additionalTarget;
		this.additionalTargetWeight = additionalTargetWeight;
		targetFollow = target;
		SetOffset(offsetScreenSpace);
		autoResetTarget = autoReset;
		reachTargetCallback = callback;
		this.smoothTimeOverride = smoothTimeOverride;
		ResetKeepInViewTarget();
	}

	public void SetTarget(Transform target, Vector2 offsetScreenSpace = default(Vector2), bool autoReset = false, Action callback = null, float smoothTimeOverride = 0f)
	{
		additionalTarget = null;
		targetFollow = target;
		SetOffset(offsetScreenSpace);
		autoResetTarget = autoReset;
		reachTargetCallback = callback;
		this.smoothTimeOverride = smoothTimeOverride;
		ResetKeepInViewTarget();
	}

	/// <summary>
	/// Resumes only when the reach callback runs. ResetTarget or another SetTarget replaces that
	/// callback, after which this wait does not end.
	/// </summary>
	public IEnumerator SetTargetCoroutine(Transform target, Vector2 offsetScreenSpace = default(Vector2), bool autoReset = false, float smoothTimeOverride = 0f)
	{
		bool waiting = true;
		SetTarget(target, offsetScreenSpace, autoReset, delegate
		{
			waiting = false;
		}, smoothTimeOverride);
		yield return new WaitWhile(() => waiting);
	}

	/// <summary>
	/// Leaves the keep-in-view target and autoResetTarget unchanged.
	/// </summary>
	public void ResetTarget()
	{
		additionalTarget = null;
		targetFollow = null;
		followVelocity = Vector3.zero;
		smoothTimeOverride = 0f;
		reachTargetCallback = null;
	}

	public void KeepInView(Transform target)
	{
		taregtToKeepInView = target;
	}

	public void ResetKeepInViewTarget()
	{
		taregtToKeepInView = null;
	}

	/// <summary>
	/// Puts the camera at start, fully zoomed out by MaxZoomFactor * zoomMultiplier, with maximum
	/// shadow distance.
	/// </summary>
	public void InitializeIntro(Vector3 start, float snowRate, float zoomMultiplier)
	{
		SetOffset(Vector2.zero);
		cameraPosition = (cachedTransform.position = GetCameraTargetPosition(start));
		GameCamera.orthographicSize = MaxZoomFactor * zoomMultiplier * defaultCameraSize;
		QualitySettings.shadowDistance = MaxShadowDistance;
		Snow.Rate = snowRate;
	}

	/// <summary>
	/// DoingIntro is set before start and end are converted, so LimitPosition uses zero margin
	/// despite the zoomed-out size. The size holds at full zoom-out for the first half, then
	/// smoothsteps to 1; at progress 0.75 the clamp gives 0.5, halfway. Position lerps linearly
	/// throughout and snow falls to 15% of snowRate. The loop stops short of progress 1, so the end
	/// state is written explicitly.
	/// </summary>
	public IEnumerator IntroCoroutine(Vector3 start, Vector3 end, float snowRate, float zoomMultiplier, float introDuration)
	{
		DoingIntro = true;
		start = GetCameraTargetPosition(start);
		end = GetCameraTargetPosition(end);
		for (float time = 0f; time < introDuration; time += Time.deltaTime)
		{
			float progress = time / introDuration;
			float sizeFactor = Mathf.SmoothStep(MaxZoomFactor * zoomMultiplier, 1f, Mathf.Clamp01((progress - 0.5f) * 2f));
			GameCamera.orthographicSize = defaultCameraSize * sizeFactor;
			cachedTransform.position = Vector3.Lerp(start, end, progress);
			Snow.Rate = Mathf.Lerp(1f, 0.15f, progress) * snowRate;
			yield return null;
		}
		cameraPosition = (cachedTransform.position = end);
		GameCamera.orthographicSize = defaultCameraSize;
		QualitySettings.shadowDistance = MinShadowDistance;
		DoingIntro = false;
	}

	/// <summary>
	/// Zooms in at the start position with no panning and no snow, over introDuration.
	/// </summary>
	public IEnumerator IntroCoroutine2(Vector3 start, float zoomMultiplier, float introDuration)
	{
		DoingIntro = true;
		SetOffset(Vector2.zero);
		cameraPosition = (cachedTransform.position = GetCameraTargetPosition(start));
		GameCamera.orthographicSize = MaxZoomFactor * zoomMultiplier * defaultCameraSize;
		QualitySettings.shadowDistance = MaxShadowDistance;
		Snow.Rate = 0f;
		for (float time = 0f; time < introDuration; time += Time.deltaTime)
		{
			float progress = time / introDuration;
			float sizeFactor = Mathf.SmoothStep(MaxZoomFactor * zoomMultiplier, 1f, progress);
			GameCamera.orthographicSize = defaultCameraSize * sizeFactor;
			yield return null;
		}
		GameCamera.orthographicSize = defaultCameraSize;
		QualitySettings.shadowDistance = MinShadowDistance;
		DoingIntro = false;
	}

	public bool DoingIntro { get; private set; }

	/// <summary>
	/// Time advances after the yield, so the first frame uses progress 0. Snow rises from 15% to
	/// full over the first quarter. The zoom field is not changed, so after the outro UpdateZoom
	/// sees no change and the size stays at 1.5 times the default.
	/// </summary>
	public IEnumerator OutroCoroutine(float duration, float snowRate)
	{
		DoingOutro = true;
		float time = 0f;
		float maxZoom = 1.5f;
		while (time < duration)
		{
			float progress = time / duration;
			float sizeFactor = Mathf.SmoothStep(1f, maxZoom, progress);
			GameCamera.orthographicSize = defaultCameraSize * sizeFactor;
			Snow.Rate = Mathf.Lerp(0.15f, 1f, Mathf.Clamp01(progress * 4f)) * snowRate;
			yield return null;
			time += Time.deltaTime;
		}
		GameCamera.orthographicSize = defaultCameraSize * maxZoom;
		QualitySettings.shadowDistance = MinShadowDistance;
		DoingOutro = false;
	}

	public bool DoingOutro { get; private set; }

	/// <summary>
	/// Snaps instantly to normal zoom rather than easing.
	/// </summary>
	public void ResetZoom()
	{
		IsZoomedOut = false;
		zoom = 1f;
		SetZoom();
	}

	/// <summary>
	/// Stores the transform position, which includes any current shake offset.
	/// </summary>
	public void SaveState(TacticsSaveState state)
	{
		state.CameraPosition = cachedTransform.position;
		state.CameraLimitMinX = limitMinX;
		state.CameraLimitMinY = limitMinY;
		state.CameraLimitMaxX = limitMaxX;
		state.CameraLimitMaxY = limitMaxY;
	}

	/// <summary>
	/// Clears zoom, shake and targets before restoring limits. Positive cell limits are re-applied
	/// through OverrideLimits; otherwise grid limits are rebuilt. prevPos is re-sampled and panning
	/// marked disabled, so the first mouse drag after loading does not jump.
	/// </summary>
	public void LoadFromSavedState(TacticsSaveState state)
	{
		IsZoomedOut = false;
		ZoomOutSpeed = 5f;
		ZoomInSpeed = 5f;
		zoom = 1f;
		ShakePower = Vector3.zero;
		SetZoom();
		ResetTarget();
		ResetKeepInViewTarget();
		LimitCameraToBounds = true;
		shakeTime = 0f;
		shake = Vector3.zero;
		limitMinX = state.CameraLimitMinX;
		limitMinY = state.CameraLimitMinY;
		limitMaxX = state.CameraLimitMaxX;
		limitMaxY = state.CameraLimitMaxY;
		if (limitMinX > 0 || limitMinY > 0 || limitMaxX > 0 || limitMaxY > 0)
		{
			OverrideLimits(limitMinX, limitMinY, limitMaxX, limitMaxY);
		}
		else
		{
			SetCameraLimits();
		}
		cameraPosition = state.CameraPosition;
		cachedTransform.position = state.CameraPosition;
		followVelocity = Vector3.zero;
		prevPos = GetMouesPositionInUnits();
		panningWasDisabled = true;
	}

	/// <summary>
	/// Order matters: movement sets cameraPosition, zoom then changes size, and shake is added only
	/// when writing the transform.
	/// </summary>
	private void Update()
	{
		UpdateLeaves();
		if (!DoingIntro && !DoingOutro && !((UnityEngine.Object)cachedTransform == (UnityEngine.Object)null))
		{
			CameraUpdate();
			UpdateZoom();
			UpdateShake();
			cachedTransform.position = cameraPosition + shake;
		}
	}

	/// <summary>
	/// Particle components are looked up lazily on first use. Simulate advances active layers by
	/// unscaled time, so leaves keep moving when timeScale is 0.
	/// </summary>
	private void UpdateLeaves()
	{
		if ((UnityEngine.Object)leavesLayer1Particle == (UnityEngine.Object)null)
		{
			leavesLayer1Particle = LeavesLayer1.GetComponent<ParticleSystem>();
			leavesLayer2Particle = LeavesLayer2.GetComponent<ParticleSystem>();
			leavesLayer3Particle = LeavesLayer3.GetComponent<ParticleSystem>();
		}
		if (LeavesLayer1.gameObject.activeSelf)
		{
			leavesLayer1Particle.Simulate(Time.unscaledDeltaTime, withChildren: true, restart: false);
		}
		if (LeavesLayer2.gameObject.activeSelf)
		{
			leavesLayer2Particle.Simulate(Time.unscaledDeltaTime, withChildren: true, restart: false);
		}
		if (LeavesLayer3.gameObject.activeSelf)
		{
			leavesLayer3Particle.Simulate(Time.unscaledDeltaTime, withChildren: true, restart: false);
		}
	}

	/// <summary>
	/// sin(π·t·15) has a period of 2/15 s. All three axes share one phase, so the shake runs back
	/// and forth along ShakePower's direction. A zero ShakePower gives no offset.
	/// </summary>
	private void UpdateShake()
	{
		shakeTime += Time.deltaTime;
		shake.x = Mathf.Sin((float)Math.PI * shakeTime * shakeFrequency) * ShakePower.x;
		shake.y = Mathf.Sin((float)Math.PI * shakeTime * shakeFrequency) * ShakePower.y;
		shake.z = Mathf.Sin((float)Math.PI * shakeTime * shakeFrequency) * ShakePower.z;
	}

	/// <summary>
	/// Without sniper zoom, zoom moves toward 1 or MaxZoomFactor by at most speed·deltaTime per
	/// frame, using ZoomOutSpeed when increasing. Example: speed 5, dt 0.02, 1→2 takes 10 steps of
	/// 0.1. Sniper level sets zoom directly: level 0.5 gives 0.875.
	/// </summary>
	private void UpdateZoom()
	{
		float previousZoom = zoom;
		float targetZoom = zoom;
		if (SniperZoomLevel == 0f)
		{
			if (IsZoomedOut)
			{
				targetZoom = MaxZoomFactor;
			}
			else
			{
				targetZoom = 1f;
			}
			float zoomStep = targetZoom - previousZoom;
			float zoomSpeed = ((zoomStep > 0f) ? ZoomOutSpeed : ZoomInSpeed);
			zoomStep = Mathf.Clamp(zoomStep, (0f - zoomSpeed) * Time.deltaTime, zoomSpeed * Time.deltaTime);
			zoom = Mathf.Clamp(zoom + zoomStep, 0f, MaxZoomFactor);
		}
		else
		{
			zoom = Mathf.Lerp(1f, SniperMaxZoom, SniperZoomLevel);
		}
		if (zoom != previousZoom)
		{
			SetZoom();
		}
	}

	/// <summary>
	/// Shadow distance tracks zoom: 1 gives MinShadowDistance and MaxZoomFactor gives
	/// MaxShadowDistance. Lerp clamps, so sniper zoom below 1 stays at the minimum.
	/// </summary>
	private void SetZoom()
	{
		GameCamera.orthographicSize = defaultCameraSize * zoom;
		QualitySettings.shadowDistance = Mathf.Lerp(MinShadowDistance, MaxShadowDistance, (zoom - 1f) / (MaxZoomFactor - 1f));
	}

	/// <summary>
	/// A follow target takes priority over keep-in-view, and either one disables player movement.
	/// </summary>
	private void CameraUpdate()
	{
		if ((UnityEngine.Object)targetFollow != (UnityEngine.Object)null)
		{
			panningWasDisabled = true;
			FollowTarget();
		}
		else if (taregtToKeepInView != null)
		{
			panningWasDisabled = true;
			FollowTargetInView();
		}
		else
		{
			Move();
		}
	}

	/// <summary>
	/// Forces the next mouse delta to re-sample, so returning to the app does not pan by the cursor
	/// jump.
	/// </summary>
	private void OnApplicationPause(bool pause)
	{
		panningWasDisabled = true;
	}

	public Vector2 GamepadInput => new Vector2(InputManager.GetAxis(InputActions.CameraHorizontal), InputManager.GetAxis(InputActions.CameraVertical));

	/// <summary>
	/// AZERTY layouts use Z and Q for up and left; S and D are shared. Opposite keys cancel to 0.
	/// </summary>
	public Vector2 KeyboardInput
	{
		get
		{
			Vector2 zero = Vector2.zero;
			if (GameSettings.Current.AzertyKeyboard)
			{
				if (Input.GetKey(KeyCode.Z))
				{
					zero.y += 1f;
				}
				if (Input.GetKey(KeyCode.Q))
				{
					zero.x -= 1f;
				}
			}
			else
			{
				if (Input.GetKey(KeyCode.W))
				{
					zero.y += 1f;
				}
				if (Input.GetKey(KeyCode.A))
				{
					zero.x -= 1f;
				}
			}
			if (Input.GetKey(KeyCode.S))
			{
				zero.y -= 1f;
			}
			if (Input.GetKey(KeyCode.D))
			{
				zero.x += 1f;
			}
			return zero;
		}
	}

	public Vector3 CameraInput => InputManager.CurrentDevice switch
	{
		InputDevices.MouseAndKeyboard => KeyboardInput, 
		_ => GamepadInput, 
	};

	private Vector2 MouseInput => Input.mousePosition;

	/// <summary>
	/// Bounds run from 0 to the grid size in world units, plus padding cells on every side.
	/// </summary>
	private void SetCameraLimits()
	{
		float padding = CellData.CellSize * PaddingAroundTheGrid;
		limitMin = new Vector2(0f - padding, 0f - padding);
		limitMax = new Vector2(battle.grid.gridSizeX * CellData.CellSize, battle.grid.gridSizeY * CellData.CellSize) + new Vector2(padding, padding);
	}

	/// <summary>
	/// Three sources add up (keys or gamepad, screen edges, mouse drag), then the result is clamped
	/// once. Input is rotated by the camera's yaw, so it is relative to the view. With an unscaled
	/// transform, each InverseTransformDirection/TransformVector pair returns the same vector.
	/// </summary>
	private void Move()
	{
		if (!InputEnabled)
		{
			return;
		}
		Vector3 a = new Vector3(CameraInput.x, 0f, CameraInput.y);
		a *= GamepadPanSpeed;
		a.x *= Mathf.Abs(cachedTransform.forward.y);
		a *= Time.deltaTime;
		a = Quaternion.Euler(new Vector3(0f, base.transform.eulerAngles.y, 0f)) * a;
		a = cachedTransform.InverseTransformDirection(a);
		cameraPosition += cachedTransform.TransformVector(a);
		if (UseScreenEdgeInput)
		{
			Vector3 zero = Vector3.zero;
			Rect rect = new Rect(0f, 0f, screenEdgeBorder, Screen.height);
			Rect rect2 = new Rect(Screen.width - screenEdgeBorder, 0f, screenEdgeBorder, Screen.height);
			Rect rect3 = new Rect(0f, Screen.height - screenEdgeBorder, Screen.width, screenEdgeBorder);
			Rect rect4 = new Rect(0f, 0f, Screen.width, screenEdgeBorder);
			// Mouse y counts up from the bottom, so the top strip gives +1 and the bottom strip
			// -1. In corners, left beats right and top beats bottom.
			zero.x = ((!rect.Contains(MouseInput)) ? (rect2.Contains(MouseInput) ? 1 : 0) : (-1));
			zero.z = ((!rect3.Contains(MouseInput)) ? (rect4.Contains(MouseInput) ? (-1) : 0) : 1);
			zero *= screenEdgeMovementSpeed;
			zero *= Time.deltaTime;
			zero = Quaternion.Euler(new Vector3(0f, base.transform.eulerAngles.y, 0f)) * zero;
			zero = cachedTransform.InverseTransformDirection(zero);
			cameraPosition += base.transform.TransformVector(zero);
		}
		Vector2 mouseDeltaPosition = GetMouseDeltaPosition();
		// Dragging is allowed over the map, or during a zoom ease. The delta is previous minus
		// current, so the ground moves with the cursor. z is divided by |cos(pitch)|: at 60°, a
		// factor of 2.
		if ((battle.TacticsUI.CursorOnMap || IsDoingZoom) && Input.GetKey(MousePanningKey) && mouseDeltaPosition != Vector2.zero)
		{
			Vector3 a2 = new Vector3(mouseDeltaPosition.x, 0f, mouseDeltaPosition.y);
			a2.z *= 1f / Mathf.Abs(Mathf.Cos(cachedTransform.eulerAngles.x * ((float)Math.PI / 180f)));
			a2 = Quaternion.Euler(new Vector3(0f, cachedTransform.eulerAngles.y, 0f)) * a2;
			a2 = cachedTransform.InverseTransformDirection(a2);
			cameraPosition += cachedTransform.TransformVector(a2);
		}
		cameraPosition = LimitPosition(cameraPosition);
	}

	/// <summary>
	/// SmoothDamp caps speed at followingSpeed. The target counts as reached within 0.01 units, or
	/// within 2 while mouse panning. The callback is cleared before it is invoked, so it can set a
	/// new target and callback without them being wiped. Without autoReset the camera keeps
	/// following after the callback.
	/// </summary>
	private void FollowTarget()
	{
		Vector3 targetPosition = GetCameraTargetPosition(targetFollow.position);
		if ((UnityEngine.Object)additionalTarget != (UnityEngine.Object)null)
		{
			Vector3 cameraTargetPosition = GetCameraTargetPosition(additionalTarget.position);
			targetPosition = Vector3.Lerp(targetPosition, cameraTargetPosition, additionalTargetWeight);
		}
		Vector3 current = cameraPosition;
		float smoothTime = ((smoothTimeOverride == 0f) ? SmoothTimeDefault : smoothTimeOverride);
		Vector3 newPosition = Vector3.SmoothDamp(current, targetPosition, ref followVelocity, smoothTime, followingSpeed, Time.deltaTime);
		float distanceToTarget = Vector3.Distance(newPosition, targetPosition);
		if (distanceToTarget < 0.01f || (ForcePanning && distanceToTarget < 2f))
		{
			if (autoResetTarget)
			{
				if (!ForcePanning)
				{
					newPosition = targetPosition;
				}
				targetFollow = null;
				followVelocity = Vector2.zero;
			}
			if (reachTargetCallback != null)
			{
				Action action = reachTargetCallback;
				reachTargetCallback = null;
				action();
			}
		}
		cameraPosition = newPosition;
	}

	/// <summary>
	/// a is the smallest viewport distance to any edge, with the top edge taken at 0.88. The camera
	/// only moves when a &lt; 0.25. Example: a = 0.125 gives d = 0.5, so the max speed is a quarter
	/// of followingSpeed. Off-screen targets have negative a, with d up to 2. Unscaled time keeps
	/// this working while paused. Outside the zone velocity is reset, so the next approach starts
	/// from rest.
	/// </summary>
	private void FollowTargetInView()
	{
		Vector3 viewportPosition = GameCamera.WorldToViewportPoint(taregtToKeepInView.position);
		float a = Mathf.Min(viewportPosition.x, 1f - viewportPosition.x, viewportPosition.y, 0.88f - viewportPosition.y);
		if (a < maxEdgeDistance)
		{
			Vector3 cameraTargetPosition = GetCameraTargetPosition(taregtToKeepInView.position);
			Vector3 current = cameraPosition;
			float d = 1f - Mathf.Clamp(a / maxEdgeDistance, -1f, 1f);
			float maxSpeed = followingSpeed * d * d;
			float smoothTime = GetFollowSmoothTime(a);
			Vector3 newPosition = Vector3.SmoothDamp(current, cameraTargetPosition, ref followVelocity, smoothTime, maxSpeed, Time.unscaledDeltaTime);
			cameraPosition = newPosition;
		}
		else
		{
			followVelocity = Vector3.zero;
		}
	}

	/// <summary>
	/// Maps edge distance -0.25..0.25 onto smooth time 0.1..1 s. Example: 0.125 → 0.75 → 0.775 s,
	/// so targets nearer the edge or off-screen are caught faster.
	/// </summary>
	private float GetFollowSmoothTime(float edgeDistance)
	{
		edgeDistance = Mathf.Clamp(edgeDistance, -maxEdgeDistance, maxEdgeDistance);
		float value = (edgeDistance + maxEdgeDistance) / 0.5f;
		return Mathf.Lerp(0.1f, 1f, value);
	}

	/// <summary>
	/// Turns a ground point into a camera position using lookOffset and the screen offset, clamped
	/// to limits unless limit is false.
	/// </summary>
	private Vector3 GetCameraTargetPosition(Vector3 objectPos, bool limit = true)
	{
		Vector3 result = objectPos;
		result += lookOffset;
		result += offset;
		if (limit)
		{
			result = LimitPosition(result);
		}
		return result;
	}

	/// <summary>
	/// The offset is a fraction of view height (orthographic size × 2) along the camera's right and
	/// up. y is zeroed to keep it on the ground plane. Example: size 10 and (0.5, 0) shift the
	/// camera 10 units right, so the target appears left of centre.
	/// </summary>
	private void SetOffset(Vector2 offsetScreenSpace)
	{
		offsetScreenSpace *= GameCamera.orthographicSize * 2f;
		offset = cachedTransform.right * offsetScreenSpace.x + cachedTransform.up * offsetScreenSpace.y;
		offset.y = 0f;
	}

	/// <summary>
	/// Clamps the ground point, not the camera, then adds lookOffset back. Bounds shrink by twice
	/// the size difference from the default: a default of 10 zoomed to 20 gives a 20-unit margin
	/// per side. The margin is 0 during intros.
	/// </summary>
	private Vector3 LimitPosition(Vector3 pos)
	{
		if (!LimitCameraToBounds)
		{
			return pos;
		}
		pos -= lookOffset;
		float margin = (DoingIntro ? 0f : (Mathf.Abs(defaultCameraSize - GameCamera.orthographicSize) * 2f));
		pos = new Vector3(Mathf.Clamp(pos.x, limitMin.x + margin, limitMax.x - margin), pos.y, Mathf.Clamp(pos.z, limitMin.y + margin, limitMax.y - margin));
		pos += lookOffset;
		return pos;
	}

	/// <summary>
	/// The first call after panning was disabled returns zero.
	/// </summary>
	private Vector2 GetMouseDeltaPosition()
	{
		if (panningWasDisabled)
		{
			prevPos = GetMouesPositionInUnits();
		}
		panningWasDisabled = false;
		Vector2 mouesPositionInUnits = GetMouesPositionInUnits();
		Vector2 result = prevPos - mouesPositionInUnits;
		prevPos = mouesPositionInUnits;
		return result;
	}

	/// <summary>
	/// World units per pixel are 2 × size / pixelHeight, applied to both axes so horizontal and
	/// vertical drags scale equally.
	/// </summary>
	private Vector2 GetMouesPositionInUnits()
	{
		return new Vector2
		{
			x = GameCamera.orthographicSize * 2f * (MouseInput.x / GameCamera.pixelHeight),
			y = GameCamera.orthographicSize * 2f * (MouseInput.y / GameCamera.pixelHeight)
		};
	}

	/// <summary>
	/// The working list is a copy, so later changes to the caller's list do not alter the sequence,
	/// while VisibleDuringTurn gets the original objects. cop may be null.
	/// </summary>
	public void ShowObjects<T>(Cop cop, List<T> objects, Action callback) where T : TacticsObject
	{
		focusPositions.Clear();
		List<T> objects2 = new List<T>(objects);
		ShowObjectsRecursive(cop, objects2, 0, callback);
		if (cop != null)
		{
			cop.Battle.PhaseController.PlayerPhase.VisibleDuringTurn.AddRange(objects);
		}
	}

	/// <summary>
	/// Each step skips objects within 15 × zoom units (30 at zoom 2) of an already shown position,
	/// flies to the next, records it on arrival, shows its tutorial, waits 1 s for a leader or 0.5
	/// s otherwise, and recurses with index + 1. Snow stops at the first shown object and resumes
	/// at the end. A skipped bomb still triggers a callout.
	/// </summary>
	private void ShowObjectsRecursive<T>(Cop cop, List<T> objects, int index, Action callback) where T : TacticsObject
	{
		if (objects == null || objects.Count == 0)
		{
			Snow.Speed = 1f;
			callback();
			return;
		}
		bool nearFocus = true;
		while (index < objects.Count && nearFocus)
		{
			nearFocus = false;
			foreach (Vector3 focusPosition in focusPositions)
			{
				if (Vector3.Distance(objects[index].transform.position, focusPosition) < MaxDistanceBetweenObjects * zoom)
				{
					if (objects[index] is TacticsBomb)
					{
						TacticsCallOuts.BombSpotted(cop);
					}
					nearFocus = true;
					index++;
					break;
				}
			}
		}
		// focusPositions starts empty, so index 0 is never skipped and only the first call sees
		// this true.
		bool isFirstObject = index == 0;
		if (index >= objects.Count)
		{
			// With a cop, the final callback fires when the camera reaches the cop; without one,
			// it fires immediately.
			Snow.Speed = 1f;
			if ((UnityEngine.Object)cop != (UnityEngine.Object)null)
			{
				SetTarget(cop.transform, -battle.TacticsUI.RadialMenu.CenterOffset, autoReset: true, callback, 0.1f);
			}
			else
			{
				ResetTarget();
				callback();
			}
			return;
		}
		if (isFirstObject)
		{
			if (objects[index] is Enemy enemy && !enemy.IsLeader && !enemy.IsStrong)
			{
				TacticsCallOuts.EnemySpotted(cop);
			}
			if (objects[index] is TacticsBomb)
			{
				TacticsCallOuts.BombSpotted(cop);
			}
			SoundEffectManager.PlaySound3D("TacticsenEnemyDiscovered", base.transform.position, 10f, oneShotOnly: true);
			Snow.Speed = 0f;
		}
		VibrationManager.PlayVibration(VibrationTypes.SmallHit);
		// autoReset is false, so the camera keeps following this object until the next SetTarget
		// replaces it. index is not changed after this point, so the captured value is stable in
		// the callbacks.
		SetTarget(objects[index].transform, -battle.TacticsUI.RadialMenu.CenterOffset, autoReset: false, delegate
		{
			focusPositions.Add(objects[index].transform.position);
			if (objects[index] is Enemy enemy2 && enemy2.IsLeader)
			{
				ShowDiscoveredObjectTutorial(objects[index], delegate
				{
					CoroutineScheduler.Invoke(delegate
					{
						ShowObjectsRecursive(cop, objects, index + 1, callback);
					}, 1f);
				});
			}
			else
			{
				ShowDiscoveredObjectTutorial(objects[index], delegate
				{
					CoroutineScheduler.Invoke(delegate
					{
						ShowObjectsRecursive(cop, objects, index + 1, callback);
					}, 0.5f);
				});
			}
		}, 0.2f);
	}

	/// <summary>
	/// Non-enemies and horde mode skip straight to the callback. Leaders and strong enemies get a
	/// callout, and on first sight a tutorial whose flag is saved before the callback runs.
	/// callback may be null.
	/// </summary>
	public static void ShowDiscoveredObjectTutorial(TacticsObject obj, Action callback)
	{
		if (!(obj is Enemy enemy) || enemy.Battle.Mission.IsHordeMode)
		{
			callback?.Invoke();
			return;
		}
		if (enemy.IsLeader)
		{
			TacticsCallOuts.BossSpotted(enemy.Battle.PhaseController.PlayerPhase.GetCalloutCop());
		}
		else if (enemy.IsStrong)
		{
			TacticsCallOuts.HeavySpotted(enemy.Battle.PhaseController.PlayerPhase.GetCalloutCop());
		}
		if (enemy.IsLeader && !GameSettings.Current.Tutorial.LeaderEnemyTutorial)
		{
			BaseWindowSingleton<TutorialWithIconWindow>.Instance.ShowSingle("", "Tutorial_Boss", "CrownIcon", delegate
			{
				GameSettings.Current.Tutorial.LeaderEnemyTutorial = true;
				GameSettings.Current.Save();
				callback?.Invoke();
			});
		}
		else if (enemy.IsStrong && !GameSettings.Current.Tutorial.StrongEnemyTutorial)
		{
			BaseWindowSingleton<TutorialMessageWindow>.Instance.ShowSimpleMessage(TextDatabase.Localize("Tutorial_StrongCriminals"), delegate
			{
				GameSettings.Current.Tutorial.StrongEnemyTutorial = true;
				GameSettings.Current.Save();
				callback?.Invoke();
			});
		}
		else
		{
			callback?.Invoke();
		}
	}
}
