using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

// Plays the sounds of the Sounds bundle on pooled sources, reused once stopped. A fire-and-forget or 3D sound's
// source is kept across levels; any other sound's source belongs to the level, for the caller to control.
// The flag in the loop slot never makes a sound loop: the game passes true there for one-off sounds (clicks, hits,
// footsteps), and a caller that wants a loop sets the loop of the source it gets back.
public static class SoundEffectManager
{
    private const float FadeOutDuration = 1f;

    private static readonly List<AudioSource> pool = new List<AudioSource>();
    private static readonly List<AudioSource> levelPool = new List<AudioSource>();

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
        AudioSource source = GetPooledSource(fireAndForget ? pool : levelPool);
        source.spatialBlend = 0f;
        return Play(source, clip);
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

        return PlaySound3D(clip, position, maxDistance);
    }

    public static AudioSource PlaySound3D(AudioClip clip, Vector3 position, float maxDistance = 10f, bool looping = false)
    {
        AudioSource source = GetPooledSource(pool);
        source.transform.position = position;
        source.maxDistance = maxDistance;
        source.spatialBlend = 1f;
        return Play(source, clip);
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

    private static AudioSource GetPooledSource(List<AudioSource> sources)
    {
        sources.RemoveAll(source => source == null);
        AudioSource free = sources.Find(source => !source.isPlaying);
        if (free == null)
        {
            GameObject holder = new GameObject("SoundEffect");
            if (sources == pool)
            {
                Object.DontDestroyOnLoad(holder);
            }
            free = holder.AddComponent<AudioSource>();
            sources.Add(free);
        }

        return free;
    }

    private static AudioSource Play(AudioSource source, AudioClip clip)
    {
        source.clip = clip;
        source.loop = false;
        source.volume = 1f;
        source.outputAudioMixerGroup = FXAudioChannel;
        source.Play();
        return source;
    }
}
