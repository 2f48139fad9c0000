/*
 * A list item that loads the named level with no checkpoint on each click, with no guard against
 * repeats.
 */
using UnityEngine;

public class LoadLevelListButton : ListUIItem
{
    [SerializeField]
    private string LevelName;

    protected override void OnClick()
    {
        GameLevelManager.LoadLevel(LevelName, CheckpointTypes.None, null);
    }
}
