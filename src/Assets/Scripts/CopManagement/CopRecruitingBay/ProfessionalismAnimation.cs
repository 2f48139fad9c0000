/*
 * Shows a professionalism value and an optional signed change, and reveals the change through an
 * Animator. InitializeAnimation stores both numbers and formats the change text, while Awake keeps
 * the animator off and the change text hidden until PlayAnimation runs. PlayAnimation does nothing
 * for a zero change. OnChangeProfessionalism replaces the shown value with the sum.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProfessionalismAnimation : MonoBehaviour
{
    [SerializeField] private Animator Animator;
    [SerializeField] private TextMeshProUGUI ProfessionalismText;
    [SerializeField] private TextMeshProUGUI ProfessionalismChangeText;
    [SerializeField] private Color PositiveColor = Color.yellow;
    [SerializeField] private Color NegativeColor = Color.red;

    private int originalProfessionalism;
    private int professionalismChange;

    public void InitializeAnimation(int originalProfessionalism, int professionalismChange)
    {
        this.originalProfessionalism = originalProfessionalism;
        this.professionalismChange = professionalismChange;

        ProfessionalismText.text = originalProfessionalism.ToString();
        
        SetProfessionalismTexts();
    }

    public void PlayAnimation()
    {
        if (professionalismChange == 0)
            return;

        ProfessionalismChangeText.gameObject.SetActive(true);
        Animator.enabled = true;
        Animator.SetBool("Play", true);
    }

    public void OnChangeProfessionalism()
    {
        // Example: an original value of 12 with a change of -3 shows "9".
        ProfessionalismText.text = (originalProfessionalism + professionalismChange).ToString();
    }

    private void SetProfessionalismTexts()
    {
        string professionalismText = "";
        if (professionalismChange > 0)
        {
            professionalismText = "+";
            ProfessionalismChangeText.color = PositiveColor;
        }
        else
            ProfessionalismChangeText.color = NegativeColor;

        // Negative numbers already carry their minus sign from ToString, so 5 shows "+5" and -3
        // shows "-3"; zero shows "0" in NegativeColor.
        professionalismText += professionalismChange.ToString();
        ProfessionalismChangeText.text = professionalismText;

        ProfessionalismText.text = originalProfessionalism.ToString();
    }

    /// <summary>
    /// Reset runs in the editor when the component is added or reset, and fills Animator from the
    /// same GameObject.
    /// </summary>
    private void Reset()
    {
        Animator = GetComponent<Animator>();
    }

    private void Awake()
    {
        Animator.enabled = false;
        ProfessionalismChangeText.gameObject.SetActive(false);
    }
}
