// Stand-in for the game engine's web requests: file:// audio requests really decode WAV, OGG and MP3.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public Result result;
        public string error, url;
        public DownloadHandler downloadHandler;

        // Done at once: reads the local file and hands it to the download handler.
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                // Only the URL's local path is read and no network request is made, unlike Unity,
                // which also downloads http and https URLs.
                string path = new Uri(url).LocalPath;
                if (!File.Exists(path)) (result, error) = (Result.ConnectionError, "Cannot open file " + path);
                else { downloadHandler.Receive(path); result = Result.Success; }
            }
            catch (Exception e) { (result, error) = (Result.DataProcessingError, e.Message); }
            // The returned operation has isDone true from the start, whereas Unity's stays false
            // until the request finishes.
            return new UnityWebRequestAsyncOperation();
        }

        /// <summary>
        /// Disposing does nothing in this stub, unlike Unity, where it frees the request's native
        /// resources.
        /// </summary>
        public void Dispose() { }
    }

    public class DownloadHandler
    {
        internal virtual void Receive(string path) { }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        internal AudioType type;
        internal AudioClip clip;

        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.clip;

        internal override void Receive(string path)
        {
            int channels, rate;
            float[] data;
            switch (type)
            {
                case AudioType.WAV: data = Wav(File.ReadAllBytes(path), out channels, out rate); break;
                case AudioType.OGGVORBIS:
                    using (var ogg = new NVorbis.VorbisReader(path))
                        (channels, rate, data) = (ogg.Channels, ogg.SampleRate, ReadAll(ogg.ReadSamples, ogg.Channels));
                    break;
                case AudioType.MPEG:
                    using (var mp3 = new NLayer.MpegFile(path))
                        (channels, rate, data) = (mp3.Channels, mp3.SampleRate, ReadAll(mp3.ReadSamples, mp3.Channels));
                    break;
                default: throw new NotSupportedException("Unsupported audio type " + type);
            }
            if (data.Length < channels || channels <= 0) throw new InvalidDataException("No audio samples");
            clip = new AudioClip { name = Path.GetFileNameWithoutExtension(path), samples = data.Length / channels, channels = channels, frequency = rate, data = data };
        }

        private static float[] ReadAll(Func<float[], int, int, int> read, int channels)
        {
            var all = new List<float>();
            var buffer = new float[4096 * channels];
            for (int n; (n = read(buffer, 0, buffer.Length)) > 0;) all.AddRange(new ArraySegment<float>(buffer, 0, n));
            return all.ToArray();
        }

        // RIFF WAVE: the "fmt " chunk gives the format, the "data" chunk holds interleaved samples.
        private static float[] Wav(byte[] b, out int channels, out int rate)
        {
            if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
                throw new InvalidDataException("Not a WAV file");
            int format = 0, bits = 0;
            channels = rate = 0;
            for (int p = 12; p + 8 <= b.Length;)
            {
                string id = Encoding.ASCII.GetString(b, p, 4);
                long size = BitConverter.ToUInt32(b, p + 4);
                p += 8;
                if (id == "fmt ")
                {
                    format = BitConverter.ToUInt16(b, p);
                    channels = BitConverter.ToUInt16(b, p + 2);
                    rate = BitConverter.ToInt32(b, p + 4);
                    bits = BitConverter.ToUInt16(b, p + 14);
                    if (format == 0xFFFE) format = BitConverter.ToUInt16(b, p + 24);
                }
                else if (id == "data")
                {
                    Func<int, float> sample = (format, bits) switch
                    {
                        (1, 8) => i => (b[i] - 128) / 128f,
                        (1, 16) => i => BitConverter.ToInt16(b, i) / 32768f,
                        (3, 32) => i => BitConverter.ToSingle(b, i),
                        _ => throw new NotSupportedException($"Unsupported WAV format {format}, {bits} bits")
                    };
                    int width = bits / 8, n = (int)(Math.Min(size, b.Length - p) / width);
                    var data = new float[n];
                    for (int i = 0; i < n; i++) data[i] = sample(p + i * width);
                    return data;
                }
                p += (int)(size + (size & 1));
            }
            throw new InvalidDataException("No WAV data chunk");
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest { url = uri, downloadHandler = new DownloadHandlerAudioClip { type = audioType } };
    }
}
