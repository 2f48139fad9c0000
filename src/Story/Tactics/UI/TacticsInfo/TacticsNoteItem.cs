/*
 * Shows the text localized from the key "<noteId>Title" and, when clicked, opens the note window
 * for that id with no battle, so the note tutorial is skipped for that window.
 */
using TMPro;
using UnityEngine;

public class TacticsNoteItem : RingCursorInteractible
{
    [SerializeField] TextMeshProUGUI Text = null;
    
    private string noteId;

    public void Initialize(string noteId)
    {
        this.noteId = noteId;
        Text.text = TextDatabase.Localize($"{noteId}Title");
    }

    public void OnClick()
    {
        TacticsNoteWindow.Instance.Show(noteId, null);
    }
}
