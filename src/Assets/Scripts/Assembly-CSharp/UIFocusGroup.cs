/*
 * Holds a focus flag that subclasses may override.
 */
using UnityEngine;

public class UIFocusGroup : MonoBehaviour
{
    public virtual bool HasFocus { get; set; }
}
