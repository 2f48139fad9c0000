using UnityEngine;
using UnityEngine.UI;

public static class LayoutUtils {
	public static void SelectNextObjectInSiblings (Transform transform)
	{
		SelectNextObjectInSiblings (transform, transform.GetSiblingIndex ());
	}
	
	//When we close a menu, we don't want to jump to the top - we should select the
	//menu entry closest to where it was
	public static void SelectNextObjectInParentAfterRemoval (Transform root, int originalIndex)
	{
		if (root.childCount == 0) {
			return;
		}
		//find the closest element, or the furthest if it doesn't exist
		int index = Mathf.Clamp (originalIndex, 0, root.childCount - 1);
		Transform child = root.GetChild (index);
		Selectable selectable = child.GetComponent<Selectable> ();
		if (selectable != null && selectable.interactable) {
			selectable.Select ();
		} else {
			SelectNextObjectInSiblings (child, index);
		}
	}
	
	//Slightly complex because we need to look back and forward, skipping our own index
	static void SelectNextObjectInSiblings (Transform transform, int index, int direction = 1)
	{
		index += direction;
		if (index == transform.GetSiblingIndex ()) {
			SelectNextObjectInSiblings (transform, index, direction);
			return;
		} else if (direction == 1 && index >= transform.parent.childCount) {
			//we can't go forwards anymore so try backwards
			SelectNextObjectInSiblings (transform, index - 1, -1);
			return;
		} else if (direction == -1 && index < 0) {
			return;
		}
		Selectable selectable = transform.parent.GetChild (index).GetComponent<Selectable> ();
		if (selectable != null && selectable.interactable) {
			selectable.Select ();
		} else {
			SelectNextObjectInSiblings (transform, index, direction);
		}
	}
}
