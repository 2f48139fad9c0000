/*
 * A window that shows a mission's location, up to two objectives and its long description, and
 * runs an optional one-shot action when it closes.
 */
using UnityEngine;
using TMPro;
using System;

public class BriefingObjectivesWindow : BaseWindowSingleton<BriefingObjectivesWindow>
{
    [SerializeField]
    private TextMeshProUGUI Location;

    [SerializeField]
    private TextMeshProUGUI Objective1;

    [SerializeField]
    private GameObject Objective1Circle;

    [SerializeField]
    private TextMeshProUGUI Objective2;

    [SerializeField]
    private GameObject Objective2Circle;

    [SerializeField]
    private TextMeshProUGUI Description;

    private Action closeCallback;

    public void Show(MissionData data)
    {
        Open();
        Location.text = data.LocationText;
        // An empty objective hides both its text and its circle marker, so a mission with one
        // objective shows a single entry.
        if (!string.IsNullOrEmpty(data.Objective1))
        {
            Objective1.gameObject.SetActive(true);
            Objective1Circle.SetActive(true);
            Objective1.text = data.Objective1;
        }
        else
        {
            Objective1.gameObject.SetActive(false);
            Objective1Circle.SetActive(false);
        }
        if (!string.IsNullOrEmpty(data.Objective2))
        {
            Objective2.gameObject.SetActive(true);
            Objective2Circle.SetActive(true);
            Objective2.text = data.Objective2;
        }
        else
        {
            Objective2.gameObject.SetActive(false);
            Objective2Circle.SetActive(false);
        }
        Description.text = data.LongDescription;
    }

    public void CallOnClose(Action callback)
    {
        closeCallback = callback;
    }

    protected override void OnClose()
    {
        // The callback is cleared before it runs, so a new one registered from inside it through
        // CallOnClose survives.
        var callback = closeCallback;
        closeCallback = null;
        callback?.Invoke();
    }
}
