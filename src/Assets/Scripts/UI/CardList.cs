using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Represents a list of cards.
public abstract class CardList : SimpleFocusGroup
{
    // Some useful references.
    [SerializeField]
    RectTransform RectTransform;
    [SerializeField]
    protected Transform List;
    [SerializeField]
    protected ResourceCard EmployeeCardTemplate;

    // The root of the canvas the cards live in.
    Transform canvasRoot;

    // True if this list is visible.
    bool isVisible;
    /// <summary>
    /// Hiding also clears IsFullyOpen. Showing does not set it; that waits for OnOpenFinished.
    /// </summary>
    public bool IsVisible
    {
        get { return isVisible; }
        set
        {
            if (value == isVisible)
            {
                return;
            }
            isVisible = value;

            // Make sure we're not considered open.
            if (!isVisible)
            {
                IsFullyOpen = false;
            }
        }
    }
    public bool IsFullyOpen
    {
        get;
        private set;
    }

    // List of cards.
    [SerializeField]
    private float RightPadding = 270;
    protected List<ResourceCard> cards = new List<ResourceCard>();

    // Removes a card from the list.
    public void RemoveCard(ResourceCard card)
    {
        cards.Remove(card);
        SetDirty();
    }

    // Puts back the card in the list.
    public void PutBack(ResourceCard card)
    {
        card.CanBeHighlighted = true;
        cards.Add(card);
        card.OnAddedToList();
        // SetParent with false keeps local values, so rotation and scale inherited from a previous
        // parent are reset explicitly.
        card.transform.SetParent(List, false);
        card.transform.localRotation = Quaternion.identity;
        card.transform.localScale = Vector3.one;
        SortCards();
    }

    /// <summary>
    /// With animatedCards, out-of-place cards in that list move through an exit/enter animation and
    /// other out-of-place cards stay where they are. Without it, every out-of-place card is moved
    /// at once.
    /// </summary>
    public void SortCards(List<ResourceCard> animatedCards = null)
    {
        cards.InsertionSort(CardComparer);
        for (int i = 0; i < cards.Count; i++)
        {
            // Cards already at their sorted sibling index are left untouched.
            if (cards[i].transform.GetSiblingIndex() != i)
            {
                if (animatedCards != null)
                {
                    if (animatedCards.Contains(cards[i]))
                    {
                        InsertTheCardWithAnimation(cards[i], i);
                    }
                }
                else
                {
                    cards[i].transform.SetSiblingIndex(i);
                }
            }
        }
    }

    // Activates the list.
    public void ActivateList()
    {
        IsActive = true;
    }

    public void SetDirty()
    {
    }

    public void FixSelection()
    {
    }

    // Called when the open animation completes.
    public virtual void OnOpenFinished()
    {
        IsFullyOpen = true;
        SetDirty();
    }

    // Called by the animator.
    public virtual void OnCloseFinished()
    {
    }

    // Moves the card to its proper position after its animation completes.
    void InsertTheCardWithAnimation(ResourceCard card, int index)
    {
        card.Exit(() =>
        {
            // The index is the one computed when the sort ran, applied only once the exit
            // animation completes.
            card.transform.SetSiblingIndex(index);
            card.Enter();
        });
    }

    // Fixes the rect transform.
    private void Awake()
    {
        if (RectTransform == null)
        {
            RectTransform = GetComponent<RectTransform>();
        }
    }

    // Sets the card values for this Cop.
    public ResourceCard AddCopCard(Employee item)
    {
        // Looked up once on the first card and cached. A Canvas ancestor is required, otherwise
        // reading its transform throws.
        if (canvasRoot == null)
        {
            canvasRoot = GetComponentInParent<Canvas>().transform;
        }
        ResourceCard card = Instantiate(EmployeeCardTemplate, List, false);
        card.InitializeEmployee(item, canvasRoot);
        cards.Add(card);
        SetDirty();
        return card;
    }

    protected void UpdateCardSizes()
    {
    }
    System.Collections.IEnumerator UpdateCardSizesInternal()
    {
        // Wait for this list to be open.
        if (RectTransform.rect.width == 0)
        {
            yield return null;
        }

        // Calculate the total width of our list.
        bool anySniper = false;
        for (int i = 0; i < cards.Count; i++)
        {
            ResourceCard card = cards[i];
            if (card.gameObject.activeSelf && card.Resource.Type == ResourceTypes.Sniper)
            {
                anySniper = true;
                break;
            }
        }
        // With the default padding of 270, any visible sniper gives 270 - 200 + 40 = 110. A
        // negative result is clamped to 0 below.
        float trueRightPadding = anySniper ? (RightPadding - 200 + 40) : RightPadding;  // Because of the "/" shader, this is introducing issue spacewise
        if(trueRightPadding < 0)
        {
            trueRightPadding = 0;
        }
        float totalWidth = RectTransform.rect.width - trueRightPadding;

        // Get the list of button cards.
        List<ResourceCard> buttonCards = cards.FindAll(c => c.gameObject.activeSelf);
        int buttonCardsCount = buttonCards.Count;

        // This is the width we would like out cards to use assuming we only have one page of Cards.
        float width = 240 * buttonCardsCount;

        // Unless we don't have enough room, in which case, shrink buttonCards to contract it.
        float horizontalScale = Mathf.Clamp(totalWidth / width, 0f, 1f);

        // Apply the scale to the visible cards.
        int employeeCardsCount = buttonCardsCount;
        for (int i = 0; i < employeeCardsCount; i++)
        {
            buttonCards[i].SetListElementSize(horizontalScale);
        }

        yield break;
    }

    /// <summary>
    /// Employees sort before everything else, and among employees the order is the reverse of
    /// Employee.CompareTo. Two non-employees compare equal.
    /// </summary>
    protected int CardComparer(ResourceCard a, ResourceCard b)
    {
        Resource item = a.Resource;
        Resource other = b.Resource;

        if (item is Employee && other is Employee)
        {
            return (other as Employee).CompareTo(item as Employee);
        }
        else if (item is Employee && !(other is Employee))
        {
            return -1;
        }
        else if (!(item is Employee) && other is Employee)
        {
            return 1;
        }
        else
        {
            return 0;
        }
    }

    protected int EmployeeComparer(Employee a, Employee b)
    {
        return b.CompareTo(a);
    }
}
