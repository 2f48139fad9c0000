/*
 * A sniper whose energy starts at 3 and drops by one per finished call, clamped so it never goes
 * below 1. At energy 1 its travel timer reads 1, and it becomes removable once both messages are
 * shown, or at once if arrested.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class Sniper : Resource
{
    public override ResourceTypes Type => ResourceTypes.Sniper;

    public int MaxEnergy => 3;
    public bool LeaveMessageShown { get; set; }
    public bool Arrested { get; set; }

    public override float TravelTimer
    {
        get
        {
            if(Energy == 1)
            {
                return 1;
            }
            return base.TravelTimer;
        }
    }

    private int energy = 0;
    [XmlIgnore]
    public int Energy
    {
        get => energy;
        set => energy = Mathf.Clamp(value, 1, MaxEnergy);
    }
    [XmlIgnore]
    public bool EnergyChangeShown { get; set; }
    public override bool ShouldBeRemoved => (Energy == 1 && LeaveMessageShown && EnergyChangeShown) || Arrested;

    public bool IsUnlocked => true;

    public Sniper()
    {
        energy = MaxEnergy;
    }

    internal void OnFinsihCall()
    {
        Energy--;
        EnergyChangeShown = false;
    }

    /// <summary>
    /// Stretches 0..1 to -0.2..1.0, e.g. 0.5 gives 0.4.
    /// </summary>
    public float GetEnergyFillAmount(float normalFill)
    {
        return normalFill * 1.2f - .2f;
    }
}
