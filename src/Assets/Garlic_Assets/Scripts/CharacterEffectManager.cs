/*
 * Positions and animates combat effects for a character: a taser wire that stretches from this
 * unit to its target and a shock effect on the unit that is hit. It also loads the weapon particle
 * and grenade explosion objects. CreateEffects loads each prefab from the shared tactics bundle
 * and keeps one instance in a static field, so it must finish before any unit uses them, and every
 * unit then moves those same instances around. SetTarget must come before ShootTaserWire, which
 * starts the effect that UpdateTaserEffect drives each LateUpdate until the wire fades out and
 * hides.
 */
using System.Collections;
using UnityEngine;

public class CharacterEffectManager : MonoBehaviour {
	/// <summary>
	/// Scene-wide single instances created by CreateEffects; they are null until it has finished
	/// and are shared by every CharacterEffectManager.
	/// </summary>
	public static GameObject TaserShockEffect = null;
	public static GameObject GrenadeExplosionEffect = null;
	public static GameObject RevolverParticle = null;
	public static GameObject RifleParticle = null;
	public static GameObject ShotgunParticle = null;
	public static GameObject TaserWire = null;

	private static string TaserShockEffectPrefabName = "TaserShockEffect";
	private static string TaserWirePrefabName = "TaserWire";
	private static string GrenadeExplosionPrefabName = "GrenadeExplosion";
	private static string RevolverParticlePrefabName = "RevolverParticle";
	private static string RifleParticlePrefabName = "RifleParticle";
	private static string ShotgunParticlePrefabName = "ShotgunParticle";

	[SerializeField]
	Transform TaserWireRootTransform;

	[SerializeField]
	Transform TaserShockEffectRootTransform;

	[SerializeField]
	public Transform WeaponParticlesRootTransform;

	/// <summary>
	/// Local pose of the wire under TaserWireRootTransform, captured by Reset from a child named
	/// TaserWire and restored on every shot because the shared wire is reparented from unit to
	/// unit.
	/// </summary>
	[SerializeField]
	Vector3 TaserWirePosition;

	[SerializeField]
	Vector3 TaserWireRotation;

	TacticsObject target;

	/// <summary>
	/// Copied once from the wire renderer's shared material and then shared by all managers;
	/// WireDeformationId stays -1 until the shader property id is looked up.
	/// </summary>
	static Material taserWireMaterial;
	static int WireDeformationId = -1;

	bool doingTaserEffect = false;
	float taserTimer;
	/// <summary>
	/// TaserSpeed 10 brings the timer from 0 to 1 in about 0.1 s; TaserFadeSpeed 0.5 brings it back
	/// from 1 to 0 in about 2 s.
	/// </summary>
	const float TaserSpeed = 10;
	const float TaserFadeSpeed = 0.5f;
	const float TaserWireMaxDeformation = 1.5f;
	/// <summary>
	/// Set when the timer first reaches 1; it switches the timer from growing to fading and holds
	/// the wire at full length.
	/// </summary>
	bool taserWrieReachedTarget = false;

	/// <summary>
	/// Unity runs this when the component is added or reset in the editor; bones are found by name,
	/// and a child named gun is used when no Items child exists.
	/// </summary>
	public void Reset() {
		TaserWireRootTransform = transform.FindChildRecursive("Taser");
		var taserWireTransform = transform.FindChildRecursive("TaserWire");

		if (taserWireTransform != null) {
			TaserWirePosition = taserWireTransform.localPosition;
			TaserWireRotation = taserWireTransform.localEulerAngles;
		}

		TaserShockEffectRootTransform = transform.FindChildRecursive("Spine1");
		WeaponParticlesRootTransform = transform.FindChildRecursive("Items");

		if (WeaponParticlesRootTransform == null) {
			WeaponParticlesRootTransform = transform.FindChildRecursive("gun");
		}
	}

	public void SetTarget(TacticsObject target) {
		this.target = target;
	}

	/// <summary>
	/// Reparents the shared wire under this unit's taser bone with zero depth scale, so it has no
	/// visible length yet, and starts the timer. The material is reset to opaque and undeformed
	/// because the previous shot left it faded.
	/// </summary>
	public void ShootTaserWire() {
		SoundEffectManager.PlaySound3D("TacticsTaser", transform.position, TaserSpeed, loop: true);

		TaserWire.SetActive(true);
		TaserWire.transform.parent = TaserWireRootTransform;
		TaserWire.transform.localPosition = TaserWirePosition;
		TaserWire.transform.localRotation = Quaternion.identity;
		TaserWire.transform.Rotate(TaserWireRotation);
		TaserWire.transform.localScale = new Vector3(1, 1, 0);

		taserTimer = 0;
		doingTaserEffect = true;

		if (taserWireMaterial == null) {
			if (WireDeformationId == -1) {
				WireDeformationId = Shader.PropertyToID("_Deformation");
			}

			var renderer = TaserWire.GetComponent<Renderer>();
			taserWireMaterial = new Material(renderer.sharedMaterial);
			renderer.sharedMaterial = taserWireMaterial;
		}

		taserWireMaterial.color = Color.white;
		taserWireMaterial.SetFloat(WireDeformationId, 0);
		taserWrieReachedTarget = false;
	}

