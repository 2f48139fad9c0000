/*
 * One row in a save list showing a location and a time; a click passes back the index given at
 * Initialize.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameLoadItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI Location;
    [SerializeField]
    private TextMeshProUGUI Time;

    private Action<int> callback;
    private int index;

    public void Initialize(string location, DateTime time, int index, Action<int> callback)
    {
        this.Location.text = location;
        this.Time.text = time.ToString();
        this.index = index;
        this.callback = callback;
    }

    public void OnClick()
    {
        // Initialize must run before any click, since the callback is invoked without a null
        // check.
        this.callback(this.index);
    }
}
