/*
 * Gives each window subclass T a single shared instance. Awake registers the instance. Otherwise,
 * Instance obtains it from a WindowLoadable<T> created on first use, and PreloadWindow starts that
 * loading early. AnyIsOpen checks only an existing instance and never triggers loading. OnDestroy
 * clears the instance and destroys the loadable. Because static fields are separate for each
 * closed generic type, every T has its own instance and loadable.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class BaseWindowSingleton<T> : BaseWindow where T : BaseWindowSingleton<T>
{
    private static T instance;
    private static WindowLoadable<T> loadable;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                if (loadable == null)
                {
                    loadable = new WindowLoadable<T>();
                }
                instance = loadable.Instance;
            }
            return instance;
        }
    }

    /// <summary>
    /// True either when an instance has registered itself or when the loadable reports it is
    /// loaded.
    /// </summary>
    public static bool IsLoaded => instance != null || (loadable != null && loadable.IsLoaded);

    public static bool AnyIsOpen => instance != null && instance.IsOpen;

    public static void PreloadWindow()
    {
        if (instance != null)
        {
            return;
        }
        if (loadable == null)
        {
            loadable = new WindowLoadable<T>();
        }
        loadable.Preload();
    }

    protected override void Awake()
    {
        base.Awake();
        // The self-referencing constraint makes this cast yield the concrete window type.
        instance = this as T;
    }

    private void OnDestroy()
    {
        instance = null;
        if (loadable != null)
        {
            loadable.Destroy();
        }
    }
}
