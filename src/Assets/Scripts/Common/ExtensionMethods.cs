/*
 * Adds helpers to Unity types: delayed one-shot calls run as coroutines on the given
 * MonoBehaviour, a depth-first search for a named descendant transform, and a reflection copy of
 * one component's state onto another of the same type. AddComponentCopy uses that copy on a
 * freshly added component.
 */
using System.Collections;
using System.Reflection;
using UnityEngine;

public static class MonoBehaviourExtensions
{
    /// <summary>
    /// The wait uses scaled time, so with Time.timeScale at 0 the action waits until time resumes.
    /// Pass the returned Coroutine to StopCoroutine to cancel it.
    /// </summary>
    public static Coroutine InvokeAction(this MonoBehaviour monoBehaviour, System.Action action, float time)
    {
        return monoBehaviour.StartCoroutine(InvokeImpl(action, time));
    }

    public static Coroutine InvokeAction<T>(this MonoBehaviour monoBehaviour, System.Action<T> action, T obj, float time)
    {
        return monoBehaviour.StartCoroutine(InvokeImpl(action, obj, time));
    }

    /// <summary>
    /// Waits in unscaled time, so the action still fires while timeScale pauses the game.
    /// </summary>
    public static Coroutine InvokeActionRealtime(this MonoBehaviour monoBehaviour, System.Action action, float time)
    {
        return monoBehaviour.StartCoroutine(InvokeImplRealtime(action, time));
    }

    public static Coroutine InvokeActionRealtime<T>(this MonoBehaviour monoBehaviour, System.Action<T> action, T obj, float time)
    {
        return monoBehaviour.StartCoroutine(InvokeImplRealtime(action, obj, time));
    }

    private static IEnumerator InvokeImpl(System.Action action, float time)
    {
        yield return new WaitForSeconds(time);
        action();
    }

    private static IEnumerator InvokeImpl<T>(System.Action<T> action, T obj, float time)
    {
        yield return new WaitForSeconds(time);
        action(obj);
    }

    private static IEnumerator InvokeImplRealtime(System.Action action, float time)
    {
        yield return new WaitForSecondsRealtime(time);
        action();
    }

    private static IEnumerator InvokeImplRealtime<T>(System.Action<T> action, T obj, float time)
    {
        yield return new WaitForSecondsRealtime(time);
        action(obj);
    }

    public static Transform FindChildRecursive(this Transform parent, string name, bool caseSensitive = false)
    {
        if (parent == null)
        {
            return null;
        }
        // Find matches direct children exactly and case-sensitively, so an exact match there wins
        // before any deeper search.
        Transform transform = parent.Find(name);
        if (transform != null)
        {
            return transform;
        }
        foreach (Transform child in parent)
        {
            // Without caseSensitive, each child is compared in lower case before its own subtree
            // is searched, so the first depth-first hit wins. With caseSensitive, only Find
            // produces matches.
            if (!caseSensitive && child.name.ToLower() == name.ToLower())
            {
                return child;
            }
            transform = FindChildRecursive(child, name, caseSensitive);
            if (transform != null)
            {
                return transform;
            }
        }
        return null;
    }
    public static T GetCopyOfComponent<T>(this Component comp, T other) where T : Component
    {
        System.Type type = comp.GetType();
        // Runtime types must be identical; a derived type counts as different, and the result is
        // null.
        if (type != other.GetType())
        {
            return null;
        }
        // DeclaredOnly leaves members declared on base classes uncopied.
        BindingFlags bindingAttr = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        PropertyInfo[] properties = type.GetProperties(bindingAttr);
        foreach (PropertyInfo propertyInfo in properties)
        {
            if (propertyInfo.CanWrite)
            {
                try
                {
                    // Exceptions from a getter or setter are swallowed, so one failing property
                    // does not stop the rest.
                    propertyInfo.SetValue(comp, propertyInfo.GetValue(other, null), null);
                }
                catch
                {
                    // ignored
                }
            }
        }
        var fields = type.GetFields(bindingAttr);
        foreach (var field in fields)
        {
            // Fields, private ones included, are copied without that guard. Reference values are
            // shared between the two components, not cloned.
            field.SetValue(comp, field.GetValue(other));
        }
        return comp as T;
    }

    public static T AddComponentCopy<T>(this GameObject go, T componentToCopy) where T : Component
    {
        // The component is added first. If componentToCopy's runtime type is not exactly T, the
        // copy returns null while the new component stays on go.
        T copyOfComponent = go.AddComponent<T>();
        return copyOfComponent.GetCopyOfComponent(componentToCopy);
    }
}
