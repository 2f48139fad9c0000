/*
 * Attribute carrying a button label, the name of a method to call, a beside-the-property flag and
 * a button width.
 */
using UnityEngine;

public class InspectorButtonAttribute : PropertyAttribute
{
    public string ButtonName { get; private set; }
    public string MethodName { get; private set; }
    public bool NextToProperty { get; private set; }
    public float Width { get; private set; }
    
    /// <summary>
    /// Only the two names are required; nextToProperty defaults to false and width to 50, and none
    /// of the values are checked here.
    /// </summary>
    public InspectorButtonAttribute(string buttonName, string methodName, bool nextToProperty = false, float width = 50)
    {
        ButtonName = buttonName;
        MethodName = methodName;
        NextToProperty = nextToProperty;
        Width = width;
    }
}
