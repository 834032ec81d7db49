using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using MEC;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
	#region Properties

	// Cached Components
	private AudioSource musicSource;

	[Header("Audio Mixer Groups")]
	[SerializeField] private AudioMixerGroup AMG_Music;
	public AudioMixerGroup AMG_Sound_Default;
	public AudioMixerGroup AMG_Sound_Underwater;
	public const float SoundEffectsSpatialBlend = 0.75f;

	[Header("Track List")]
	[SerializeField] private List<MusicSong> Songs;

	private const float MusicFadeDuration = 0.5f;
	public const float MusicBarDuration = 1.7142857f;

	public float MusicPlayTime => musicSource.time;
	/// <summary>
	/// Whole bars elapsed in the current music clip, e.g. 5 s / 1.7142857 s = 2.9, truncated to bar
	/// 2.
	/// </summary>
	public int MusicBarNumber => (int)(MusicPlayTime / MusicBarDuration);

	// One-shot audio sources for quick sound effects in world. These exist so that we can pass on AMG_Sound_Default instead of AMG_Sound_Underwater when spawning an audio source
	private const int OneShotAudioSourcePoolSize = 30;
	private AudioSource[] oneshotPool = new AudioSource[OneShotAudioSourcePoolSize];
	/// <summary>
	/// Inverse of VolumeToAttenuation: -40 dB gives (1 - 0.5)^2 = 0.25.
	/// </summary>
	public float AttenuationToVol(float attenuation) => Mathf.Pow(-(attenuation / -80 - 1), 2);
	/// <summary>
	/// Maps linear volume 0..1 to mixer dB on a square-root curve: 1 gives 0 dB, 0.25 gives -40 dB,
	/// 0 gives -80 dB.
	/// </summary>
	public float VolumeToAttenuation(float vol) => (1 - Mathf.Sqrt(vol)) * -80;

	private static AudioManager _instance;
	public static AudioManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = (AudioManager)FindObjectOfType(typeof(AudioManager));
			}
			return _instance;
		}
	}
	#endregion

	#region Unity Inspector Methods

	private void Awake()
	{
		// Any AudioManager created after the persistent one destroys itself. The return keeps this
		// object from caching components or building a second pool.
		if (FindObjectsOfType<AudioManager>().Count() > 1)
		{
			DestroyImmediate(gameObject);
			return;
		}

		DontDestroyOnLoad(gameObject);

		// Cache components
		musicSource = GetComponent<AudioSource>();
		musicSource.outputAudioMixerGroup = AMG_Music;
		musicSource.playOnAwake = false;
		musicSource.loop = true;

		// Create OneShotAudio gameobject as a child of AudioManager
		GameObject OneShotAudioPool = new GameObject();
		OneShotAudioPool.name = "OneShotAudioPool";
		OneShotAudioPool.transform.parent = transform;
		OneShotAudioPool.transform.localPosition = Vector3.zero;

		// Initialize pool of audiosources for one-shot audio
		for (int i = 0; i < OneShotAudioSourcePoolSize; i++)
		{
			GameObject OneShotAudioObject = new GameObject();
			OneShotAudioObject.transform.parent = OneShotAudioPool.transform;
			OneShotAudioObject.name = "OneShotAudio";
			OneShotAudioObject.transform.localPosition = Vector3.zero;
			oneshotPool[i] = OneShotAudioObject.AddComponent<AudioSource>();
			oneshotPool[i].playOnAwake = false;
			oneshotPool[i].outputAudioMixerGroup = AMG_Sound_Default;
			oneshotPool[i].spatialBlend = SoundEffectsSpatialBlend;
			// An inactive pool object means a free source. PlayClipAtPosition takes the first
			// inactive one, and Update deactivates sources once they finish.
			OneShotAudioObject.SetActive(false);
		}
	}

	private void Start()
	{
		SceneManager.sceneLoaded += OnSceneLoaded;

		// Special case, since the audio managers for all other scenes are instantiated when the scene loads, but the audio manager on the menu scene is a singleton that persists across scenes
		OnSceneLoaded(SceneManager.GetSceneByPath("Menu"), LoadSceneMode.Single); 
	}

	private void Update()
	{
		// Returns finished one-shot sources to the pool.
		foreach (AudioSource source in oneshotPool)
		{
			if (!source.isPlaying)
			{ 
				source.gameObject.SetActive(false);
			}
		}
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		// Apply saved volume settings
		AMG_Music.audioMixer.SetFloat("VolumeMusic", VolumeToAttenuation(SaveLoad.Settings_VolumeMusic / 100f));
		AMG_Sound_Default.audioMixer.SetFloat("VolumeSound", VolumeToAttenuation(SaveLoad.Settings_VolumeSound / 100f));

		// Route every other audio source in the scene to the default sound channel
		foreach (AudioSource source in FindObjectsOfType<AudioSource>().Where(a => a != musicSource))
		{
			source.outputAudioMixerGroup = AMG_Sound_Default;
			source.spatialBlend = SoundEffectsSpatialBlend;
		}
	}
	#endregion

	#region Gameplay

	public void PlayTheme(SongType song, bool playIntro)
	{
		// Get Audio By Enum. Lol
		MusicSong musicSong = Songs.FirstOrDefault(s => s.Song == song);

		// Don't do music stuff if the song's already playing
		if (musicSource.isPlaying)
		{
			if (musicSource.clip == musicSong.ClipIntro ||
				musicSource.clip == musicSong.ClipMain)
			{
				return;
			}
		}

		// otherwise
		musicSource.Stop();
		// Restores volume after FadeOutMusicVolume left it at 0.
		musicSource.volume = 1;
		musicSource.clip = musicSong.ClipMain;
		if (playIntro)
		{
			// The intro plays as a one-shot while the looping main clip is scheduled on the DSP
			// clock to start exactly when the intro ends.
			musicSource.PlayOneShot(musicSong.ClipIntro);
			musicSource.PlayScheduled(AudioSettings.dspTime + musicSong.ClipIntro.length);
		}
		else musicSource.Play();
	}

	public CoroutineHandle FadeOutMusicVolume()
	{
		// Fade out music volume

		return musicSource.FadeVolume(musicSource.volume, 0, MusicFadeDuration);
	}
	public void ApplySettings_Volume_Music(int newVolume)
	{
		// Convert 0-100 value to float (0, 1)
		float volume = newVolume / 100f;

		// set attenuation of audio channel according to new volume
		float attenuationNew = VolumeToAttenuation(volume);
		AMG_Music.audioMixer.SetFloat("VolumeMusic", attenuationNew);
	}
	public void ApplySettings_Volume_Sound(int newVolume)
	{
		// Convert 0-100 value to float (0, 1)
		float volume = newVolume / 100f;

		// set attenuation of SoundEffect audio channel according to new volume
		float attenuationNew = VolumeToAttenuation(volume);
		AMG_Sound_Default.audioMixer.SetFloat("VolumeSound", attenuationNew);
	}

	public void PlayClipAtPosition(AudioClip clip, Vector3 position, float volume, float pitch = 1f, bool ignoreUnderwater = false)
	{
		// With all 30 sources busy, the sound is dropped rather than cutting off a playing one.
		AudioSource oneshotSource = oneshotPool.FirstOrDefault(a => !a.gameObject.activeSelf);

		// If there are no available One-Shot audio objects, then just ignore this call
		if (oneshotSource == null)
		{
			return;
		}

		// Set all values
		oneshotSource.name = "OneShotAudio: " + clip;
		oneshotSource.clip = clip;
		oneshotSource.transform.position = position;
		oneshotSource.volume = volume;
		oneshotSource.pitch = pitch;
		oneshotSource.spatialBlend = SoundEffectsSpatialBlend;

		// Uses the position assigned above, so that assignment must come first.
		bool underwater = Water.PointIsUnderwater(oneshotSource.transform.position);
		oneshotSource.outputAudioMixerGroup = underwater ? AMG_Sound_Underwater : AMG_Sound_Default;

		if (ignoreUnderwater)
		{
			oneshotSource.outputAudioMixerGroup = AMG_Sound_Default;
		}

		// Play
		oneshotSource.gameObject.SetActive(true);
		oneshotSource.Play();
	}
	#endregion
}
