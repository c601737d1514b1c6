/*
 * Loads every .ogg, .wav and .mp3 file in the music folder and plays them as a shuffled background
 * playlist. Toggle attaches a single shared component to the plugin's game object the first time
 * it runs, then either stops playback or starts a coroutine that loads the files one request at a
 * time into tracks. PlayNext takes indices from a shuffled order list and reshuffles once the list
 * runs out, so each track plays once per pass. Update keeps the volume in step with the game's
 * music volume and moves to the next track when the source stops.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace CreativeMode
{
    /// <summary>
    /// Creative background music. Audio files (.mp3 / .ogg / .wav) in the music folder beside the
    /// mod's dll are read at runtime when toggled on, then shuffled and played one after another.
    /// </summary>
    internal class CreativeMusic : MonoBehaviour
    {
        /// <summary>
        /// Stays null until the first Toggle and is reused after that.
        /// </summary>
        private static CreativeMusic instance;
        /// <summary>
        /// Set to true only after a load yields at least one clip. The world music mute reads it.
        /// </summary>
        public static bool On { get; private set; }

        public static string MusicFolder =>
            Path.Combine(Path.GetDirectoryName(Plugin.Instance.Info.Location), "music");

        public static void Toggle()
        {
            if (instance == null)
                instance = Plugin.Instance.gameObject.AddComponent<CreativeMusic>();

            // While a load is running, On is still false, so toggling again reaches StartLoading,
            // which returns at once.
            if (On)
                instance.Stop();
            else
                instance.StartLoading();
        }

        private readonly List<AudioClip> tracks = new List<AudioClip>();
        private readonly List<int> order = new List<int>();
        private AudioSource source;
        private bool loading;

        private void Awake()
        {
            source = gameObject.AddComponent<AudioSource>();
            // Zero gives 2D audio, so the volume does not depend on where the listener is.
            source.spatialBlend = 0f;
            source.playOnAwake = false;
        }

        private static void Tell(string message)
        {
            Plugin.Log.LogInfo(message);
            Player.m_localPlayer?.Message(MessageHud.MessageType.TopLeft, message);
        }

        private void Stop()
        {
            On = false;
            // The loaded clips are kept here, but the next toggle reloads them from disk anyway.
            source.Stop();
        }

        private void StartLoading()
        {
            // Stops a second coroutine from filling tracks while one is still loading.
            if (loading) return;
            // Creates the folder if it is missing, so GetFiles below has a folder to read on first
            // use.
            Directory.CreateDirectory(MusicFolder);
            StartCoroutine(LoadAndPlay());
        }

        private IEnumerator LoadAndPlay()
        {
            loading = true;
            // The clips of an earlier load are destroyed, since the engine does not free them.
            foreach (AudioClip old in tracks) Destroy(old);
            tracks.Clear();
            order.Clear();

            string[] files = Directory.GetFiles(MusicFolder);
            int failed = 0;

            foreach (string file in files)
            {
                AudioType type;
                switch (Path.GetExtension(file).ToLowerInvariant())
                {
                    case ".ogg": type = AudioType.OGGVORBIS; break;
                    case ".wav": type = AudioType.WAV; break;
                    case ".mp3": type = AudioType.MPEG; break;
                    default: continue;
                }

                // The web request needs a URI, so the local path becomes a file URI.
                string url = new System.Uri(file).AbsoluteUri;
                using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(url, type))
                {
                    // Suspends until this file finishes, so files load one after another.
                    yield return request.SendWebRequest();

                    if (request.result != UnityWebRequest.Result.Success)
                    {
                        failed++;
                        Plugin.Log.LogWarning("Could not load " + file + ": " + request.error);
                        continue;
                    }

                    AudioClip clip = DownloadHandlerAudioClip.GetContent(request);
                    if (clip == null || clip.length <= 0f)
                    {
                        Destroy(clip);
                        failed++;
                        continue;
                    }

                    clip.name = Path.GetFileNameWithoutExtension(file);
                    tracks.Add(clip);
                }
            }

            // Cleared before the empty check, so a later toggle can try again after files are
            // added.
            loading = false;

            if (tracks.Count == 0)
            {
                // Files with other extensions are skipped without counting as failures, so this
                // branch tells unreadable files apart from an empty folder.
                Tell(failed > 0
                    ? "Creative music: none of your files could be loaded (see the BepInEx log)"
                    : "Creative music: no tracks found. Add .ogg/.wav/.mp3 files to the music folder.");
                yield break;
            }

            On = true;
            Tell("Creative music ON (" + tracks.Count + " track" + (tracks.Count == 1 ? "" : "s") + ")");
            PlayNext();
        }

        private void PlayNext()
        {
            if (order.Count == 0)
            {
                for (int i = 0; i < tracks.Count; i++) order.Add(i);
                for (int i = order.Count - 1; i > 0; i--)    // Fisher–Yates: a fresh shuffle each pass
                {
                    int j = Random.Range(0, i + 1);
                    int t = order[i]; order[i] = order[j]; order[j] = t;
                }
            }

            // Taking the last entry means RemoveAt shifts no elements.
            int next = order[order.Count - 1];
            order.RemoveAt(order.Count - 1);

            source.clip = tracks[next];
            // With a single track the clip loops and never stops. With more than one, looping is
            // off so isPlaying goes false and Update advances.
            source.loop = tracks.Count == 1;
            // A master volume of zero or less falls back to 0.6, and larger values clamp to 1. For
            // example, 0 gives 0.6 and 1.4 gives 1.
            source.volume = Mathf.Clamp01(MusicMan.m_masterMusicVolume > 0f ? MusicMan.m_masterMusicVolume : 0.6f);
            source.Play();

            Tell("Now playing: " + tracks[next].name);
        }

        private void Update()
        {
            if (!On) return;

            source.volume = Mathf.Clamp01(MusicMan.m_masterMusicVolume > 0f ? MusicMan.m_masterMusicVolume : 0.6f);

            // PlayNext needs at least one track, because with an empty order it would read
            // order[-1].
            if (!source.isPlaying && tracks.Count > 0)
                PlayNext();
        }
    }
}
