/*
 * Map pin for one mission location. Initialize sets its location, loads the sprite named after
 * that location and stores the handler that OnClick forwards to.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class RiptonMapPin : RingCursorInteractible
{
    [SerializeField]
    private Image Image;

    [SerializeField]
    public RiptonMapLocations Location;

    [SerializeField]
    public Button Button;

    private Action<RiptonMapPin> onClick;

    public Color Color
    {
        get { return Image.color; }
        set { Image.color = value; }
    }

    public void Initialize(RiptonMapLocations location, Action<RiptonMapPin> onClick)
    {
        this.onClick = onClick;
        Location = location;
        Image.sprite = location.GetImage();
    }

    /// <summary>
    /// Does nothing until Initialize has supplied a handler.
    /// </summary>
    public void OnClick()
    {
        if (onClick != null)
        {
            onClick(this);
        }
    }
}
