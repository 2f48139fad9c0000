/*
 * Queues note texts and shows them one at a time as ShortNote instances under this panel, at most
 * one every 0.3 s. The static instance points to the last panel that awoke and is cleared when one
 * is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShortNotesPanel : MonoBehaviour
{
    [SerializeField]
    private ShortNote NotePrefab;

    public static ShortNotesPanel instance;

    private Queue<string> messages = new Queue<string>();
    private float coolDown = 0f;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    private void Update()
    {
        // The cooldown restarts on every tick that reaches zero, even when the queue is empty, so
        // a newly scheduled note can wait up to 0.3 s.
        if (coolDown <= 0f)
        {
            coolDown = .3f;
            if (messages.Count != 0)
            {
                string text = messages.Dequeue();
                ShowNote(text);
            }
        }
        coolDown = Mathf.Clamp01(coolDown - Time.deltaTime);
    }

    private void ShowNote(string text)
    {
        ShortNote note = Instantiate(NotePrefab);
        note.transform.SetParent(transform);
        // Each new note is placed before the older ones in sibling order.
        note.transform.SetAsFirstSibling();
        note.transform.localScale = Vector3.one;
        note.Show(text);
    }

    public void ScheduleNote(string text)
    {
        messages.Enqueue(text);
    }
}
