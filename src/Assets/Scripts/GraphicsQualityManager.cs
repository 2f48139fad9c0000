/*
 * Keeps a list of graphics-quality listeners and calls each of them when quality settings or the
 * post-effects switch change.
 */
using System.Collections.Generic;

public static class GraphicsQualityManager
{
	static bool postEffectsEnabled = true;
	public static bool PostEffectsEnabled
	{
		get { return postEffectsEnabled; }
		set
		{
			// Only a real change notifies, so setting the same value twice costs nothing.
			if (postEffectsEnabled == value)
				return;
			postEffectsEnabled = value;
			OnGraphicsQualityChanged();
		}
	}

	static List<IGraphicsQualityListener> listeners = new List<IGraphicsQualityListener>();

	public static void RegisterListener(IGraphicsQualityListener listener)
	{
		if (!listeners.Contains(listener))
		{
			listeners.Add(listener);
		}
		// A listener is called straight away on registration, even if it was already in the list,
		// so it can sync to the current settings.
		listener.OnGraphicsQualityChanged();
	}

	public static void RemoveListener(IGraphicsQualityListener listener)
	{
		listeners.Remove(listener);
	}

	public static void OnGraphicsQualityChanged()
	{
		for (int i = 0; i < listeners.Count; i++)
		{
			IGraphicsQualityListener listener = listeners[i];
			// Null entries are removed and the index stepped back, so the entry that shifts into
			// the slot is not skipped.
			if (listener == null)
			{
				listeners.RemoveAt(i);
				i--;
				continue;
			}
			listener.OnGraphicsQualityChanged();
		}
	}
}
