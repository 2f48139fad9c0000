/*
 * Singleton window showing one cop's details: name, portrait tinted when injured, level, XP bar,
 * stats, heal button, inventory and storage panels. Show records the cop, opens the window if it
 * is closed, fires any one-shot open callback and builds the contents. Every rebuild goes through
 * Initialize, which strips empty item entries and then initializes the inventory panel before the
 * storage panel that depends on it. Opening runs a chain of one-time tutorials. Closing refreshes
 * the overlay cards, cleans the cop's items again and fires the accumulated close callbacks once.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CopDetailedInfoWindow : BaseWindowSingleton<CopDetailedInfoWindow>
{
    [SerializeField]
    private TextMeshProUGUI Name;

    [SerializeField]
    private TextMeshProUGUI Surname;

    [SerializeField]
    private Image Portrait;

    [SerializeField]
    private Image PortraitBackground;

    [SerializeField]
    private Color InjuredColor = Color.red;

    [SerializeField]
    private EmployeeStats[] Stats;

    [SerializeField]
    private TextMeshProUGUI Level;

    [SerializeField]
    private RectTransform XPProgressMask;

    [SerializeField]
    private RectTransform XPProgressBar;

    [SerializeField]
    private GameObject HealButton;

    [SerializeField]
    private GameObject PortraitRoot;

    [SerializeField]
    private CopDetailedInfoStoragePanel StoragePanel;

    [SerializeField]
    private CopDetailedInfoInventoryPanel InventoryPanel;

    [SerializeField]
    private CopDetailedInfoNavigation Navigation;

    /// <summary>
    /// Set by Show, extended by CallOnClose, fired and cleared in OnClose.
    /// </summary>
    private Action closeCallback;

    /// <summary>
    /// One-shot: the next Show invokes it and then clears it.
    /// </summary>
    private Action openCallback;

    public Employee Cop { get; private set; }

    public void Show(Employee cop, Action closeCallback = null)
    {
        // Replaces anything chained earlier through CallOnClose, so CallOnClose only takes effect
        // when called after Show.
        this.closeCallback = closeCallback;
        Cop = cop;
        // If the window is already open, Open is skipped and the contents are simply rebuilt for
        // the new cop.
        if (!base.IsOpen)
        {
            Open();
        }
        openCallback?.Invoke();
        openCallback = null;
        Initialize();
        Navigation.Initialize(cop);
    }

    public void CallOnOpen(Action callback)
    {
        openCallback = callback;
    }

    /// <summary>
    /// Wraps the existing callback so earlier ones run first. With A given to Show and B added
    /// here, closing runs A and then B.
    /// </summary>
    public void CallOnClose(Action callback)
    {
        Action oldCloseCallback = closeCallback;
        closeCallback = delegate
        {
            oldCloseCallback?.Invoke();
            callback();
        };
    }

    /// <summary>
    /// Each tutorial starts from the previous one's callback, in the order injury, ammunition,
    /// attachment.
    /// </summary>
    protected override void OnOpen()
    {
        ShowInjuredCopTutorial(delegate
        {
            ShowAmmunitionTutorial(delegate
            {
                ShowAttachmentTutorial(null);
            });
        });
    }

    private void ShowInjuredCopTutorial(Action callback)
    {
        // Shown only if the cop is injured, the injury tutorial is unseen, and the equipment
        // tutorial is done. When it is shown, callback is not invoked, so the later tutorials do
        // not run in that opening.
        if (!Cop.Injured || GameSettings.Current.Tutorial.InjuryTutorial || !GameSettings.Current.Tutorial.EquipmentTutorial)
        {
            callback?.Invoke();
        }
        else
        {
            TutorialMessageWindow.Instance.Show(darkenScreen: false, thinSlides: true, delegate
            {
                TutorialMessageWindow.Instance.FocusObject(PortraitRoot, centered: false, buttonIsActive: true, delegate
                {
                    // The injury flag is set and saved inside the focus callback, not before the
                    // message is shown.
                    GameSettings.Current.Tutorial.InjuryTutorial = true;
                    GameSettings.Current.Save();
                });
                TutorialMessageWindow.Instance.ShowMessage("Tutorial_Healing2".Localize(), TutorialArrows.TopLeft, new Vector2(-456f, 318f));
            });
        }
    }

    private void ShowAmmunitionTutorial(Action callback)
    {
        if (!GameSettings.Current.Tutorial.AmmunitionTutorial)
        {
            // The flag is saved before the tutorial appears, so it is shown once even if it is
            // dismissed early.
            GameSettings.Current.Tutorial.AmmunitionTutorial = true;
            GameSettings.Current.Save();
            TutorialWithPictureWindow.Instance.ShowSingle("Tutorial_Ammunition", "Tutorial_Ammunition", callback);
        }
        else
        {
            callback?.Invoke();
        }
    }

    private void ShowAttachmentTutorial(Action callback)
    {
        // Requires the tutorial to be unseen and a silencer or rifle scope in storage; the cop's
        // own items are not checked.
        if (!GameSettings.Current.Tutorial.AttachmentTutorial && (GameManager.State.Inventory.Items.Contains(TacticsItems.Silencer) || GameManager.State.Inventory.Items.Contains(TacticsItems.RifleScope)))
        {
            GameSettings.Current.Tutorial.AttachmentTutorial = true;
            GameSettings.Current.Save();
            TutorialWithPictureWindow.Instance.ShowSingle("Tutorial_WeaponsImproving", "Tutorial_Attachments", callback);
        }
        else
        {
            callback?.Invoke();
        }
    }

    public void SwitchToCop(Employee cop)
    {
        // Cleans the outgoing cop's list; Initialize then cleans the incoming one.
        CleanupItems();
        Cop = cop;
        Initialize();
    }

    private void Initialize()
    {
        CleanupItems();
        InitializeCopInfo();
        InventoryPanel.Initialize(Cop, StoragePanel);
        StoragePanel.Initialize(InventoryPanel, GameManager.State.Employees.Employees, Cop);
    }

    private void CleanupItems()
    {
        try
        {
            // Drops null entries and entries of kind None. Any exception is logged rather than
            // thrown, so the window still builds.
            Cop.Items.RemoveAll((TacticsItem i) => i == null || i.Item == TacticsItems.None);
        }
        catch (Exception exception)
        {
            Debug.LogException(exception);
        }
    }

    private void InitializeCopInfo()
    {
        Surname.text = Cop.Surname;
        Name.text = Cop.FirstName;
        Portrait.sprite = Cop.PortraitBig;
        Level.text = Cop.Stats.Level.ToString();
        Portrait.color = (PortraitBackground.color = (Cop.Injured ? InjuredColor : Color.white));
        UpdateXP();
        for (int i = 0; i < Stats.Length; i++)
        {
            Stats[i].Initialize(Cop);
        }
        HealButton.SetActive(Cop.Injured);
    }

    private void UpdateXP()
    {
        Vector2 anchoredPosition = XPProgressBar.anchoredPosition;
        // Only the remainder of XP modulo 1000 fills the bar. XP 2350 gives 350, so the bar sits
        // at 0.35 of the mask width, 140 for a width of 400.
        int xpInLevel = Cop.Stats.XP % 1000;
        anchoredPosition.x = (float)xpInLevel / 1000f * XPProgressMask.rect.width;
        XPProgressBar.anchoredPosition = anchoredPosition;
    }

    /// <summary>
    /// Rebuilding when the healing window closes refreshes the tint, the stats and the heal button.
    /// </summary>
    public void Heal()
    {
        BaseWindowSingleton<HealingWindow>.Instance.Show(Cop, delegate
        {
            Initialize();
        });
    }

    public override void Close()
    {
        OverlayCardList.Instance.UpdateCards();
        base.Close();
    }

    protected override void OnClose()
    {
        CleanupItems();
        closeCallback?.Invoke();
        closeCallback = null;
    }

    /// <summary>
    /// Moves all of the cop's basic items into storage, then rebuilds both panels.
    /// </summary>
    public void Reset()
    {
        Cop.Items.MoveAllBasicItemsToAnother(GameManager.State.Inventory.Items);
        Initialize();
    }

    /// <summary>
    /// Editor context-menu entry that opens the window for a random employee.
    /// </summary>
    [ContextMenu("ShowTest")]
    private void ShowTest()
    {
        Show(GameManager.State.Employees.Employees.GetRandomItem());
    }
}
