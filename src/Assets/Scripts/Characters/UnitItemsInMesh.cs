/*
 * Toggles the objects a unit carries or wears: weapons in hand and on the back, hat, helmet, hair
 * and beard meshes. It also keeps the unit's Animator parameters in step with the weapon shown.
 * HandItems is indexed by the ItemsInHand value cast to int, so Reset fills it in enum order and
 * SaveState and LoadFromSavedState walk the same 0–13 range. SetWeapons needs Initialize to have
 * run first, because it ends by calling the stored CharacterAnimation. While a helmet drop plays,
 * LateUpdate copies the unit's animation time onto the separate helmet animator every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class UnitItemsInMesh : MonoBehaviour
{
  [SerializeField]
  private Animator Animator;

  [SerializeField]
  private GameObject[] HandItems;

  [SerializeField]
  private GameObject HatItem;

  [SerializeField]
  public TacticsHelmetMesh Helmet;

  [SerializeField]
  public Animator HelmetAnimation;

  [SerializeField]
  private Vector3 RevolverParticlePosition;

  [SerializeField]
  private Vector3 RevolverParticleRotation;

  [SerializeField]
  private Vector3 RifleParticlePosition;

  [SerializeField]
  private Vector3 RifleParticleRotation;

  [SerializeField]
  private Vector3 ShotgunParticlePosition;

  [SerializeField]
  private Vector3 ShotgunParticleRotation;

  /// <summary>
  /// Height offset added to the straight-line grenade path, sampled at normalized flight time t.
  /// </summary>
  [SerializeField]
  private AnimationCurve GrenadeMovement;

  /// <summary>
  /// Set by Reset when no beard meshes are found; while true, SetFacialHair does nothing.
  /// </summary>
  [SerializeField]
  private bool IsFemale;

  /// <summary>
  /// Style id 1 maps to index 0, so id 0 hides every style.
  /// </summary>
  [SerializeField]
  private List<SkinnedMeshRenderer> HairStyles = new List<SkinnedMeshRenderer>();

  [SerializeField]
  private List<SkinnedMeshRenderer> FacialHairs = new List<SkinnedMeshRenderer>();

  private CharacterAnimation characterAnimation;

  private int currentHairStyle;

  private int currentFacialHair;

  private bool isUsingRifle;

  /// <summary>
  /// True from StartDropHelmet until EndDropHelmet; while set, LateUpdate keeps the helmet animator
  /// synced.
  /// </summary>
  private bool droppingHelmet;

  private const float grenadeSpeed = 10f;

  public WeaponTypes SmallWeapon { get; set; }

  public WeaponTypes BigWeapon { get; set; }

  /// <summary>
  /// Returns null for items the model lacks, so callers check for null before use.
  /// </summary>
  public GameObject this[ItemsInHand item] => HandItems[(int)item];

  public WeaponTypes WeaponInHand { get; private set; }

  public bool HasItemInHand(ItemsInHand item) => HandItems[(int)item] != null;

  public void Initialize(CharacterAnimation characterAnimation) =>
    this.characterAnimation = characterAnimation;

  /// <summary>
  /// Only items that have an object are recorded, in enum order, so the list has no fixed slot per
  /// item. LoadFromSavedState matches entries back by walking the same present items.
  /// </summary>
  public void SaveState(TacticsUnitState unitState)
  {
    unitState.ItemsInHand.Clear();

    for (int i = 0; i <= 13; i++)
    {
      ItemsInHand item = (ItemsInHand)i;

      if (HasItemInHand(item))
        unitState.ItemsInHand.Add(GetItemActive(item));
    }
  }

  /// <summary>
  /// j advances only on present items, so a shorter saved list leaves the rest unchanged. Example:
  /// with items 2 and 5 present and a saved list of [true, false], item 2 is shown and item 5 is
  /// hidden.
  /// </summary>
  public void LoadFromSavedState(TacticsUnitState unitState)
  {
    int j = 0;

    for (int i = 0; i <= 13; i++)
    {
      ItemsInHand item = (ItemsInHand)i;

      if (HasItemInHand(item) && j < unitState.ItemsInHand.Count)
      {
        SetItemActive(item, unitState.ItemsInHand[j]);
        j++;
      }
    }
  }

  /// <summary>
  /// None and BoxInHand are ignored here, so the box can't be toggled through this method.
  /// </summary>
  public void SetItemActive(ItemsInHand item, bool value)
  {
    if (item == ItemsInHand.None || item == ItemsInHand.BoxInHand)
      return;

    GameObject obj = this[item];

    if (obj != null)
      obj.SetActive(value);
  }

  /// <summary>
  /// A box is always reported as active and None as inactive, without looking at any object.
  /// </summary>
  public bool GetItemActive(ItemsInHand item)
  {
    if (item == ItemsInHand.None)
      return false;

    if (item == ItemsInHand.BoxInHand)
      return true;

    GameObject obj = this[item];

    return obj != null && obj.activeSelf;
  }

  /// <summary>
  /// Hides every gun first, then shows the chosen one. The back slot shows BigWeapon only when the
  /// hand holds a small weapon or nothing; for example, with BigWeapon Rifle and a Revolver in
  /// hand, both RifleBack and Revolver are shown. The reset block leaves the Taser alone, so each
  /// case sets it explicitly.
  /// </summary>
  public void SetWeapons(WeaponTypes weaponInHand)
  {
    SetItemActive(ItemsInHand.Rifle, false);
    SetItemActive(ItemsInHand.RifleBack, false);
    SetItemActive(ItemsInHand.Shotgun, false);
    SetItemActive(ItemsInHand.ShotgunBack, false);
    SetItemActive(ItemsInHand.Revolver, false);
    SetItemActive(ItemsInHand.Glock, false);

    switch (weaponInHand)
    {
      case WeaponTypes.EmptyHanded:
        Animator.SetFloat((int) MecanimParameters.EmptyHanded, 1f);
        SetItemActive(ItemsInHand.RifleBack, BigWeapon == WeaponTypes.Rifle);
        SetItemActive(ItemsInHand.ShotgunBack, BigWeapon == WeaponTypes.Shotgun);
        SetItemActive(ItemsInHand.Taser, false);
        break;
      case WeaponTypes.Revolver:
        Animator.SetFloat((int) MecanimParameters.EmptyHanded, 0f);
        SetItemActive(ItemsInHand.RifleBack, BigWeapon == WeaponTypes.Rifle);
        SetItemActive(ItemsInHand.ShotgunBack, BigWeapon == WeaponTypes.Shotgun);
        SetItemActive(ItemsInHand.Revolver, true);
        SetItemActive(ItemsInHand.Taser, false);
        break;
      case WeaponTypes.Glock:
        Animator.SetFloat((int) MecanimParameters.EmptyHanded, 0f);
        SetItemActive(ItemsInHand.RifleBack, BigWeapon == WeaponTypes.Rifle);
        SetItemActive(ItemsInHand.ShotgunBack, BigWeapon == WeaponTypes.Shotgun);
        SetItemActive(ItemsInHand.Glock, true);
        SetItemActive(ItemsInHand.Taser, false);
        break;
      case WeaponTypes.Rifle:
        Animator.SetFloat((int) MecanimParameters.EmptyHanded, 0f);
        SetItemActive(ItemsInHand.Rifle, true);
        SetItemActive(ItemsInHand.Taser, false);
        break;
      case WeaponTypes.Shotgun:
        Animator.SetFloat((int) MecanimParameters.EmptyHanded, 0f);
        SetItemActive(ItemsInHand.Shotgun, true);
        SetItemActive(ItemsInHand.Taser, false);
        break;
      case WeaponTypes.Taser:
        Animator.SetFloat((int) MecanimParameters.EmptyHanded, 0f);
        SetItemActive(ItemsInHand.RifleBack, BigWeapon == WeaponTypes.Rifle);
        SetItemActive(ItemsInHand.ShotgunBack, BigWeapon == WeaponTypes.Shotgun);
        SetItemActive(ItemsInHand.Glock, false);
        SetItemActive(ItemsInHand.Revolver, false);
        SetItemActive(ItemsInHand.Taser, true);
        break;
      default:
        // Throws before WeaponInHand or the animator change, so the previous state is kept apart
        // from the hidden guns.
        throw new Exception($"Invalid weapon type: {weaponInHand}");
    }

    // The animator's Weapon index and the animation layer are refreshed only after a valid case.
    WeaponInHand = weaponInHand;
    Animator.SetInteger((int) MecanimParameters.Weapon, weaponInHand.GetAnimationIndex());
    characterAnimation.UpdateCurrentAnimationLayer();
  }

  /// <summary>
  /// id is 1-based, and any id outside 1..Count hides all styles; for example, id 2 shows
  /// HairStyles[1] only.
  /// </summary>
  public void SetHairStyle(int id)
  {
    this.currentHairStyle = id;

    for (int i = 0; i < HairStyles.Count; i++)
      HairStyles[i].gameObject.SetActive(i == id - 1);
  }

  public void SetFacialHair(int id)
  {
    if (IsFemale)
      return;

    this.currentFacialHair = id;

    for (int i = 0; i < FacialHairs.Count; i++)
      FacialHairs[i].gameObject.SetActive(i == id - 1);
  }

  /// <summary>
  /// The helmet and the hat are mutually exclusive, so showing one hides the other.
  /// </summary>
  public void ShowHelmet()
  {
    Helmet.gameObject.SetActive(true);
    Helmet.Restore();
    HatItem.SetActive(false);
  }

  public void RemoveHelmet()
  {
    Helmet.gameObject.SetActive(false);
    HatItem.SetActive(false);
  }

  public void ShowHat()
  {
    Helmet.gameObject.SetActive(false);
    HatItem.SetActive(true);
  }

  public bool IsUsingRifle
  {
    get => isUsingRifle;
    set
    {
      isUsingRifle = value;
      // Layer 3 is switched fully on or off with the rifle state, and the rifle in hand is shown
      // to match if it exists.
      Animator.SetLayerWeight(3, IsUsingRifle ? 1 : 0);

      if (this[ItemsInHand.Rifle] != null)
        this[ItemsInHand.Rifle].SetActive(IsUsingRifle);
    }
  }

  /// <summary>
  /// The static helmet stays visible with broken glass while the animated copy's first child is
  /// hidden until SwitchToAnimatedHelmet swaps them. Syncing at once makes the helmet's first frame
  /// match the unit's.
  /// </summary>
  public void StartDropHelmet()
  {
    Helmet.gameObject.SetActive(true);
    Helmet.BreakGlass();
    HelmetAnimation.gameObject.SetActive(true);
    HelmetAnimation.transform.GetChild(0).gameObject.SetActive(false);
    droppingHelmet = true;
    SyncHelmetDropAnimation();
  }

  public void SwitchToAnimatedHelmet()
  {
    Helmet.gameObject.SetActive(false);
    HelmetAnimation.transform.GetChild(0).gameObject.SetActive(true);
  }

  public void EndDropHelmet()
  {
    // The flag is cleared first so LateUpdate stops syncing before the animated helmet is hidden.
    droppingHelmet = false;
    HelmetAnimation.gameObject.SetActive(false);
    Helmet.Restore();
  }

  public void PlayGunshotParticle()
  {
    // Glock shares the revolver particle; Taser or empty hands throw, so callers must only fire
    // with a gun shown.
    switch (WeaponInHand)
    {
      case WeaponTypes.Revolver:
      case WeaponTypes.Glock:
        PlayCurrentWeaponParticle(CharacterEffectManager.RevolverParticle, RevolverParticlePosition, RevolverParticleRotation);
        break;
      case WeaponTypes.Rifle:
        PlayCurrentWeaponParticle(CharacterEffectManager.RifleParticle, RifleParticlePosition, RifleParticleRotation);
        break;
      case WeaponTypes.Shotgun:
        PlayCurrentWeaponParticle(CharacterEffectManager.ShotgunParticle, ShotgunParticlePosition, ShotgunParticleRotation);
        break;
      default:
        throw new Exception($"Invalid weapon is set to hand: {WeaponInHand}");
    }
  }

  /// <summary>
  /// Reparents the shared particle under this unit's WeaponParticlesRootTransform, or detaches it
  /// if that component is missing, then applies the stored local offset. Rotation is reset to
  /// identity before Rotate so the stored Euler angles apply absolutely instead of adding to the
  /// last shot's rotation.
  /// </summary>
  private void PlayCurrentWeaponParticle(GameObject gunshotParticle, Vector3 gunshotPosition, Vector3 gunshotRotation)
  {
    CharacterEffectManager component = GetComponent<CharacterEffectManager>();
    gunshotParticle.transform.parent = (UnityEngine.Object) component != (UnityEngine.Object) null ? component.WeaponParticlesRootTransform : null;
    gunshotParticle.transform.localPosition = gunshotPosition;
    gunshotParticle.transform.localRotation = Quaternion.identity;
    gunshotParticle.transform.Rotate(gunshotRotation);
    gunshotParticle.gameObject.SetActive(true);
    gunshotParticle.GetComponent<ParticleSystem>().Play();
  }

  /// <summary>
  /// Hides the grenade in hand (HandItems[6]) and flies a copy at a constant horizontal speed.
  /// Duration is horizontal distance divided by 10; for example, 15 units takes 1.5 s. A target
  /// straight below gives a duration of 0, so the copy stays at the hand.
  /// </summary>
  public IEnumerator ThrowGrenadeCoroutine(Vector3 targetPos, bool doEffects, Action callback)
  {
    GameObject model = HandItems[6];
    model.SetActive(false);
    Vector3 startPos = model.transform.position;
    GameObject grenade = Instantiate(model, startPos, model.transform.rotation);
    grenade.SetActive(true);
    Vector2 xz = new Vector2(startPos.x, startPos.z);
    Vector2 end = new Vector2(targetPos.x, targetPos.z);
    float distance = Vector2.Distance(xz, end);
    float duration = distance / grenadeSpeed;
    float time = 0;

    while (time < duration)
    {
      yield return null;
      time += Time.deltaTime;
      float t = time / duration;
      // Vector3.Lerp clamps t, so an overshooting last frame still ends at the target
      // horizontally.
      Vector3 p = Vector3.Lerp(startPos, targetPos, t);
      p.y += GrenadeMovement.Evaluate(t);
      grenade.transform.position = p;
    }

    grenade.transform.rotation = Quaternion.identity;

    if (doEffects && CharacterEffectManager.GrenadeExplosionEffect != null)
    {
      // The shared explosion effect rides on the grenade copy with a fixed upward-facing rotation.
      CharacterEffectManager.GrenadeExplosionEffect.transform.parent = grenade.transform;
      CharacterEffectManager.GrenadeExplosionEffect.transform.localPosition = Vector3.zero;
      CharacterEffectManager.GrenadeExplosionEffect.transform.rotation = Quaternion.Euler(-90, 0, 0);
      CharacterEffectManager.GrenadeExplosionEffect.SetActive(true);
      SoundEffectManager.PlaySound3D("TacticsGrenade", grenade.transform.position, 20f, true);
    }

    // The callback runs as soon as the grenade lands, before the 2 s wait.
    callback();
    yield return new WaitForSeconds(2f);

    // The effect is detached before Destroy so it isn't destroyed with the grenade copy it was
    // parented to.
    if (CharacterEffectManager.GrenadeExplosionEffect != null)
      CharacterEffectManager.GrenadeExplosionEffect.transform.parent = null;

    Destroy(grenade);
  }

  /// <summary>
  /// Unity's editor calls Reset when the component is added, and the context menu runs it too. It
  /// finds children named after each ItemsInHand value; slots 11 and 12 are then looked up by their
  /// back-slot names.
  /// </summary>
  [ContextMenu("Setup")]
  public void Reset()
  {
    Animator = GetComponent<Animator>();
    HandItems = new GameObject[14];

    for (int i = 0; i <= 13; i++)
      HandItems[i] = transform.FindChildRecursive(((ItemsInHand) i).ToString())?.gameObject;

    HandItems[11] = transform.FindChildRecursive("rifle_back")?.gameObject;
    HandItems[12] = transform.FindChildRecursive("shotgun_back")?.gameObject;
    HatItem = transform.FindChildRecursive("cop_hat")?.gameObject;

    if (HatItem == null)
      HatItem = transform.FindChildRecursive("ladycop_hat")?.gameObject;

    Helmet = gameObject.GetComponentInChildren<TacticsHelmetMesh>();

    Transform helmetAnimation = transform.FindChildRecursive("helmet_animation");

    if (helmetAnimation != null)
      HelmetAnimation = helmetAnimation.GetComponent<Animator>();

    HairStyles.Clear();

    // For each version, the ladycop mesh wins and the cop mesh is tried only if it is absent.
    for (int i = 1; i <= 3; i++)
    {
      var hairModel = transform.FindChildRecursive($"ladycop_hairstyle_v{i}");

      if (hairModel != null)
      {
        HairStyles.Add(hairModel.GetComponent<SkinnedMeshRenderer>());
        continue;
      }

      hairModel = transform.FindChildRecursive($"cop_hairstyle_v{i}");

      if (hairModel != null)
        HairStyles.Add(hairModel.GetComponent<SkinnedMeshRenderer>());
    }

    FacialHairs.Clear();

    for (int i = 1; i <= 2; i++)
    {
      var hairModel = transform.FindChildRecursive($"cop_beard_v{i}");

      if (hairModel != null)
        FacialHairs.Add(hairModel.GetComponent<SkinnedMeshRenderer>());
    }

    // A model with no beard meshes is treated as female.
    IsFemale = (FacialHairs.Count == 0);
  }

  /// <summary>
  /// Copies the local transforms of marker children into the serialized particle fields; a missing
  /// marker leaves the old values.
  /// </summary>
  [ContextMenu("Set Position And Rotation Of Weapon Particles")]
  public void ExtractPositionAndRotation()
  {
    var revolverParticle = transform.FindChildRecursive("RevolverParticle");

    if (revolverParticle != null)
    {
      RevolverParticlePosition = revolverParticle.localPosition;
      RevolverParticleRotation = revolverParticle.localEulerAngles;
    }

    var rifleParticle = transform.FindChildRecursive("RifleParticle");

    if (rifleParticle != null)
    {
      RifleParticlePosition = rifleParticle.localPosition;
      RifleParticleRotation = rifleParticle.localEulerAngles;
    }

    var shotgunParticle = transform.FindChildRecursive("ShotgunParticle");

    if (shotgunParticle != null)
    {
      ShotgunParticlePosition = shotgunParticle.localPosition;
      ShotgunParticleRotation = shotgunParticle.localEulerAngles;
    }
  }

  private void LateUpdate()
  {
    if (droppingHelmet)
      SyncHelmetDropAnimation();
  }

  /// <summary>
  /// Acts only while the unit's base layer is in a state tagged DropHelmet. It plays the helmet's
  /// matching state at the same normalized time so both animations stay in step.
  /// </summary>
  private void SyncHelmetDropAnimation()
  {
    AnimatorStateInfo stateInfo = Animator.GetCurrentAnimatorStateInfo(0);

    if (stateInfo.tagHash == (int) MecanimParameters.DropHelmet)
      HelmetAnimation.Play((int) MecanimParameters.DropHelmet, 0, stateInfo.normalizedTime);
  }
}
