/*
 * Keeps a static list of the story scenes now shown, which AnyStoryVisible, PauseAll and ResumeAll
 * read. Subclasses call SetShowing to add or remove themselves. This also opens or closes their
 * focus group with the WindowManager at StoryScenes priority. OnDestroy drops a destroyed scene
 * from the list.
 */
using System.Collections.Generic;

// A full-screen story scene. While one is visible it holds the focus and the game is paused.
public abstract class BaseStoryScene : PriorityFocusGroup
{
    private static readonly List<BaseStoryScene> visibleScenes = new List<BaseStoryScene>();

    public static bool AnyStoryVisible => visibleScenes.Count > 0;

    public override UIElementPriority Priority => UIElementPriority.StoryScenes;

    protected bool IsShowing => visibleScenes.Contains(this);

    public static void PauseAll()
    {
        foreach (BaseStoryScene scene in visibleScenes)
        {
            scene.Pause();
        }
    }

    public static void ResumeAll()
    {
        foreach (BaseStoryScene scene in visibleScenes)
        {
            scene.Resume();
        }
    }

    public virtual void Pause()
    {
    }

    public virtual void Resume()
    {
    }

    protected void SetShowing(bool showing)
    {
        if (showing)
        {
            visibleScenes.Add(this);
            WindowManager.OnFocusGroupOpened(this);
        }
        else
        {
            visibleScenes.Remove(this);
            WindowManager.OnFocusGroupClosed(this);
        }
    }

    private void OnDestroy()
    {
        visibleScenes.Remove(this);
    }
}
