/*
 * Shows a carousel of text options where only the item at currentIndex is shown, and stepping
 * plays slide animations between the old and new item with wraparound. Items are the children
 * present under ItemsRoot at Awake, excluding the template, plus clones made by AddItem. Update
 * polls horizontal input only while ParentElement is the EventSystem's selected object. A step
 * needs the stick to return near center first, at least 0.1 seconds of unscaled time since the
 * last change, no running transition on the current item and an unlocked list. ValueChanged fires
 * after each step, then a click sound plays.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class OptionsList : MonoBehaviour
{
    [SerializeField] Transform ItemsRoot;
    [SerializeField] OptionsListItem ItemTemplate;
    [SerializeField] Selectable ParentElement;
    [SerializeField] Button PreviousButton;
    [SerializeField] Button NextButton;

    [SerializeField] UnityEvent ValueChanged;

    public int CurrentIndex
    {
        get
        {
            return currentIndex;
        }
        set
        {
            // Clamps into the item range, e.g. 7 with 3 items becomes 2. It then hides every other
            // item, shows the chosen one and copies the lock state to all items; it does not raise
            // ValueChanged.
            currentIndex = Mathf.Clamp(value, 0, items.Count - 1);

            for (int i = 0; i < items.Count; i++)
            {
                if (i < currentIndex)
                {
                    items[i].Hide();
                }
                else if (i > currentIndex)
                {
                    items[i].Hide();
                }
                else
                {
                    items[i].Show();
                }

                items[i].IsLocked = isLocked;
            }
        }
    }

    /// <summary>
    /// Requires at least one item, since it indexes the list directly.
    /// </summary>
    public string CurrentItem => items[currentIndex].Text;

    public int Count => items.Count;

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
            // Only the current item is updated here; the others receive the lock state the next
            // time CurrentIndex is set.
            items[currentIndex].IsLocked = value;
            NextButton.interactable = !isLocked;
            PreviousButton.interactable = !isLocked;
        }
    }

    int currentIndex;

    bool isLocked;

    List<OptionsListItem> items = new List<OptionsListItem>();

    float timeSinceLastChange;

    /// <summary>
    /// Clones the template, which Awake deactivated, so the clone is activated explicitly. Zero
    /// sizeDelta and anchoredPosition make it fill its anchors. The returned index is the new
    /// item's position; the current item is not changed.
    /// </summary>
    public int AddItem(string text)
    {
        OptionsListItem item = Instantiate(ItemTemplate.gameObject).GetComponent<OptionsListItem>();
        item.transform.SetParent(ItemsRoot);
        item.transform.localScale = Vector3.one;
        item.gameObject.SetActive(true);
        item.GetComponent<RectTransform>().sizeDelta = Vector2.zero;
        item.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        item.Text = text;

        items.Add(item);

        return items.Count - 1;
    }

    public void NextItem()
    {
        // Steps are refused while the current item is animating, within 0.1 s of the last change,
        // or while locked.
        if (items[currentIndex].IsInTransition || timeSinceLastChange < 0.1f || isLocked)
        {
            return;
        }

        if (Count < 2)
        {
            return;
        }

        timeSinceLastChange = 0;

        items[currentIndex].GoToLeft();
        ++currentIndex;
        // Wraps forward, e.g. with 3 items index 2 becomes 0.
        if (currentIndex > Count - 1)
        {
            currentIndex = 0;
        }

        items[currentIndex].ComeFromRight();
        // Raised after currentIndex is updated, so listeners reading CurrentItem get the new text.
        ValueChanged.Invoke();

        SoundEffectManager.PlaySound("Click", true, true);
    }

    public void PreviousItem()
    {
        if (items[currentIndex].IsInTransition || timeSinceLastChange < 0.1f || isLocked)
        {
            return;
        }

        if (Count < 2)
        {
            return;
        }

        timeSinceLastChange = 0;

        items[currentIndex].GoToRight();
        --currentIndex;
        if (currentIndex < 0)
        {
            currentIndex = Count - 1;
        }

        items[currentIndex].ComeFromLeft();
        ValueChanged.Invoke();

        SoundEffectManager.PlaySound("Click", true, true);
    }

    public void Clear()
    {
        foreach (OptionsListItem item in items)
        {
            Component obj = item;
            // Deactivating first hides the item at once, because Destroy takes effect later in the
            // frame.
            obj.gameObject.SetActive(false);

            Destroy(obj.gameObject);
        }

        items.Clear();
    }

    void Awake()
    {
        // The template stays hidden; AddItem activates its clones itself.
        ItemTemplate.gameObject.SetActive(false);

        for (int i = 0; i < ItemsRoot.childCount; i++)
        {
            OptionsListItem item = ItemsRoot.GetChild(i).GetComponent<OptionsListItem>();

            if (item == ItemTemplate)
            {
                continue;
            }

            if (item == null)
            {
                Debug.LogWarning("An item in options list does not have OptionsListItem component.", gameObject);
            }

            items.Add(item);
        }

        if (items.Count > 0)
        {
            // Going through the setter triggers Show on item 0 and Hide on the rest.
            CurrentIndex = 0;
        }
    }

	void OnEnable()
    {
        if (items.Count > 0)
        {
            // Triggers sent while the item was inactive are skipped by OptionsListItem, so the
            // current item is shown again on enable.
            items[currentIndex].Show();
        }
    }

    void Update()
    {
        // Unscaled time keeps the 0.1 s throttle running even when the time scale is zero.
        timeSinceLastChange += Time.unscaledDeltaTime;

        UpdateInput();
    }

    /// <summary>
    /// Whether the stick has come back toward center since the last step; a step is only allowed
    /// while it is set.
    /// </summary>
    bool released;

    void UpdateInput()
    {
        if (items.Count == 0 || items[currentIndex].IsInTransition || ParentElement == null)
        {
            return;
        }

        if (EventSystem.current == null || EventSystem.current.currentSelectedGameObject == null
            || EventSystem.current.currentSelectedGameObject != ParentElement.gameObject)
        {
            // Losing selection re-arms input, so the next press after reselecting counts at once.
            released = true;
            return;
        }

        float vertical = Mathf.Abs(InputManager.GetAxisRaw(InputActions.Vertical));
        float horizontal = InputManager.GetAxisRaw(InputActions.Horizontal);

        if (!released)
        {
            // Hysteresis: after a step, the horizontal axis must drop below 0.25 before another
            // step can fire.
            if (Mathf.Abs(horizontal) < 0.25f)
            {
                released = true;
            }
            return;
        }

        // A strong horizontal push with little vertical input is required, e.g. horizontal 0.8
        // with vertical 0.6 is ignored, so diagonal moves meant for vertical navigation leave the
        // option unchanged.
        if (horizontal > 0.75f && vertical < 0.5f)
        {
            released = false;
            NextItem();
            return;
        }

        if (horizontal < -0.75f && vertical < 0.5f)
        {
            released = false;
            PreviousItem();
            return;
        }
    }
}
