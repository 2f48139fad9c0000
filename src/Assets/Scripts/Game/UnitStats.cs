/*
 * Holds a unit's XP, experience tokens, skills and three characteristics. Level is derived from XP
 * at 1000 XP per level and capped by the game's maximum level. The data constructor seeds these
 * values from EmployeeData, while the empty one serves deserialization. After deserialization,
 * OnDeserialization must restore the data reference, because that field is not serialized.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class UnitStats
{
    [NonSerialized]
    private EmployeeData data;
    public bool IsTired { get; set; }
    public int XP { get; set; }
    public int Level => GetLevelForXP(XP);

    public int ViolentTokens { get; set; }
    public int StealthTokens { get; set; }

    public List<TacticsSkills> Skills { get; set; } = new List<TacticsSkills>();
    public int Strength { get; set; }
    public int Speed { get; set; }
    public int Shooting { get; set; }

    /// <summary>
    /// Maps the enum onto the three stat properties; any other value throws on both get and set.
    /// </summary>
    public int this[Characteristics c]
    {
        get
        {
            switch (c)
            {
                case Characteristics.Strength:
                    return Strength;
                case Characteristics.Speed:
                    return Speed;
                case Characteristics.Shooting:
                    return Shooting;
                default:
                    throw new Exception("Invalid characteristic: " + c);
            }
        }
        set
        {
            switch (c)
            {
                case Characteristics.Strength:
                    Strength = value;
                    break;
                case Characteristics.Speed:
                    Speed = value;
                    break;
                case Characteristics.Shooting:
                    Shooting = value;
                    break;
                default:
                    throw new Exception("Invalid characteristic: " + c);
            }
        }
    }

    [XmlIgnore]
    public int CharacteristicsSum => Strength + Speed + Shooting;

    /// <summary>
    /// True only when the three values add up to exactly 9, e.g. 3+3+3; a larger sum reads false.
    /// </summary>
    [XmlIgnore]
    public bool CharacteristicsMaxedOut => CharacteristicsSum == 9;

    public UnitStats()
    {

    }

    public UnitStats(EmployeeData data)
    {
        this.data = data;
        XP = GetXPForLevel(data.Level);
        Strength = data.Strength;
        Speed = data.Speed;
        Shooting = data.Shooting;
        Skills.AddRange(data.Perks);
    }

    public void OnDeserialization(EmployeeData data)
    {
        this.data = data;
    }

    public void ResetExerienceTokens()
    {
        StealthTokens = 0;
        ViolentTokens = 0;
    }

    public static int GetXPForLevel(int level)
    {
        return (level - 1) * 1000;
    }

    /// <summary>
    /// 2500 XP gives 1 + 2 = level 3, unless the maximum level is lower; this inverts
    /// GetXPForLevel, where level 3 needs 2000.
    /// </summary>
    public static int GetLevelForXP(int xp)
    {
        return Mathf.Min(1 + xp / 1000, GameParametersDatabase.Instance.EmployeeMaxLevel);
    }

    public static int GetMaxXP()
    {
        return (GameParametersDatabase.Instance.EmployeeMaxLevel - 1) * 1000;
    }

}
