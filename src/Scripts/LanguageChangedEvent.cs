/*
 * Raises a UnityEvent whenever the text database's current language differs from the one last
 * seen, by polling it every frame.
 */
using UnityEngine;
using UnityEngine.Events;

public class LanguageChangedEvent : MonoBehaviour
{
    [SerializeField] private UnityEvent OnLanguageChange;

    private SystemLanguage language;

    private void Awake()
    {
        language = TextDatabase.Instance.CurrentLanguage;
    }

    private void Update()
    {
        if(TextDatabase.Instance.CurrentLanguage != language)
        {
            OnLanguageChange.Invoke();
            // Remembering the new language stops the event firing again next frame for the same
            // change.
            language = TextDatabase.Instance.CurrentLanguage;
        }
    }
}
