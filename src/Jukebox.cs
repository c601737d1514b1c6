using System.Collections.Generic;
using UnityEngine;

namespace CreativeMode
{
    /// <summary>
    /// A networked jukebox. Using a music disc on it stores the disc's track in the ZDO; every
    /// client then plays that track from the game's music list through a 3D source audible up
    /// to Range metres. Interacting stops it.
    /// </summary>
    public class Jukebox : MonoBehaviour, Hoverable, Interactable
    {
        private const string TrackKey = "cm_track";
        public const float Range = 40f;

        /// <summary>
        /// Tracks enabled jukeboxes so the music mute can check distance without a scene search.
        /// </summary>
        private static readonly List<Jukebox> All = new List<Jukebox>();

        private ZNetView nview;
        private AudioSource source;
        private string playing = "";

        private void Awake()
        {
            nview = GetComponent<ZNetView>();

            source = gameObject.AddComponent<AudioSource>();
            source.spatialBlend = 1f;                // fully 3D: direction and distance both matter in a base
            source.rolloffMode = AudioRolloffMode.Linear;
            // Full volume within 4 metres, falling linearly to silence at Range, matching the
            // radius AnyPlayingNear uses to mute the game's music.
            source.minDistance = 4f;
            source.maxDistance = Range;

            source.playOnAwake = false;

            // Route through the game's own music mixer so the player's music volume slider controls it.
            if (MusicMan.instance != null)
                source.outputAudioMixerGroup = MusicMan.instance.m_musicMixer;
        }

        /// <summary>
        /// Enable and disable keep All in step with active jukeboxes, including ones unloaded by
        /// zone changes.
        /// </summary>
        private void OnEnable() => All.Add(this);
        private void OnDisable() => All.Remove(this);

        /// <summary>
        /// True if a jukebox is playing within Range of the given point.
        /// </summary>
        public static bool AnyPlayingNear(Vector3 point)
        {
            foreach (Jukebox j in All)
                if (j != null && j.IsRealAndPlaying && (j.transform.position - point).sqrMagnitude <= Range * Range)
                    return true;
            return false;
        }

        private bool IsRealAndPlaying =>
            nview != null && nview.IsValid() && source != null && source.isPlaying;

        /// <summary>
        /// An empty string in the ZDO means stopped; that is also the value read when the view is
        /// not valid.
        /// </summary>
        private string Track =>
            nview != null && nview.IsValid() ? nview.GetZDO().GetString(TrackKey, "") : "";

        private void Update()
        {
            if (nview == null || !nview.IsValid()) return;

            string target = Track;
            // Every client follows the ZDO value, so a change made anywhere stops the old clip
            // here before the new one starts.
            if (target != playing)
            {
                playing = target;
                source.Stop();
            }

            // Restarts when the clip ends, so a track repeats, drawing a random clip from its set
            // each time, until it is cleared.
            if (playing.Length > 0 && !source.isPlaying)
                StartClip(playing);
        }

        private void StartClip(string trackName)
        {
            if (MusicMan.instance == null) return;

            // A track name with no matching entry, or one with no clips, plays nothing, and the
            // lookup is retried each frame.
            foreach (MusicMan.NamedMusic music in MusicMan.instance.m_music)
            {
                if (music == null || music.m_name != trackName || music.m_clips == null || music.m_clips.Length == 0)
                    continue;

                // Floor the per-clip volume so quiet tracks stay audible.
                source.clip = music.m_clips[UnityEngine.Random.Range(0, music.m_clips.Length)];
                source.volume = Mathf.Clamp(music.m_volume, 0.3f, 1f);
                source.Play();
                return;
            }
        }

        private void SetTrack(string trackName)
        {
            if (nview == null || !nview.IsValid()) return;

            // Claim ownership before writing the ZDO.
            nview.ClaimOwnership();
            nview.GetZDO().Set(TrackKey, trackName);
        }

        // Hoverable / Interactable
        public string GetHoverName() => "Jukebox";
        public float GetHoverOffset() => 0f;
        public string GetHoverText()
        {
            string track = Track;
            string state = track.Length > 0
                ? "Playing: " + Registry.Pretty(track) + "\n[<color=yellow><b>E</b></color>] Stop"
                : "Use a Music Disc on it to play";
            return "Jukebox\n" + state;
        }

        public bool Interact(Humanoid user, bool hold, bool alt)
        {
            if (hold) return false;

            // Returning false when nothing plays lets the interaction count as unused.
            if (Track.Length == 0) return false;   // silence isn't a thing you can stop
            SetTrack("");
            return true;
        }

        public bool UseItem(Humanoid user, ItemDrop.ItemData item)
        {
            if (item == null || item.m_dropPrefab == null) return false;

            // Music discs carry their track name after the prefix.
            string prefab = item.m_dropPrefab.name;
            // Only items whose drop prefab is named with the disc prefix are accepted; the rest of
            // the name is the track key.
            if (!prefab.StartsWith(Registry.DiscPrefix)) return false;

            SetTrack(prefab.Substring(Registry.DiscPrefix.Length));
            user.Message(MessageHud.MessageType.Center, "Now playing: " + Registry.Pretty(prefab.Substring(Registry.DiscPrefix.Length)));
            return true;
        }
    }

    /// <summary>
    /// Mutes the game's own music source while Creative music or a nearby jukebox is playing,
    /// and unmutes it once neither is.
    /// </summary>
    internal static class WorldMusicMute
    {
        /// <summary>
        /// Remembers that this class muted the source, so it only unmutes what it muted.
        /// </summary>
        private static bool wasMuted;
        private static readonly System.Reflection.FieldInfo VanillaSource =
            HarmonyLib.AccessTools.Field(typeof(MusicMan), "m_musicSource");

        public static void Tick()
        {
            AudioSource music = MusicMan.instance != null
                ? VanillaSource?.GetValue(MusicMan.instance) as AudioSource
                : null;
            // Nothing happens while the game's music source field is missing or not yet set.
            if (music == null) return;

            Player player = Player.m_localPlayer;
            bool shouldMute = CreativeMusic.On
                || (player != null && Jukebox.AnyPlayingNear(player.transform.position));

            // Muting is reapplied every tick in case the game clears it meanwhile.
            if (shouldMute)
            {
                music.mute = true;
                wasMuted = true;
            }
            else if (wasMuted)
            {
                music.mute = false;
                wasMuted = false;
            }
        }
    }
}
