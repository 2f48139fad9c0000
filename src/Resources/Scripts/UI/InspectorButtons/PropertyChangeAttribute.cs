/*
 * Attribute that stores the name of a method as a string.
 */
using UnityEngine;

public class PropertyChangeAttribute : PropertyAttribute
{
    public string MethodName { get; private set; }

    public PropertyChangeAttribute(string methodName)
    {
        MethodName = methodName;
    }
}
