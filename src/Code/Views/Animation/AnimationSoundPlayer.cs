/*
 * Plays a named sound in 3D at this object's current position.
 */
using UnityEngine;

public class AnimationSoundPlayer : MonoBehaviour
{
	public void PlaySound(string soundName)
	{
		SoundEffectManager.PlaySound3D(soundName, base.transform.position, 10f, true);
	}
}
