/*
 * Tracks a dispatched resource's travel state, which is XmlIgnore'd and not saved. GoBack starts a
 * return with TravelTimer at 1 unless the resource is staying on call. Stay keeps it on call, and
 * GoBackInstantly clears both flags and the timer.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public abstract class Resource
{
    public virtual ResourceTypes Type => ResourceTypes.Officer;
    [XmlIgnore]
    public virtual float TravelTimer { get; private set; }
    [XmlIgnore]
    public bool IsGoingBack { get; private set; }
    [XmlIgnore]
    public bool IsStayingOnCall { get; private set; }
    [XmlIgnore]
    public virtual bool ShouldBeRemoved { get; set; }

    public void GoBackInstantly()
    {
        IsGoingBack = false;
        IsStayingOnCall = false;
        TravelTimer = 0f;
    }
    public void GoBack()
    {
        if (IsStayingOnCall)
        {
            return;
        }
        IsGoingBack = true;
        TravelTimer = 1f;
    }
    public void Stay()
    {
        IsGoingBack = false;
        IsStayingOnCall = true;
        TravelTimer = 1f;
    }
}
