/*
 * Marks a UI object as a ring cursor target; ShowTooltip defaults to false.
 */
using UnityEngine;

public class RingCursorInteractible : MonoBehaviour
{
    public virtual bool ShowTooltip { get; private set; }
}
