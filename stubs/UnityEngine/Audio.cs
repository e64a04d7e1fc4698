// Stand-in for the Unity engine's audio: clips with a length, sources that record
// what they play and keep time by Time.time, and a mixer of named groups. Nothing
// is heard.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioSource : Behaviour
    {
        public bool playOnAwake, loop;
        public float volume = 1f, pitch = 1f, spatialBlend, minDistance, maxDistance, dopplerLevel;
        public AudioRolloffMode rolloffMode;
        public AudioClip clip;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        // Every one-shot played, for the host to read.
        public readonly List<(AudioClip clip, float volumeScale)> oneShots = new List<(AudioClip, float)>();
        private float? _playStart;

        public void PlayOneShot(AudioClip oneShot, float volumeScale) => oneShots.Add((oneShot, volumeScale));
        public void Play() => _playStart = Time.time;
        public void Stop() => _playStart = null;

        public bool isPlaying => _playStart != null && clip != null && (loop || Time.time - _playStart < clip.length);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixer : Object
    {
        public readonly List<AudioMixerGroup> groups = new List<AudioMixerGroup>();
        public AudioMixerGroup[] FindMatchingGroups(string subPath) => groups.Where(g => g.name.Contains(subPath)).ToArray();
    }
}
