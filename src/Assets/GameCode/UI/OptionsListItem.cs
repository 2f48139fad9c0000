/*
 * Represents one option in an OptionsList: it holds the label text and drives its Animator with
 * hashed triggers for showing, hiding and sliding in or out on either side. Each trigger method
 * does nothing while the object is inactive in the hierarchy. IsInTransition reports layer 0's
 * transition so the list can wait out animations. Locking greys the label.
 */
using UnityEngine;
using TMPro;

public class OptionsListItem : MonoBehaviour
{
    [SerializeField] public Animator Animator;
    [SerializeField] TextMeshProUGUI TextMesh;

    //Hashed params
    static int HideParam = Animator.StringToHash("Hide");
    static int ShowParam = Animator.StringToHash("Show");
    static int GoToLeftParam = Animator.StringToHash("GoToLeft");
    static int GoToRightParam = Animator.StringToHash("GoToRight");
    static int ComeFromLeftParam = Animator.StringToHash("ComeFromLeft");
    static int ComeFromRightParam = Animator.StringToHash("ComeFromRight");

    bool isLocked;

    public string Text
    {
        get
        {
            return TextMesh.text;
        }
        set
        {
            TextMesh.text = value;
        }
    }

    /// <summary>
    /// Only animator layer 0 is checked; transitions on other layers are not seen.
    /// </summary>
    public bool IsInTransition => Animator.IsInTransition(0);

    public bool IsLocked
    {
        get
        {
            return isLocked;
        }
        set
        {
            if (isLocked == value)
            {
                return;
            }

            isLocked = value;

            // The text color is overwritten, so a color set elsewhere is lost when the lock state
            // changes.
            TextMesh.color = isLocked ? Color.gray : Color.white;
        }
    }

    public void GoToLeft()
    {
        // The skip on inactive objects is why OptionsList triggers Show again in OnEnable.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        Animator.SetTrigger(GoToLeftParam);
    }

    public void GoToRight()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        Animator.SetTrigger(GoToRightParam);
    }

    public void Show()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        Animator.SetTrigger(ShowParam);
    }

    public void Hide()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        Animator.SetTrigger(HideParam);
    }

    public void ComeFromLeft()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        Animator.SetTrigger(ComeFromLeftParam);
    }

    public void ComeFromRight()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        Animator.SetTrigger(ComeFromRightParam);
    }

    void Reset()
    {
        // Editor Reset fills both references from this same GameObject, so the Animator and text
        // must share it to be found.
        Animator = GetComponent<Animator>();
        TextMesh = GetComponent<TextMeshProUGUI>();
    }
}
