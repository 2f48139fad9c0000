/*
 * Plays one of its serialized clips, chosen by index, through SoundEffectManager.
 */
using UnityEngine;

public class MultiSoundPlayAction : MonoBehaviour
{
    [SerializeField]
    AudioClip[] Clips;

    public void PlaySound(int index)
    {
        SoundEffectManager.PlaySound(Clips[index], true, false);
    }
}
