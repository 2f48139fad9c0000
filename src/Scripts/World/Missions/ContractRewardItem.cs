/*
 * Shows one contract reward by putting the given text into its label.
 */
using UnityEngine;

public class ContractRewardItem : MonoBehaviour
{
    [SerializeField] private TMPro.TextMeshProUGUI Text = null;

    public void Initialize(string text)
    {
        Text.text = text;
    }
}
