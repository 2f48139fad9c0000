/*
 * Plays UI sounds for a button. The click sound plays on onClick while the object is active in the
 * hierarchy. The select sound plays on selection or pointer hover, but only while the button is
 * interactable. A NoFocusButton on the same object silences the selection sound but not the hover
 * sound. The click listener is attached in Awake only when a button is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class ButtonClickSound : MonoBehaviour, ISelectHandler, IPointerEnterHandler
{
    [SerializeField]
    private Button button;
    private bool isNoFocus;
    [SerializeField]
    [HideInInspector]
    private AudioSource audioSource;

    [SerializeField]
    private AudioClip ClickSound;
    [SerializeField]
    private AudioClip SelectSound;
    
    private void Awake()
    {
        // Cached once in Awake, so adding or removing NoFocusButton later has no effect.
        isNoFocus = GetComponent<NoFocusButton>() != null;
        if (button != null)
        {
            button.onClick.AddListener(OnClick);
        }
    }

    private void Reset()
    {
        button = GetComponent<Button>();
    }

    private void OnClick()
    {
        if (gameObject.activeInHierarchy)
        {
            SoundEffectManager.PlaySound(ClickSound);
        }
    }

    void ISelectHandler.OnSelect(BaseEventData eventData)
    {
        if (!button.IsInteractable())
        {
            return;
        }

        if (!isNoFocus && SelectSound != null)
        {
            SoundEffectManager.PlaySound(SelectSound);
        }
    }

    void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
    {
        if (!button.IsInteractable())
        {
            return;
        }

        if (SelectSound != null)
        {
            SoundEffectManager.PlaySound(SelectSound);
        }
    }
}
