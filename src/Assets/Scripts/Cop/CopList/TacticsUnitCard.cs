/*
 * Drives one unit card in the tactics unit list for a single Cop. It mirrors that cop's state each
 * frame: radio icon, selection highlight, dimming when the player cannot select it, pulsing action
 * points and injury state. Initialize must run before anything else, because every per-frame
 * method and both colour setters go through Cop.Battle. Clicks from the ListUIItem base pass
 * through TrySelectCard. That method either hands the card to the onClick callback or focuses the
 * camera on the cop and shows it in the bottom panel. The bottom panel's OtherCopToShow then feeds
 * back into UpdateSelection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TacticsUnitCard : ListUIItem
{
    [SerializeField] private EmployeeCard Card;


    [SerializeField] private Animator Animator;
    [SerializeField] private CanvasGroup CanvasGroup;

    [SerializeField] private Image[] ActionPoints;
    [SerializeField] private Graphic[] DynamicColorObjects;
    [SerializeField] private Graphic[] DynamicPaleColorObjects;
    [SerializeField] private Color NormalNamePanelColor = Color.white;
    [SerializeField] private Image NamePanel;
    [SerializeField] private GameObject RadioIcon;
    
    /// <summary>
    /// Callbacks supplied by the owner of the list; select and deselect are null-checked when
    /// invoked, but onClick is invoked directly and must be set.
    /// </summary>
    Action<TacticsUnitCard> onSelect;
    Action<TacticsUnitCard> onDeselect;
    Action<TacticsUnitCard> onClick;
    
    
    /// <summary>
    /// Hashed once so each Animator.SetBool call skips the string lookup.
    /// </summary>
    static int IsSelectedHash = Animator.StringToHash("IsSelected");
    
    public Cop Cop { get; private set; }
    
    

    /// <summary>
    /// Binds the card to a cop and stores the three list callbacks; the EmployeeCard component is
    /// left disabled after being filled with the cop's employee data.
    /// </summary>
    public void Initialize(Cop cop, Action<TacticsUnitCard> onSelect, Action<TacticsUnitCard> onDeselect, Action<TacticsUnitCard> onClick)
    {
        this.Cop = cop;
        Card.Initialize(cop.EmployeeData);
        
        this.onSelect = onSelect;
        this.onDeselect = onDeselect;
        this.onClick = onClick;

        Card.enabled = false;
    }

    /// <summary>
    /// Colour given to the name panel while the card shows as selected.
    /// </summary>
    Color targetColor;
    

    /// <summary>
    /// UpdateSelection repaints the name panel only when the selection state flips, so a new
    /// targetColor reaches the panel at the next flip rather than at once.
    /// </summary>
    public void SetDynamicColor(Color color)
    {
        targetColor = color;
        
        for (int i = 0; i < DynamicColorObjects.Length; i++)
        {
            DynamicColorObjects[i].color = color;
        }

        UpdateSelection();
    }

    public void SetDynamicPaleColor(Color color)
    {
        for (int i = 0; i < DynamicPaleColorObjects.Length; i++)
        {
            DynamicPaleColorObjects[i].color = color;
        }
        
        UpdateSelection();
    }

    /// <summary>
    /// Starts true so the first frame where the cop is not selectable drops the alpha to 0.5.
    /// </summary>
    bool couldBeSelected = true;

    /// <summary>
    /// Starts false, so a cop that is unselected on the first frame causes no Animator call.
    /// </summary>
    bool wasSelected;
    
    
    void Update()
    {
        // Skips every per-frame update until the cop belongs to a battle that has finished
        // initializing.
        if (Cop == null || Cop.Battle == null || !Cop.Battle.Initialized)
        {
            return;
        }

        RadioIcon.SetActive(Cop.CanWatchOtherCops);
        
        UpdateSelection();

        if (Cop.CanBeSelectedByPlayer != couldBeSelected)
        {
            couldBeSelected = Cop.CanBeSelectedByPlayer;
            CanvasGroup.alpha = couldBeSelected ? 1 : 0.5f;
        }

        UpdateActionPoints();

        CheckForInjury();
    }

    void UpdateSelection()
    {
        bool isSelected = Cop.IsSelected;

        // When the bottom panel shows some other cop, only that cop's card counts as selected,
        // overriding Cop.IsSelected.
        var otherCop = Cop.Battle.TacticsUI.BottomPanel.OtherCopToShow;
        
        if (otherCop != null)
        {
            isSelected = Cop == otherCop;
        }

        // Sniper control or any non-player phase clears the highlight on every card.
        if (Cop.Battle.InputManager.SniperControl.IsControlling || Cop.Battle.PhaseController.CurrentSide != TeamSide.Player)
        {
            isSelected = false;
        }

        // Touches the panel and Animator only on a change of state.
        if (isSelected == wasSelected)
        {
            return;
        }

        wasSelected = isSelected;
        
        NamePanel.color = isSelected ? targetColor : NormalNamePanelColor;

        Animator.SetBool(IsSelectedHash, isSelected);
    }

    /// <summary>
    /// wasHealthy starts false, so the first check on a healthy cop still calls TurnHealthy once.
    /// </summary>
    bool wasHealthy = false;
    int bloodlossTunrs = 0;
    bool wasDead = false;

    void CheckForInjury()
    {
        // Healthy means no bleed-out countdown and not dead; a countdown of, say, 3 turns gives
        // TurnInjured, and each change of the count calls it again.
        bool healthy = Cop.BloodlossTurnsTillDeath == 0 && !Cop.IsDead;

        if (Cop.BloodlossTurnsTillDeath != bloodlossTunrs || wasDead != Cop.IsDead || wasHealthy != healthy)
        {
            bloodlossTunrs = Cop.BloodlossTurnsTillDeath;
            wasDead = Cop.IsDead;
            wasHealthy = healthy;
            if (Cop.IsDead)
            {
                Card.TurnDead();
            }
            else
            {
                if (!healthy)
                {
                    Card.TurnInjured();
                }
                else
                {
                    Card.TurnHealthy();
                }
            }
        }

    }
    
    float time = 0;
    int points = -1;
    
    void UpdateActionPoints()
    {
        // Alpha stays 1 unless this cop is the selected unit and idle; then the points to be spent
        // pulse.
        float alpha = 0;

        var unit = Cop.Battle.PhaseController.PlayerPhase.SelectedUnit;
        
        if (unit != null && unit == Cop && !unit.IsExecutingAction)
        {
            float frequency = 4 * 2;
            // sin(pi/2 + 8t) equals cos(8t): alpha starts at 1 when time is 0, reaches 0 near t =
            // 0.39 s and cycles every 0.785 s.
            alpha = (0.5f + 0.5f * Mathf.Sin(Mathf.PI * 0.5f + frequency * time));
        }
        else
        {
            alpha = 1;
        }

        time += Time.deltaTime;

        // Resetting time while nothing is pending makes the next pulse begin fully opaque.
        if (Cop.ActionPointToSpend == 0)
        {
            time = 0;
        }
        
        int spentPoints = 0;
        // Walks from the last icon back so the highest enabled icons mark the cost; with 3 points
        // (icons 0–2 enabled) and a cost of 1, only icon 2 pulses and icons 0, 1 and 3 keep alpha
        // 1.
        for (int i = ActionPoints.Length - 1; i >= 0; i--)
        {
            if (spentPoints < Cop.ActionPointToSpend && ActionPoints[i].enabled)
            {
                ActionPoints[i].color = new Color(ActionPoints[i].color.r, ActionPoints[i].color.g, ActionPoints[i].color.b, alpha);
                spentPoints++;
               
            }
            else
            {
                ActionPoints[i].color = new Color(ActionPoints[i].color.r, ActionPoints[i].color.g, ActionPoints[i].color.b,1);
            }
        }


        // points starts at -1 so the first call always sets the icons; the enabled flags read
        // above are those from the previous change.
        if (Cop.ActionPoints == points)
        {
            return;
        }

        points = Cop.ActionPoints;
        // Needs at least four icons; counts outside 0–4 leave the icons as they were.
        switch (points)
        {
            case 0:
                ActionPoints[0].enabled = false;
                ActionPoints[1].enabled = false;
                ActionPoints[2].enabled = false;
                ActionPoints[3].enabled = false;
                break;
            case 1:
                ActionPoints[0].enabled = true;
                ActionPoints[1].enabled = false;
                ActionPoints[2].enabled = false;
                ActionPoints[3].enabled = false;
                break;
            case 2:
                ActionPoints[0].enabled = true;
                ActionPoints[1].enabled = true;
                ActionPoints[2].enabled = false;
                ActionPoints[3].enabled = false;
                break;
            case 3:
                ActionPoints[0].enabled = true;
                ActionPoints[1].enabled = true;
                ActionPoints[2].enabled = true;
                ActionPoints[3].enabled = false;
                break;
            case 4:
                ActionPoints[0].enabled = true;
                ActionPoints[1].enabled = true;
                ActionPoints[2].enabled = true;
                ActionPoints[3].enabled = true;
                break;
        }
    }
    
    protected override void OnSelect()
    {
        onSelect?.Invoke(this);
    }

    protected override void OnDeselect()
    {
        onDeselect?.Invoke(this);
    }

    protected override void OnClick()
    {
        TrySelectCard();
    }

    void TrySelectCard()
    {
        // Any tutorial action, disabled input, non-player phase, preparation, running unit action,
        // area action or modal panel makes the click do nothing.
        if (Cop.Battle.InputManager.ExecutingTutorialAction != null || Cop.Battle.InputManager.InputDisabled)
        {
            return;
        }
        if (Cop.Battle.PhaseController.CurrentSide != TeamSide.Player || Cop.Battle.PhaseController.PlayerPhase.IsPrepairing)
        {
            return;
        }

        var unit = Cop.Battle.PhaseController.PlayerPhase.SelectedUnit;
        if (unit != null && unit.IsExecutingAction)
        {
            return;
        }

        
        if (Cop.Battle.InputManager.IsDoingAreaAction || Cop.Battle.TacticsUI.ModalUIExceptUnitListVisible)
        {
            return;
        }

        // Selectable cops go to the owner's click handler; other cops are only shown.
        if (Cop.CanBeSelectedByPlayer)
        {
            onClick.Invoke(this);

            return;
        }

        if (Cop.Battle.PhaseController.CurrentSide == TeamSide.Player)
        {
            // Centres the camera on the cop, offset opposite the radial menu's centre offset, and
            // makes the bottom panel show it, which UpdateSelection then treats as the selected
            // card.
            Cop.Battle.CameraController.SetTarget(Cop.transform, null, 0.9f,  - Cop.Battle.TacticsUI.RadialMenu.CenterOffset, true, null, 0.3f);
            Cop.Battle.TacticsUI.BottomPanel.ShowOtherCop(Cop);
        }
    }
}
