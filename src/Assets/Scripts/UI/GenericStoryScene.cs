/*
 * Gives each story scene type one static instance. It is made on the first Show from the prefab
 * named after the type in the given bundle, and reused after that. Show activates it and runs
 * PlayCoroutine: the subclass's ShowCoroutine plays, then the steps of StopCoroutine run in turn,
 * then CleanUp. The scene is marked hidden and deactivated before the callback runs.
 */
using System;
using System.Collections;
using UnityEngine;

// A story scene player: one instance, made from its prefab on first use and hidden between scenes.
public abstract class GenericStoryScene<T> : BaseStoryScene where T : GenericStoryScene<T>
{
    private static T instance;

    public static bool IsVisible => instance != null && instance.IsShowing;

    protected static void Show(AssetCategory category, Action callback)
    {
        if (instance == null)
        {
            instance = Instantiate(GameAssetBundleManager.LoadPrefab<T>(category, typeof(T).Name));
        }
        instance.gameObject.SetActive(true);
        instance.StartCoroutine(instance.PlayCoroutine(callback));
    }

    private IEnumerator PlayCoroutine(Action callback)
    {
        SetShowing(true);
        yield return StartCoroutine(ShowCoroutine());
        // StopCoroutine is an IEnumerable walked inline, so its steps run inside this coroutine
        // instead of as a separate one.
        foreach (object step in StopCoroutine())
        {
            yield return step;
        }
        CleanUp();
        SetShowing(false);
        gameObject.SetActive(false);
        callback();
    }

    protected virtual IEnumerator ShowCoroutine()
    {
        yield break;
    }

    protected virtual IEnumerable StopCoroutine()
    {
        yield break;
    }

    protected virtual void CleanUp()
    {
    }
}