	/// <summary>
	/// Moves the single shared shock effect onto this unit's spine and turns it on; the attacker's
	/// UpdateTaserEffect calls this on the target's manager when the wire arrives.
	/// </summary>
	public void PlayTaserShockEffect() {
		TaserShockEffect.transform.parent = TaserShockEffectRootTransform;
		TaserShockEffect.transform.localPosition = Vector3.zero;
		TaserShockEffect.transform.rotation = Quaternion.identity;
		TaserShockEffect.SetActive(true);
	}

	/// <summary>
	/// Loads the prefabs one after another, each time first waiting for any other bundle loading to
	/// finish; each instance is created only after its own request completes.
	/// </summary>
	public static IEnumerator CreateEffects() {
		yield return GameAssetBundleManager.WaitWhileLoading();

		var taserPrefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, TaserShockEffectPrefabName);
		yield return taserPrefabRequest;

		TaserShockEffect = Instantiate(taserPrefabRequest.asset as GameObject);

		yield return GameAssetBundleManager.WaitWhileLoading();

		// Create the taser wire effect.
		var taserWirePrefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, TaserWirePrefabName);
		yield return taserWirePrefabRequest;

		TaserWire = Instantiate(taserWirePrefabRequest.asset as GameObject);

		yield return GameAssetBundleManager.WaitWhileLoading();

		// Create the grenade expension effect.
		var explosionPrefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, GrenadeExplosionPrefabName);
		yield return explosionPrefabRequest;

		GrenadeExplosionEffect = Instantiate(explosionPrefabRequest.asset as GameObject);

		yield return GameAssetBundleManager.WaitWhileLoading();

		// Create the gun particle effects for the revolver.
		var revolverPrefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, RevolverParticlePrefabName);
		yield return revolverPrefabRequest;

		RevolverParticle = Instantiate(revolverPrefabRequest.asset as GameObject);

		yield return GameAssetBundleManager.WaitWhileLoading();

		// Create the gun particle effects for the rifle.
		var riflePrefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, RifleParticlePrefabName);
		yield return riflePrefabRequest;

		RifleParticle = Instantiate(riflePrefabRequest.asset as GameObject);

		yield return GameAssetBundleManager.WaitWhileLoading();

		// Create the gun particle effects for the shotgun.
		var shotgunPrefabRequest = GameAssetBundleManager.LoadAsync<GameObject>(AssetCategory.TacticsShared, ShotgunParticlePrefabName);
		yield return shotgunPrefabRequest;

		ShotgunParticle = Instantiate(shotgunPrefabRequest.asset as GameObject);
	}

	void LateUpdate() {
		UpdateTaserEffect();
	}

	/// <summary>
	/// The timer grows until it clamps to 1, which triggers the shock on the target, then falls
	/// back to 0 while the wire fades.
	/// </summary>
	void UpdateTaserEffect() {
		if (!doingTaserEffect) {
			return;
		}

		// Without a target there is no end point, so the effect stops updating after logging.
		if (target == null) {
			Debug.LogError("No target is set before starting the taser wire effect.");
			doingTaserEffect = false;
			return;
		}

		if (taserWrieReachedTarget) {
			taserTimer = Mathf.Clamp01(taserTimer - Time.deltaTime * TaserFadeSpeed);
		} else {
			taserTimer = Mathf.Clamp01(taserTimer + Time.deltaTime * TaserSpeed);
		}

		var wireWorldPosition = TaserWire.transform.position;
		// The target is cast to TacticsUnit for its AimTarget and, further down, its
		// EffectManager.
		var targetWorldPosition = (target as TacticsUnit).AimTarget.position;

		// Don't take vertical changes into account
		targetWorldPosition.y = wireWorldPosition.y;

		var direction = targetWorldPosition - wireWorldPosition;
		var length = direction.magnitude;
		direction = direction / length;

		// Remove extra length form wire effect.
		length -= 0.1f;

		TaserWire.transform.rotation = Quaternion.LookRotation(direction);

		// While growing, depth scale is length times timer; e.g. a target 4 units away gives a
		// length of 3.9, so at timer 0.5 the Z scale is 1.95.
		var dist = taserWrieReachedTarget ? 1f : taserTimer;

		TaserWire.transform.localScale = new Vector3(1, 1, length * dist);

		// Clamp01 makes the timer land on exactly 1, so this exact comparison fires the shock
		// once.
		if (taserTimer == 1f && !taserWrieReachedTarget) {
			(target as TacticsUnit).EffectManager.PlayTaserShockEffect();
			taserWrieReachedTarget = true;
		}

		if (taserWrieReachedTarget) {
			if (taserTimer > 0.0f) {
				// Alpha stays 1 while the timer is above 0.5, then drops linearly as deformation
				// rises toward TaserWireMaxDeformation; e.g. timer 0.25 gives alpha 0.5 and
				// deformation 0.75.
				var factor = taserTimer > 0.5f ? 1f : taserTimer * 2;
				taserWireMaterial.color = new Color(1f, 1f, 1f, factor);
				taserWireMaterial.SetFloat(WireDeformationId, TaserWireMaxDeformation * (1f - factor));
			} else {
				// Fade finished: updates stop and the wire is hidden until the next shot.
				doingTaserEffect = false;
				TaserWire.SetActive(false);
			}
		}
	}
}
