/*
 * Shows a tinted status icon with an optional number; the number is hidden when it is zero or
 * negative.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UnitStatusIcon : MonoBehaviour
{
    [SerializeField] private Image Icon;
    [SerializeField] private TextMeshProUGUI Number;
    
    int lastNumber = -1;
    
    public void Show(int number, Color color)
    {
        gameObject.SetActive(true);

        Icon.color = color;
        Number.color = color;

        Number.enabled = number > 0;
        
      
        
        // Text is rewritten only for a new positive number, so lastNumber keeps the last shown
        // positive value.
        if (number != lastNumber)
        {
            if (number > 0)
            {
                lastNumber = number;
                Number.text = number.ToString();
            }
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
