/*
 * Each LateUpdate copies a linked RectTransform's world position, rotation and size delta onto
 * this object's RectTransform, so it follows a target that is not its parent in the hierarchy. In
 * edit mode it runs only while EnabledInEditor is set.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RectTransformDisconnectedChild : MonoBehaviour
{
    [SerializeField] private bool EnabledInEditor = true;
    [SerializeField] private RectTransform Transform;
    [SerializeField] private RectTransform ConnectedParent;
	
    public void SetTarget(RectTransform target)
    {
        ConnectedParent = target;
    }

    private void Reset()
    {
        Transform = GetComponent<RectTransform>();
    }

    void LateUpdate()
    {
        if (!Application.isPlaying && !EnabledInEditor)
        {
            return;
        }
        if (ConnectedParent == null)
        {
            return;
        }

        Transform.position = ConnectedParent.position;
        Transform.eulerAngles = ConnectedParent.eulerAngles;
        Transform.localScale = GetRelativeScale (ConnectedParent);
        Transform.sizeDelta = ConnectedParent.sizeDelta;
    }

    Vector3 GetRelativeScale(Transform t)
    {
        // The result multiplies local scales from the target upward, stopping before the topmost
        // ancestor or at this object's transform.
        if (t.parent == null || t.parent == transform)
        {
            return Vector3.one;
        }
        return Vector3.Scale(t.localScale, GetRelativeScale(t.parent));
    }
}
