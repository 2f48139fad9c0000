// One timed step of a story scene: what happens at Time seconds into the scene.
[System.Serializable]
public class StorySceneAction
{
    public StorySceneActions Action;
    public float Time;

    // NextFrame and NextPage.
    public int Frame;
    public StoryFrameEntryAnimations EntryAnimation;
    public StoryFrameAnimationTypes Animation;
    public float AnimationMultiplier = 1f;
    public float FadeSpeed = 1f;

    // Text.
    public StorySceneCharacters Speaker;

    // StartVibration.
    public VibrationTypes Vibration;
    public bool Looping;
}
