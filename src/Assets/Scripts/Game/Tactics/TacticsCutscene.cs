/*
 * Plays the base tactics cutscene with no changes.
 */
using System.Collections;

public class TacticsCutscene : BaseTacticsCutscene
{
    protected override IEnumerator PlayScene()
    {
        return base.PlayScene();
    }
}
