/*
 * Draws a name plate with status icons over a battle object and animates it open and closed.
 * Initialize fills the content, positions the plate and starts it from zero width and full
 * transparency. Update then follows the object each frame and rebuilds the icons only when a
 * cached turn counter or the arrest state changes. Hide only clears a flag: the plate shrinks and
 * fades, and once fully closed it deactivates itself and returns to the manager for reuse.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnitOverlayInfo : MonoBehaviour
{
	[SerializeField]
	private RectTransform RectTransform;
	[SerializeField]
	private CanvasGroup CanvasGroup;
	[SerializeField]
	private RectTransform ItemsList;
	[SerializeField]
	private TextMeshProUGUI Name;
	[SerializeField]
	private Image NameBackground;
	[SerializeField]
	private Color CopColor;
	[SerializeField]
	private Color EnemyColor;
	[SerializeField]
	private GameObject BloodlossGroup;
	[SerializeField]
	private Image BloodlossRing;
	[SerializeField]
	private GameObject StunGroup;
	[SerializeField]
	private Image StunRing;
	[SerializeField]
	private GameObject FreezeGroup;
	[SerializeField]
	private Image FreezeRing;
	[SerializeField]
	private GameObject InjuredLeg;
	[SerializeField]
	private GameObject InjuredHand;
	[SerializeField]
	private GameObject InjuredTorso;
	[SerializeField]
	private GameObject Arrested;
	[SerializeField]
	private Sprite[] Rings;
	private UnitOverlayInfoManager manager;
	private TacticsUnit unit;
	private bool isShowing;
	private int bloodloss;
	private int stuns;
	private int freeze;
	private bool arrested;
	/// <summary>
	/// Heights of a plate with icons and of a name-only plate; SetSize uses the same values as
	/// literals.
	/// </summary>
	private const int fullHeight = 108;
	private const int nameOnlyHeight = 23;
	/// <summary>
	/// Open progress, from 0 (closed) to 1 (open).
	/// </summary>
	private float state;
	/// <summary>
	/// At these per-second rates, opening takes 0.5 s and closing 0.25 s.
	/// </summary>
	private const float enterSpeed = 2f;
	private const float exitSpeed = 4f;
	public TacticsObject Obj { get; private set; }
	public void Initialize(TacticsObject obj, UnitOverlayInfoManager manager)
	{
		Obj = obj;
		// Null for objects that are not TacticsUnit, which show only their name.
		unit = obj as TacticsUnit;
		this.manager = manager;
		gameObject.SetActive(true);
		UpdateInfo();
		RectTransform.anchoredPosition = manager.GetOverlayPosition(Obj.transform.position);
		SetSize(0f);
		CanvasGroup.alpha = 0f;
		state = 0f;
		isShowing = true;
	}
	public void Hide()
	{
		isShowing = false;
	}
	private void UpdateInfo()
	{
		Name.text = Obj.Name;
		if (Obj is Enemy)
		{
			NameBackground.color = EnemyColor;
		}
		else
		{
			NameBackground.color = CopColor;
		}
		// Non-units, units in the safe zone and dead units show no status icons.
		if (unit == null || unit.IsInSafeZone || unit.IsDead)
		{
			BloodlossGroup.SetActive(false);
			InjuredHand.SetActive(false);
			InjuredLeg.SetActive(false);
			InjuredTorso.SetActive(false);
			StunGroup.SetActive(false);
			Arrested.SetActive(false);
			FreezeGroup.SetActive(false);
			return;
		}
		// Cached so Update can detect a change without rebuilding every frame.
		bloodloss = unit.BloodlossTurnsTillDeath;
		stuns = unit.RemainingStunnedTurns;
		freeze = unit.RemainingFreezeTurns;
		bool isBleeding = unit.BloodlossTurnsTillDeath > 0;
		BloodlossGroup.gameObject.SetActive(isBleeding);
		BloodlossRing.gameObject.SetActive(isBleeding);
		if (isBleeding)
		{
			// The sprite follows the total duration and the fill follows the turns left: 2 of 4
			// turns uses Rings[3] with a fill of 0.5. Stun and freeze follow the same pattern.
			BloodlossRing.sprite = Rings[unit.BloodlossTurns - 1];
			BloodlossRing.fillAmount = (float)unit.BloodlossTurnsTillDeath / (float)unit.BloodlossTurns;
		}
		InjuredHand.SetActive(unit.Injury == InjuryBodyParts.Hand);
		InjuredLeg.SetActive(unit.Injury == InjuryBodyParts.Leg);
		InjuredTorso.SetActive(unit.Injury == InjuryBodyParts.Torso);
		bool isStunned = unit.RemainingStunnedTurns > 0;
		StunGroup.SetActive(isStunned);
		StunRing.gameObject.SetActive(isStunned);
		if (isStunned)
		{
			StunRing.sprite = Rings[unit.StunnedTurns - 1];
			StunRing.fillAmount = (float)unit.RemainingStunnedTurns / (float)unit.StunnedTurns;
		}
		bool isFrozen = unit.RemainingFreezeTurns > 0;
		FreezeGroup.SetActive(isFrozen);
		FreezeRing.gameObject.SetActive(isFrozen);
		if (isFrozen)
		{
			FreezeRing.sprite = Rings[unit.FreezeTurns - 1];
			FreezeRing.fillAmount = (float)unit.RemainingFreezeTurns / (float)unit.FreezeTurns;
		}
		Enemy enemy = Obj as Enemy;
		arrested = enemy != null && enemy.IsArrested;
		Arrested.SetActive(arrested);
	}
	private void SetSize(float width)
	{
		// The manager decides whether the unit gets the taller plate with icons.
		if (unit != null && manager.UnitCanHaveOverlayIcons(unit))
		{
			RectTransform.sizeDelta = new Vector2(width, 108f);
		}
		else
		{
			RectTransform.sizeDelta = new Vector2(width, 23f);
		}
	}
	private void Update()
	{
		UpdateVisibility();
		RectTransform.anchoredPosition = manager.GetOverlayPosition(Obj.transform.position);
		// Only units are checked, so the icons of a non-unit object are built once in Initialize.
		if (unit != null && (unit.BloodlossTurnsTillDeath != bloodloss || unit.RemainingStunnedTurns != stuns || unit.RemainingFreezeTurns != freeze || arrested != (unit is Enemy enemy && enemy.IsArrested)))
		{
			UpdateInfo();
		}
	}
	private void UpdateVisibility()
	{
		if (isShowing)
		{
			// Fully open, so the size is not recomputed while the plate stays open.
			if (state == 1f)
			{
				return;
			}
			state = Mathf.Clamp01(state + Time.deltaTime * 2f);
		}
		else
		{
			// Fully closed after Hide, so the plate deactivates and is pooled.
			if (state == 0f)
			{
				gameObject.SetActive(false);
				manager.ReuseOveraly(this);
				return;
			}
			state = Mathf.Clamp01(state - Time.deltaTime * 4f);
		}
		float itemsWidth = ItemsList.sizeDelta.x;
		// The width target is the wider of the icon list and the name plus 20 of padding.
		float nameWidth = Name.preferredWidth + 20f;
		float progress = Mathf.SmoothStep(0f, 1f, state);
		// Width reaches its full value at progress 0.5, while alpha only rises from 0.5 to 1, so
		// the plate grows first and then its content fades in. Example: progress 0.25 gives half
		// width and alpha 0, and progress 0.75 gives full width and alpha 0.5.
		SetSize(Mathf.Clamp01(progress * 2f) * Mathf.Max(itemsWidth, nameWidth));
		float alpha = Mathf.Clamp01((progress - 0.5f) * 2f);
		CanvasGroup.alpha = alpha;
		Name.alpha = alpha;
	}
}
