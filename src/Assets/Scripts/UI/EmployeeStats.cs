using UnityEngine;
using UnityEngine.UI;

// Used to show a Cop's attributes.
public class EmployeeStats : MonoBehaviour
{
    // Some useful references.
    [SerializeField]
    public Image[] bars;
    [SerializeField]
    public Characteristics Characteristic;

    // Actual cop that this object manages points of.
    Employee cop;

    /// <summary>
    /// Reads and writes the cop's stat directly, so Initialize must run first.
    /// </summary>
    public int Points
    {
        get { return cop.Stats[Characteristic]; }
        set { cop.Stats[Characteristic] = value; }
    }

    // Colors that are to be applied when enabling or disabling points.
    [SerializeField]
    Color SkillEmptyColor = Color.gray;

    static int BlankHash = Animator.StringToHash("Blank");
    static int FillHash = Animator.StringToHash("Fill");

    public void Initialize(Employee cop)
    {
        this.cop = cop;

        Color normalColor = TacticsDatabase.Instance.NormalColor;

        // Always three bars, so bars needs at least three images. E.g. a stat of 2 fills bars 0
        // and 1, and 3 or more fills all.
        for (int i = 0; i < 3; i++)
        {
            bars[i].color = (i < cop.Stats[Characteristic] ? normalColor : SkillEmptyColor);
        }
    }
}
