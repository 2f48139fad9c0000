/*
 * Shows one tactics skill as a tinted action icon and drives the shared item tooltip for it.
 * Initialize stores the skill and an enabled flag and sets the icon. Pointer hover and UI
 * selection both show the tooltip, and pointer exit and deselection both hide it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BottomPanelSkillItem : UIListItem, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
{
    [SerializeField] private Image Icon;
    
    private bool isEnabled;
    private TacticsSkills skill;

    /// <summary>
    /// Must run before any hover or selection, because the tooltip handlers read the stored skill
    /// and flag.
    /// </summary>
    public void Initialize(TacticsSkills skill, Color color, bool enabled)
    {
        this.skill = skill;
        isEnabled = enabled;
        Icon.sprite = TacticsDatabase.GetActionIcon(skill.GetAction());
        Icon.color = color;
    }
    
    protected override void Reset()
    {
        base.Reset();
        // Assumes the Image sits on the same GameObject as this component.
        Icon = GetComponent<Image>();
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        ShowTooltipInternal();
    }

    void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
    {
        HideTooltipInternal();
    }

    void ISelectHandler.OnSelect(BaseEventData eventData)
    {
        ShowTooltipInternal();
    }

    void IDeselectHandler.OnDeselect(BaseEventData eventData)
    {
        HideTooltipInternal();
    }

    private void ShowTooltipInternal()
    {
        // Disabled skills never open a tooltip, and a missing tooltip singleton is skipped
        // silently.
        if (isEnabled && ItemToolTip.Instance != null)
        {
            ItemToolTip.Instance.ShowPerk(transform, skill, new Vector2(-100, 100));
        }
    }

    private void HideTooltipInternal()
    {
        // Hiding does not check isEnabled, so leaving or deselecting a disabled skill still asks
        // the tooltip to hide for this transform.
        if (ItemToolTip.Instance != null)
        {
            ItemToolTip.Instance.Hide(transform);
        }
    }

}
