/*
 * Lets the player heal an injured cop, either with a large medkit from storage or any employee, or
 * by paying the vet price. Show counts the medkits, enables each option only when it is
 * affordable, and opens the window. Either action clears Injured and closes, and closing fires the
 * close callback once.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HealingWindow : BaseWindowSingleton<HealingWindow>
{
    [SerializeField]
    private TextMeshProUGUI Money;

    [SerializeField]
    private TextMeshProUGUI MedKits;

    [SerializeField]
    private TextMeshProUGUI VetButtonText;

    [SerializeField]
    private EmployeeCard Card;

    [SerializeField]
    private Button MedkitButton;

    [SerializeField]
    private Button VetButton;

    private Employee cop;

    private Action closeCallback;

    public void Show(Employee cop, Action closeCallback)
    {
        this.cop = cop;
        this.closeCallback = closeCallback;
        Card.Initialize(cop);
        // Counts storage plus every employee, including the cop being healed.
        int medKitCount = GameManager.State.Inventory.Items.GetItemCount(TacticsItems.MedKitBig);
        foreach (Employee employee in GameManager.State.Employees.Employees)
        {
            medKitCount += employee.Items.GetItemCount(TacticsItems.MedKitBig);
        }
        MedKits.text = medKitCount.ToString();
        MedkitButton.interactable = medKitCount > 0;
        Money.text = GameManager.State.Money.FormatMoney();
        VetButtonText.text = "VetButton".Localize() + "(" + GameParametersDatabase.Instance.HealPrice.FormatMoney() + ")";
        // The vet is enabled when money is at least the heal price.
        VetButton.interactable = GameManager.State.Money >= GameParametersDatabase.Instance.HealPrice;
        Open();
    }

    public void UseMedkit()
    {
        // Storage is used first; otherwise one medkit comes from the first employee holding one.
        cop.Injured = false;
        if (!GameManager.State.Inventory.Items.Remove(TacticsItems.MedKitBig))
        {
            foreach (Employee employee in GameManager.State.Employees.Employees)
            {
                if (employee.Items.Remove(TacticsItems.MedKitBig))
                {
                    break;
                }
            }
        }
        Close();
    }

    public void UseVet()
    {
        cop.Injured = false;
        // The heal price is charged after Injured is cleared.
        GameManager.State.SpendMoney(GameParametersDatabase.Instance.HealPrice);
        Close();
    }

    protected override void OnClose()
    {
        closeCallback?.Invoke();
        closeCallback = null;
    }
}
