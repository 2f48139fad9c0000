/*
 * Shows an employee's level, surname and portrait, and switches the portrait among a healthy, an
 * injured and a dead look. Initialize stores the employee, fills the texts and seeds the cached
 * flags with the negation of the current state, so the first UpdateInfo always detects a change.
 * CheckForChanges later reapplies a look only when injury, death or health differ from the cached
 * values, and death takes priority over injury.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EmployeeCard : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI SurnameText;
    [SerializeField] private TextMeshProUGUI LevelText;
    [SerializeField] private Image Portrait;
    [SerializeField] private GameObject DeadIcon;
    [SerializeField] private Material GrayscaleMaterial;

    public Employee Employee { get; private set; }

    public void Initialize(Employee employee)
    {
        Employee = employee;

        LevelText.text = employee.Stats.Level.ToString();
        SurnameText.text = employee.Surname;
        Portrait.sprite = Employee.PortraitShadow;
        // A negative mipmap bias makes sampling pick sharper mip levels; this is set on the
        // texture itself, not on this card.
        Portrait.sprite.texture.mipMapBias = -0.5f;

        wasHealthy = !Employee.IsHealthy;
        wasInjured = !employee.Injured;
        wasDead = !employee.IsDead; // needed so that turning injured forced a state change the 1st time
        
        UpdateInfo();
    }

    public void CheckForChanges()
    {
        UpdateInfo();
    }

    /// <summary>
    /// Replaces the shadow portrait assigned in Initialize with the full portrait.
    /// </summary>
    public void UpdatePortrait()
    {
        Portrait.sprite = Employee.Portrait;
    }

    public void ShowInfo()
    {
    }

    private bool wasInjured;
    private bool wasDead;
    private bool wasHealthy;
    
    private void UpdateInfo()
    {
        if (Employee.Injured != wasInjured || wasDead != Employee.IsDead ||
            wasHealthy != Employee.IsHealthy)
        {
            // A dead employee who is also injured stores false here, so Injured differs on every
            // later check and TurnDead is applied again each time.
            wasInjured = Employee.Injured && !Employee.IsDead;
            wasDead = Employee.IsDead;
            wasHealthy = Employee.IsHealthy;

            if (Employee.IsDead)
            {
                TurnDead();
            }
            else if (Employee.Injured)
            {
                TurnInjured();
            }
            else
            {
                TurnHealthy();
            }
        }
    }

    public void TurnHealthy()
    {
        Portrait.color = Color.white;
        Portrait.material = null;

        if (DeadIcon != null)
            DeadIcon.SetActive(false);
    }

    public void TurnInjured()
    {
        Portrait.material = null;
        Portrait.color = EmployeeDatabase.Instance.PortraitColorInjured;

        if (DeadIcon != null)
            DeadIcon.SetActive(false);
    }

    public void TurnDead()
    {
        Portrait.color = Color.white;
        Portrait.material = GrayscaleMaterial;

        if (DeadIcon != null)
            DeadIcon.SetActive(true);
    }
}
