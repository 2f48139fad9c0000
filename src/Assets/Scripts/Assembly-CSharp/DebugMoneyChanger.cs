/*
 * Debug control that raises or lowers the shared game state's money by a fixed step and shows the
 * formatted total in a text label. Every action does nothing until the game reports it is
 * initialized, so a label refreshed too early keeps its old text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugMoneyChanger : MonoBehaviour
{
    [SerializeField]
    private int Step = 100;

    [SerializeField]
    private TextMeshProUGUI ValueText;
    
    public void Add()
    {
        if (!GameManager.GameInitialized) 
        {
            return;
        }

        int number = GameManager.State.Money + Step;
        number = Mathf.Clamp(number, 0, int.MaxValue);
        GameManager.State.Money = number;
        UpdateValue();
    }

    public void Subtract()
    {
        if (!GameManager.GameInitialized)
        {
            return;
        }

        int number = GameManager.State.Money - Step;
        // With Money 50 and Step 100, the result -50 clamps to 0.
        number = Mathf.Clamp(number, 0, int.MaxValue);
        GameManager.State.Money = number;
        UpdateValue();
    }

    private void Start()
    {
        UpdateValue();
    }

    public void UpdateValue()
    {
        if (!GameManager.GameInitialized)
        {
            return;
        }

        ValueText.text = GameUtilities.FormatMoney(GameManager.State.Money);
    }
}
