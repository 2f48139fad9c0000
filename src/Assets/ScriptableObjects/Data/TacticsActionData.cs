/*
 * Pairs a tactics action value with its icon sprite as serialized data.
 */
using UnityEngine;

[System.Serializable]
public class TacticsActionData
{
    public TacticsActions Action;
    public Sprite Icon;
}
