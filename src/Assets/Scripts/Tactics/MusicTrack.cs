/*
 * Plays one music clip from the Music bundle on an AudioSource that it adds to its own object,
 * routed to the music mixer group. A track is chosen by index or by asset name from the game
 * parameters. A name with no entry gets a new entry whose loop position keeps its default value.
 * Initialize must run before Play or Stop.
 */
using System;
using UnityEngine;

// A music track of the Music bundle; when it ends it plays on from its loop position.
public class MusicTrack : MonoBehaviour
{
	private AudioSource source;
	private float volume;
	private float loopPosition;
	private bool playing;

	public void Initialize(int trackIndex, float volume)
	{
		Initialize(GameParametersDatabase.Instance.MusicTracks[trackIndex], volume);
	}

	public void Initialize(string trackName, float volume)
	{
		LoopMusicData data = Array.Find(GameParametersDatabase.Instance.MusicTracks, track => track.AssetName == trackName);
		Initialize(data ?? new LoopMusicData { AssetName = trackName }, volume);
	}

	private void Initialize(LoopMusicData data, float volume)
	{
		this.volume = volume;
		loopPosition = data.LoopPosition;
		source = gameObject.AddComponent<AudioSource>();
		source.clip = GameAssetBundleManager.Load<AudioClip>(AssetCategory.Music, data.AssetName);
		source.outputAudioMixerGroup = MusicManager.Instance.MusicChannel;
	}

	public void Play()
	{
		playing = true;
		source.volume = volume;
		source.Play();
	}

	public void Stop(float fadeTime = 0f)
	{
		playing = false;
		SoundEffectManager.FadeOut(source, fadeTime);
	}

	private void Update()
	{
		// Stop clears playing first, so a fade-out that ends the source is not restarted here.
		if (playing && !source.isPlaying)
		{
			source.time = loopPosition;
			source.Play();
		}
	}
}
