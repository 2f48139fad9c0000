/*
 * A button that starts loading the named level with no checkpoint. The clicked flag makes it ask
 * only once per button instance, so repeated clicks during loading are ignored.
 */
using UnityEngine;

public class LoadLevelButton : NoFocusButton
{
    [SerializeField]
    private string LevelName = "";

    private bool clicked;
    
    protected override void OnClick()
    {
        DoClick();
    }

    private void DoClick()
    {
        if (clicked)
        {
            return;
        }

        clicked = true;
        GameLevelManager.LoadLevel(LevelName, CheckpointTypes.None, null);
    }
}
