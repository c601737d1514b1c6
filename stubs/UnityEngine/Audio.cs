// Stand-in for the game engine's audio: sources and clips hold their values and time; nothing is heard.
namespace UnityEngine
{
    /// <summary>
    /// AudioClip.Create stores the PCM callbacks without calling them, where Unity calls the reader
    /// to fill the samples; isPlaying here only compares Time.time with the start time and the clip
    /// length.
    /// </summary>
    public enum AudioType { UNKNOWN, MPEG, OGGVORBIS, WAV }
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioClip : Object
    {
        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        public int samples, channels, frequency;
        public float[] data;
        internal PCMReaderCallback reader;
        internal PCMSetPositionCallback seek;

        public float length => samples / (float)frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream,
            PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback) =>
            new AudioClip
            {
                name = name, samples = lengthSamples, channels = channels, frequency = frequency,
                data = stream ? null : new float[lengthSamples * channels],
                reader = pcmreadercallback, seek = pcmsetpositioncallback
            };
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            Create(name, lengthSamples, channels, frequency, stream, null, null);
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, mute, playOnAwake;
        public float volume = 1f, spatialBlend, minDistance, maxDistance;
        public AudioRolloffMode rolloffMode;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        private bool played;
        private float start;

        public void Play() => PlayDelayed(0f);
        public void PlayDelayed(float delay) { played = clip != null; start = Time.time + delay; }
        public void Stop() => played = false;

        public bool isPlaying => played && clip != null && (loop || Time.time - start < clip.length);
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}
