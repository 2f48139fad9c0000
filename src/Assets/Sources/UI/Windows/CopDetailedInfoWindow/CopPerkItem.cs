/*
 * Shows one skill's icon, sets the animator's Active flag, and shows or hides the perk tooltip on
 * hover. Initialize must run before hovering, since the tooltip reads the stored skill.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CopPerkItem : RingCursorInteractible, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
    [SerializeField]
    private Animator Animator;

    [SerializeField]
    private Image Icon;

    private TacticsSkills skill;

    private static readonly int ActiveHash = Animator.StringToHash("Active");

    public void Initialize(TacticsSkills skill, bool active)
    {
        this.skill = skill;
        // The icon comes from the action the skill maps to, not from the skill itself.
        Icon.sprite = TacticsDatabase.GetActionIcon(skill.GetAction());
        Animator.SetBool(ActiveHash, active);
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        ShowTooltipInternal();
    }

    private void ShowTooltipInternal()
    {
        // Nothing happens when no tooltip instance exists.
        if (ItemToolTip.Instance != null)
        {
            ItemToolTip.Instance.ShowPerk(base.transform, skill);
        }
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        HideTooltipInternal();
    }

    private void HideTooltipInternal()
    {
        if (ItemToolTip.Instance != null)
        {
            // Hide receives this transform, matching the transform passed when the tooltip was
            // shown.
            ItemToolTip.Instance.Hide(base.transform);
        }
    }
}
