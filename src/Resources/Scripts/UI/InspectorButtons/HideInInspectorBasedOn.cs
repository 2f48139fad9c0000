/*
 * Attribute holding a target member name and a boolean value, which defaults to true.
 */
using UnityEngine;

public class HideInInspectorBasedOn : PropertyAttribute
{
    public string TargetName { get; private set; }
    public bool TargetValue { get; private set; }

	public HideInInspectorBasedOn(string name, bool value = true)
	{
        TargetName = name;
        TargetValue = value;
	}

}
