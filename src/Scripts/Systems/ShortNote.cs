/*
 * Shows a text note by raising the animator's visible flag for ShowDuration seconds and then
 * lowering it. When OnHidingEnded is called, the note's GameObject is destroyed half a second
 * later.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class ShortNote : MonoBehaviour
{
    [SerializeField]
    private Animator Animator;
    [SerializeField]
    private TextMeshProUGUI Text;
    [SerializeField]
    private float ShowDuration;

    private static int isvisibleHash = Animator.StringToHash("IsVisible");

    public void Show(string text)
    {
        Text.text = text;
        StartCoroutine(ShowCoroutine());
    }

    private IEnumerator ShowCoroutine()
    {
        Animator.SetBool(isvisibleHash, true);
        yield return new WaitForSeconds(ShowDuration);
        Animator.SetBool(isvisibleHash, false);
    }

    public void OnHidingEnded()
    {
        Destroy(gameObject, 0.5f);
    }
}
