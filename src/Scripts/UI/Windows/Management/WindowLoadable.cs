/*
 * Lazily creates and registers one window instance of type T, loading its prefab by the type's
 * name. The load happens synchronously on the first Instance access, or through
 * UIAssetBundleAsyncLoadQueue when Preload is used. The loaded prefab is static and shared by
 * every WindowLoadable of the same T, while each holder keeps its own instance.
 */
using UnityEngine;

public class WindowLoadable<T> where T : BaseWindow
{
	private T instance;

	private static T loadedPrefab;
	private bool queued;

	public T Instance
	{
		get
		{
			if (this.instance == null)
			{
				LoadWindow();
			}

			// This can still be null when MapWindowManager is not ready or the prefab fails to
			// load.
			return this.instance;
		}
	}

	public bool IsLoaded
	{
		get
		{
			return instance != null || loadedPrefab != null;
		}
	}

	public void Preload()
	{
		if (instance == null && loadedPrefab != null)
		{
			LoadWindow();
			return;
		}

		// An async load is queued at most once per holder, and the callback keeps the first prefab
		// cached for this T.
		if (instance != null || queued || loadedPrefab != null)
		{
			return;
		}

		UIAssetBundleAsyncLoadQueue.EnqueueLoad(this.GetResourcePath(), (obj) =>
		{
			if (loadedPrefab == null)
			{
				loadedPrefab = obj.GetComponent<T>();
			}

			this.LoadWindow();
		});

		queued = true;
	}

	public void Destroy()
	{
		// Only drops the reference; the next Instance access or Preload creates a fresh window
		// from the cached prefab.
		this.instance = null;
	}

	private void LoadWindow()
	{
		if (this.instance != null)
		{
			return;
		}

		if ( !MapWindowManager.IsReady )
		{
			return;
		}

		if (loadedPrefab != null)
		{
			CreateWindow(loadedPrefab);
			return;
		}

		loadedPrefab = GameAssetBundleManager.LoadPrefab<T>(AssetCategory.UI, this.GetResourcePath());
		if (loadedPrefab != null)
		{
			CreateWindow(loadedPrefab);
		}
	}

	private void CreateWindow(T prefab)
	{
		if (prefab == null)
		{
			Debug.LogError("Unable to load prefab for " + this.GetResourcePath() );
			return;
		}

		this.instance = GameObject.Instantiate<T>( prefab );
		if (instance == null)
		{
			Debug.LogError("Unable to create window for " + this.GetResourcePath());
			return;
		}

		MapWindowManager.AddWindow(instance, instance.Layer);
	}

	private string GetResourcePath()
	{
		return typeof(T).Name;
	}
}
