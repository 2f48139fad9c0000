/*
 * Lays out item buttons in a wrapping grid of single- and double-width cells and sizes its own
 * height to fit. AddItem inserts a button at its sorted position and RemoveItem drops one. Each
 * then either flags an instant relayout for the next Update or restarts the UpdateGrid coroutine,
 * which tweens buttons to their new positions while changing the height. UpdatePositions is the
 * shared layout pass that fills updatedPositions and height, so both paths run it before reading
 * either.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemsAnimatedGrid : MonoBehaviour
{
    [SerializeField]
    private RectTransform RectTransform;
    [SerializeField]
    private LayoutElement LayoutElement;
    [Space]
    [SerializeField]
    private Vector2 CellSize;
    [SerializeField]
    private Vector2 Spacing;
    [SerializeField]
    private float Width;
    [Space]
    [SerializeField]
    private float AnimationSpeed = 1.0f;
    /// <summary>
    /// Lead factor for earlier buttons: button 0 tweens with time scaled by 1 plus this value and
    /// the last button with time scaled by 1, so earlier buttons arrive first.
    /// </summary>
    [SerializeField]
    private float AnimationDump;

    private List<BaseItemButton> buttons = new List<BaseItemButton>();

    private List<Vector2> currentPositions = new List<Vector2>();
    private List<Vector2> updatedPositions = new List<Vector2>();

    public int Count => this.buttons.Count;

    private Coroutine runningAnimation;
    private bool updatePositions;
    private float height;

    public void AddItem(BaseItemButton button, bool animate)
    {
        // Position in the list decides position in the grid, so inserting at the sorted index
        // keeps the layout ordered.
        this.buttons.Insert(this.GetIndex(button), button);

        button.transform.SetParent(this.RectTransform);
        button.transform.localScale = Vector3.one;

        if (animate == false)
        {
            this.updatePositions = true;
            return;
        }

        if (this.runningAnimation != null)
        {
            this.StopCoroutine(this.runningAnimation);
        }

        this.runningAnimation = this.StartCoroutine(this.UpdateGrid());
    }

    /// <summary>
    /// Unowned buttons come first, then owned ones, each group sorted by item order. A new button
    /// goes before the first button in its group whose order is strictly greater, so equal orders
    /// keep insertion order. Example: an unowned order-3 item inserted into [unowned 1, unowned 5,
    /// owned 2] gets index 1.
    /// </summary>
    private int GetIndex(BaseItemButton button)
    {
        int current = button.Item.Item.GetOrder();
        for (int i = 0; i < this.buttons.Count; i++)
        {
            if (button.Owner == null)
            {
                if (this.buttons[i].Owner == null)
                {
                    if (this.buttons[i].Item.Item.GetOrder() > current)
                    {
                        return i;
                    }
                }
                else
                {
                    return i;
                }
            }
            else
            {
                if (this.buttons[i].Owner != null)
                {
                    if (this.buttons[i].Item.Item.GetOrder() > current)
                    {
                        return i;
                    }
                }
            }
        }
        return this.buttons.Count;
    }

    public void RemoveItem(BaseItemButton item, bool animate)
    {
        // Any running tween is stopped, because it indexes buttons by a count taken when it
        // started, which no longer matches after a removal.
        this.buttons.Remove(item);
        if (this.runningAnimation != null)
        {
            this.StopCoroutine(this.runningAnimation);
            this.runningAnimation = null;
        }

        if (animate == false)
        {
            this.updatePositions = true;
            return;
        }

        this.runningAnimation = this.StartCoroutine(this.UpdateGrid());
    }

    private IEnumerator UpdateGrid()
    {
        this.UpdatePositions();

        float startHeight = this.RectTransform.sizeDelta.y;
        float finalHeight = this.height;
        int buttonsCount = this.buttons.Count;

        for (int i = 0; i < buttonsCount; i++)
        {
            if (this.currentPositions.Count == i)
            {
                this.currentPositions.Add(new Vector2());
            }

            // Start positions are read from the transforms rather than the last layout, so a tween
            // restarted midway continues without a jump.
            this.currentPositions[i] = this.buttons[i].transform.localPosition;
        }

        float time = 0.0f;

        while (time < 1.0f)
        {
            time = Mathf.Clamp01(time + Time.deltaTime * this.AnimationSpeed);

            for (int i = 0; i < buttonsCount; i++)
            {
                // current runs from 0 to 1 across the buttons. With 5 buttons and AnimationDump
                // 0.5, button 0 gets value 1.5 and reaches its target when time is about 0.67,
                // while the last button gets 1 and arrives at time 1.
                float current = buttonsCount <= 1 ? 0.0f : (float)i / (buttonsCount - 1);
                float value = Mathf.SmoothStep(1.0f + this.AnimationDump, 1.0f, current);
                this.buttons[i].transform.localPosition = Vector2.Lerp(this.currentPositions[i], this.updatedPositions[i], time * value);
            }

            // The preferred height is copied from the size so that a parent layout follows the
            // grid's height.
            this.RectTransform.sizeDelta = new Vector2(0, Mathf.Lerp(startHeight, finalHeight, time));
            this.LayoutElement.preferredHeight = this.RectTransform.sizeDelta.y;

            yield return null;
        }

        this.runningAnimation = null;
    }

    private void Update()
    {
        if (this.updatePositions == true)
        {
            this.UpdatePositions();

            for (int i = 0; i < this.buttons.Count; i++)
            {
                this.buttons[i].transform.localPosition = this.updatedPositions[i];
            }

            this.RectTransform.sizeDelta = new Vector2(0, this.height);
            this.LayoutElement.preferredHeight = this.RectTransform.sizeDelta.y;

            this.updatePositions = false;
        }
    }

    private void UpdatePositions()
    {
        float singleWidth = this.CellSize.x;
        float doubleWidth = (this.CellSize.x * 2.0f) + this.Spacing.x;
        float height = this.CellSize.y;

        // pos.x is a cell's right edge after its width and spacing are added, and y grows downward
        // as negative values; the pivot subtracts half the cell size to give the centre.
        Vector2 singlePivot = new Vector2(-singleWidth / 2.0f, -height / 2.0f);
        Vector2 doublePivot = new Vector2(-doubleWidth / 2.0f, -height / 2.0f);

        int rows = 0, cellsInRow = 0;

        Vector2 pos = Vector3.zero;

        for (int i = 0; i < this.buttons.Count; i++)
        {
            float width = (this.buttons[i].Size == 1 ? singleWidth : doubleWidth);
            pos.x += width;
            pos.x += cellsInRow > 0 ? this.Spacing.x : 0.0f;

            // A cell that would end past Width starts a new row. Example: cells 100 wide with
            // spacing 10 and Width 320: three singles end at 320 and fit, while a fourth would end
            // at 430, so it wraps to x 100.
            if (pos.x > this.Width)
            {
                pos.x = width;
                pos.y -= (height + this.Spacing.y);
                rows++;
                cellsInRow = 0;
            }

            if (this.updatedPositions.Count == i)
            {
                this.updatedPositions.Add(new Vector2());
            }

            Vector2 pivot = (this.buttons[i].Size == 1 ? singlePivot : doublePivot);

            this.updatedPositions[i] = pos + pivot;
            cellsInRow++;
        }

        // Counts every row plus the gaps between rows; an empty list still yields one row's
        // height.
        this.height = ((rows + 1) * height + rows * this.Spacing.y);
    }

    /// <summary>
    /// Forgets the buttons and stops the tween only; the button objects stay parented here, and the
    /// layout is not recomputed.
    /// </summary>
    public void Clear()
    {
        if (this.runningAnimation != null)
        {
            this.StopCoroutine(this.runningAnimation);
            this.runningAnimation = null;
        }

        this.buttons.Clear();
    }
}
