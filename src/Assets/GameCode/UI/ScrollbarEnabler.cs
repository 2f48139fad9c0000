/*
 * Each frame, shows the ScrollRect's vertical scrollbar only when its content is taller than the
 * ScrollRect's own rect, hiding it when equal or shorter.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class ScrollbarEnabler : MonoBehaviour
{
    ScrollRect scrollrect;

	void Awake()
	{
        scrollrect = GetComponent<ScrollRect>();
	}

	void Update()
    {
		if (scrollrect.content.rect.height > scrollrect.GetComponent<RectTransform>().rect.height)
        {
            scrollrect.verticalScrollbar.gameObject.SetActive(true);
        }
        else
        {
            scrollrect.verticalScrollbar.gameObject.SetActive(false);
        }
    }
}
