/*
 * An entry in a context menu. A click disables its button, triggers the Clicked animation and
 * waits 0.3 s. It then re-enables the button, asks the owning list item to close the menu, and
 * fires the inspector event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class ListItemContextMenuItem : ListUIItem
{
    [SerializeField]
    private UnityEvent OnClickEvent;

    private ListItemWithContextMenu owner;

    protected override void Awake()
    {
        base.Awake();

        // Looked up in Awake, while the menu still sits under its list item; after Show the menu
        // is moved to the root and this lookup would not find the owner.
        owner = GetComponentInParent<ListItemWithContextMenu>();
    }

    protected override void OnClick()
    {
        // Blocks further clicks while the 0.3 s animation plays.
        GetComponent<Button>().interactable = false;
        GetComponent<Animator>().SetTrigger("Clicked");
        Invoke("DoClick", 0.3f);
    }

    private void DoClick()
    {
        GetComponent<Button>().interactable = true;
        owner.OnItemSelected();
        if (OnClickEvent != null)
        {
            OnClickEvent.Invoke();
        }
    }
}
