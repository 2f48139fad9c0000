/*
 * A modal window showing one contract's full details and rewards, opened either read-only from
 * tactics through ShowInTactics or with Accept and Unaccept buttons through Show. Accept and
 * Unaccept set the accepted flag, grant or take back a one-time medkit for one contract, and close
 * the window. OnClose may first run a one-time tutorial; CallCloseCallback then passes the flag to
 * the caller and clears both callbacks. The reward list is torn down and rebuilt from template
 * clones on every show.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Linq;
using System;

public class BriefingContractWindow : BaseWindowSingleton<BriefingContractWindow>
{
    [SerializeField]
    private Image Portrait;

    [SerializeField]
    private TextMeshProUGUI Name;

    [SerializeField]
    private TextMeshProUGUI Title;

    [SerializeField]
    private TextMeshProUGUI Description;

    [SerializeField]
    private TextMeshProUGUI Goal;

    [SerializeField]
    private Transform RewardRoot;

    [SerializeField]
    private ContractRewardItem RewardItemTemplate;

    [SerializeField]
    private GameObject AcceptButton;

    [SerializeField]
    private GameObject UnacceptButton;

    [SerializeField]
    private Image ContractBackground;

    [SerializeField]
    private TextMeshProUGUI SuccessCred;

    [SerializeField]
    private TextMeshProUGUI FailureCred;

    [NonSerialized]
    private MissionContractData data;

    private bool accepted;

    private Action<bool> closeCallback;
    private Action extraCloseCallback;

    private List<ContractRewardItem> rewardItems = new List<ContractRewardItem>();

    /// <summary>
    /// Both buttons are hidden and no close callback is registered, so this view only displays the
    /// contract.
    /// </summary>
    public void ShowInTactics(MissionContractData data)
    {
        this.data = data;
        Open();
        AcceptButton.SetActive(false);
        UnacceptButton.SetActive(false);
        Initialize(data);
    }

    /// <summary>
    /// Exactly one button is shown: Accept when not yet accepted, Unaccept when it is. accepted
    /// keeps the value passed in until Accept or Unaccept changes it, and that value goes to
    /// closeCallback.
    /// </summary>
    public void Show(MissionContractData data, bool accepted, Action<bool> closeCallback)
    {
        Open();
        this.data = data;
        this.accepted = accepted;
        this.closeCallback = closeCallback;
        AcceptButton.SetActive(!accepted);
        UnacceptButton.SetActive(accepted);
        Initialize(data);
    }

    /// <summary>
    /// Sets a one-shot action run after closeCallback on the next close; a second call replaces the
    /// first.
    /// </summary>
    public void DoOnClose(Action callback)
    {
        extraCloseCallback = callback;
    }

    private void Initialize(MissionContractData data)
    {
        Portrait.sprite = data.Portrait;
        Name.text = data.Name;
        Title.text = data.Job;
        Description.text = data.LongDescription;
        // The localized Goal label is bolded and followed by the goal text, as "<b>Goal</b>: "
        // plus data.Goal.
        Goal.text = string.Format("<b>{0}</b>: ", TextDatabase.Localize("Goal")) + data.Goal;
        ContractBackground.sprite = data.Background;

        // Old reward rows are destroyed first so reopening doesn't stack entries; rows then come
        // in order: free-text description, money only when above zero, then one per reward item.
        ClearAllRewards();
        if (!string.IsNullOrWhiteSpace(data.RewardDescription))
        {
            AddRewardItem(data.RewardDescription);
        }
        var reward = ContractRewardDatabase.Instance.GetRewardForContract(data.MissionId, data.Index);
        if (reward.Money > 0)
        {
            AddRewardItem(GameUtilities.FormatMoney(reward.Money));
        }
        foreach(var item in reward.Items)
        {
            AddRewardItem(item.Title);
        }
        SuccessCred.text = GameUtilities.FormatStreetCred(data.StreetCredToSucceed);
        FailureCred.text = GameUtilities.FormatStreetCred(data.StreetCredToFail);
    }

    /// <summary>
    /// Each row is a clone of RewardItemTemplate placed under RewardRoot and tracked so
    /// ClearAllRewards can destroy it.
    /// </summary>
    private void AddRewardItem(string text)
    {
        var instance = Instantiate(RewardItemTemplate, RewardRoot);
        instance.Initialize(text);
        rewardItems.Add(instance);
    }

    private void ClearAllRewards()
    {
        foreach (var item in rewardItems)
        {
            Destroy(item.gameObject);
        }
        rewardItems.Clear();
    }

    public void Accept()
    {
        SoundEffectManager.PlaySound("ContractAccepting");
        accepted = true;
        // Applies only to contract index 1 of the TrailerPark mission; the flag set here is what
        // Unaccept checks before taking the medkit back.
        if (data.MissionId == "TrailerPark" && data.Index == 1 && !GameManager.State.Inventory.GotTrailerParkMedkit)
        {
            // Only allow a medkit once per playthrough.
            GameManager.State.Inventory.Items.Add(TacticsItems.MedKitBig);
            GameManager.State.Inventory.GotTrailerParkMedkit = true;
        }
        Close();
    }

    public void Unaccept()
    {
        accepted = false;
        // The flag is reset only when a MedKitBig is actually found, in the inventory or on the
        // first employee carrying one; if none is found it stays true and Accept won't grant
        // another.
        if (data.MissionId == "TrailerPark" && data.Index == 1 && GameManager.State.Inventory.GotTrailerParkMedkit)
        {
            // Try taking it from the inventory first. If not, try taking it from one of the players.
            if (GameManager.State.Inventory.Items.Contains(TacticsItems.MedKitBig))
            {
                GameManager.State.Inventory.Items.Remove(TacticsItems.MedKitBig);
                GameManager.State.Inventory.GotTrailerParkMedkit = false;
            }
            else
            {
                foreach(var player in GameManager.State.Employees.Employees)
                {
                    if (player.Items.Contains(TacticsItems.MedKitBig))
                    {
                        player.Items.Remove(TacticsItems.MedKitBig, false);
                        GameManager.State.Inventory.GotTrailerParkMedkit = false;
                        break;
                    }
                }
            }
        }
        Close();
    }

    protected override void OnClose()
    {
        // For contract index 1 of the Estate mission, the first close shows a tutorial message;
        // the setting is saved only after that message closes, and only then is the caller
        // notified, so the caller's code runs after the tutorial.
        if (data.MissionId == "Estate" && data.Index == 1 && !GameSettings.Current.Tutorial.ContractItemTutorial)
        {
            TutorialMessageWindow.Instance.Show(false, true, () => {
                TutorialMessageWindow.Instance.ShowMessage(TextDatabase.Localize("Tutorial_ContractItem"), TutorialArrows.None, Vector2.zero, false, () =>
                {
                    TutorialMessageWindow.Instance.Close(() =>
                    {
                        GameSettings.Current.Tutorial.ContractItemTutorial = true;
                        GameSettings.Current.Save();
                        CallCloseCallback();
                    });
                });
            });
        }
        else
        {
            CallCloseCallback();
        }
    }

    /// <summary>
    /// Each callback is cleared after running so it fires at most once per show.
    /// </summary>
    private void CallCloseCallback()
    {
        closeCallback?.Invoke(accepted);
        closeCallback = null;
        extraCloseCallback?.Invoke();
        extraCloseCallback = null;
    }
}
