// Stand-in for UnityEngine (Unity audio): AudioSource, AudioClip, AudioSettings; UnityEngine.Audio: AudioMixer, AudioMixerGroup.
// No sound: a source is playing while its clip would be heard, measured on the DSP clock (unscaled game time).
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int frequency { get; private set; } = 44100;

        public AudioClip()
        {
        }

        // Host: a clip with a name and a length in seconds.
        public AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
            samples = (int)(length * frequency);
        }
    }

    public static class AudioSettings
    {
        public static double dspTime => Time.s_Unscaled;
    }

    public class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        float m_Pitch = 1f, m_Seek;
        bool m_Playing;
        // The main clip plays from clip position m_Offset at DSP time m_StartAt; one-shots are heard until m_OneShotEnd.
        double m_StartAt, m_Offset, m_OneShotEnd = double.MinValue;

        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        static double Now => AudioSettings.dspTime;

        public AudioClip clip
        {
            get => m_Clip;
            set
            {
                if (value == m_Clip) return;
                m_Clip = value;
                m_Playing = false;
                m_Seek = 0f;
            }
        }

        public float pitch
        {
            get => m_Pitch;
            set
            {
                if (m_Playing && Now > m_StartAt)
                {
                    m_Offset = Position();
                    m_StartAt = Now;
                }
                m_Pitch = value;
            }
        }

        // Unwrapped position in the main clip, in seconds.
        double Position() => m_Offset + Math.Max(0.0, Now - m_StartAt) * Math.Abs(m_Pitch);

        bool MainPlaying()
        {
            if (!m_Playing) return false;
            if (m_Clip == null || m_Clip.length <= 0f || !loop && Position() >= m_Clip.length)
            {
                m_Playing = false;
                m_Seek = 0f;
            }
            return m_Playing;
        }

        public bool isPlaying => MainPlaying() || Now < m_OneShotEnd;

        public float time
        {
            get
            {
                if (!MainPlaying()) return m_Seek;
                double p = Position();
                return (float)(loop ? p % m_Clip.length : p);
            }
            set
            {
                if (MainPlaying())
                {
                    m_Offset = value;
                    m_StartAt = Math.Max(Now, m_StartAt);
                }
                else m_Seek = value;
            }
        }

        public void Play() => PlayScheduled(Now);

        public void PlayScheduled(double time)
        {
            m_Playing = true;
            m_StartAt = time;
            m_Offset = m_Seek;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        // Host/tests: each one-shot as it starts (nothing is heard, so this is how a sound is seen).
        public static event Action<AudioSource, AudioClip> OneShotPlayed;

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null || m_Pitch == 0f) return;
            OneShotPlayed?.Invoke(this, clip);
            m_OneShotEnd = Math.Max(m_OneShotEnd, Now + clip.length / Math.Abs(m_Pitch));
        }

        public void Stop()
        {
            m_Playing = false;
            m_Seek = 0f;
            m_OneShotEnd = double.MinValue;
        }

        void OnEnable()
        {
            if (playOnAwake && m_Clip != null) Play();
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();

        public bool SetFloat(string name, float value)
        {
            m_Floats[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) => m_Floats.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        AudioMixer m_Mixer;

        public AudioMixerGroup()
        {
        }

        // Host: a group of the given mixer (a blank group gets a mixer of its own).
        public AudioMixerGroup(AudioMixer mixer)
        {
            m_Mixer = mixer;
        }

        public AudioMixer audioMixer => m_Mixer ??= new AudioMixer();
    }
}
