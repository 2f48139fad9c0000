using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

// Plays the sounds of the Sounds bundle. A fire-and-forget or 3D sound plays on a pooled source kept across
// levels and reused once it has stopped; any other sound gets its own source in the level, for the caller to control.
public static class SoundEffectManager
{
    private const float FadeOutDuration = 1f;

    private static readonly List<AudioSource> pool = new List<AudioSource>();

    public static AudioMixerGroup FXAudioChannel
    {
        get { return AudioManager.SFXAudioGroup; }
    }

    public static AudioSource PlaySound(string name, bool loop = false, bool fireAndForget = false)
    {
        return PlaySound(LoadClip(name), loop, fireAndForget);
    }

    public static AudioSource PlaySound(AudioClip clip, bool loop = false, bool fireAndForget = false)
    {
        AudioSource source = fireAndForget ? GetPooledSource() : new GameObject("SoundEffect").AddComponent<AudioSource>();
        source.spatialBlend = 0f;
        return Play(source, clip, loop);
    }

    // With oneShotOnly the sound doesn't start again while it is still playing.
    public static AudioSource PlaySound3D(string name, Vector3 position, float maxDistance = 10f, bool loop = false, bool oneShotOnly = false)
    {
        AudioClip clip = LoadClip(name);
        if (oneShotOnly)
        {
            AudioSource playing = pool.Find(source => source != null && source.isPlaying && source.clip == clip);
            if (playing != null)
            {
                return playing;
            }
        }

        return PlaySound3D(clip, position, maxDistance, loop);
    }

    public static AudioSource PlaySound3D(AudioClip clip, Vector3 position, float maxDistance = 10f, bool looping = false)
    {
        AudioSource source = GetPooledSource();
        source.transform.position = position;
        source.maxDistance = maxDistance;
        source.spatialBlend = 1f;
        return Play(source, clip, looping);
    }

    public static void FadeOut(AudioSource source, float duration = FadeOutDuration)
    {
        CoroutineScheduler.RunCoroutine(FadeOutCoroutine(source, duration));
    }

    private static IEnumerator FadeOutCoroutine(AudioSource source, float duration)
    {
        float startVolume = source.volume;
        for (float time = 0f; time < duration && source != null; time += Time.unscaledDeltaTime)
        {
            source.volume = startVolume * (1f - time / duration);
            yield return null;
        }

        if (source != null)
        {
            source.Stop();
        }
    }

    private static AudioClip LoadClip(string name)
    {
        return GameAssetBundleManager.Load<AudioClip>(AssetCategory.Sounds, name);
    }

    private static AudioSource GetPooledSource()
    {
        pool.RemoveAll(source => source == null);
        AudioSource free = pool.Find(source => !source.isPlaying);
        if (free == null)
        {
            GameObject holder = new GameObject("SoundEffect");
            Object.DontDestroyOnLoad(holder);
            free = holder.AddComponent<AudioSource>();
            pool.Add(free);
        }

        return free;
    }

    private static AudioSource Play(AudioSource source, AudioClip clip, bool loop)
    {
        source.clip = clip;
        source.loop = loop;
        source.volume = 1f;
        source.outputAudioMixerGroup = FXAudioChannel;
        source.Play();
        return source;
    }
}
