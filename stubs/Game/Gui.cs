// Stand-in for the game's main menu, messages, chat, console, camera, music and translations.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;
    public InputField m_newWorldName;
    public GameObject m_createWorldPanel;

    // The main menu: "New world" opens the create-world panel with its name field and "Done".
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        m_createWorldPanel = Ui("CreateWorld", transform, typeof(Image));
        m_newWorldName = Ui("WorldName", m_createWorldPanel.transform, typeof(Image), typeof(InputField)).GetComponent<InputField>();
        m_newWorldName.textComponent = Ui("Text", m_newWorldName.transform, typeof(Text)).GetComponent<Text>();
        Button("Done", m_createWorldPanel.transform, OnNewWorldDone);
        m_createWorldPanel.SetActive(false);
        Button("New world", transform, () =>
        {
            m_createWorldPanel.SetActive(true);
            m_newWorldName.ActivateInputField();
        });
    }

    private static GameObject Ui(string name, Transform parent, params System.Type[] types)
    {
        var go = new GameObject(name, types);
        go.transform.SetParent(parent, false);
        return go;
    }

    private static void Button(string label, Transform parent, UnityAction onClick)
    {
        GameObject go = Ui(label, parent, typeof(Image), typeof(Button));
        go.GetComponent<Button>().onClick.AddListener(onClick);
        Ui("Text", go.transform, typeof(Text)).GetComponent<Text>().text = label;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnNewWorldDone()
    {
        string name = m_newWorldName.text;
        if (!World.HaveWorld(name)) World.GetCreateWorld(name);
        m_newWorldName.text = "";
        m_createWorldPanel.SetActive(false);
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public readonly List<string> m_messages = new List<string>();

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text)
    {
        m_messages.Add(text);
        System.Console.WriteLine("[" + type + "] " + text);
    }
}

public class Chat : MonoBehaviour
{
    public static Chat instance;
    private void Awake() => instance = this;
    /// <summary>
    /// Chat never has focus, and the console, inventory and menu are never visible in this stub; in
    /// the game these follow whether each window is open.
    /// </summary>
    public bool HasFocus() => false;
}

public class Console : MonoBehaviour
{
    public static bool IsVisible() => false;
}

public class InventoryGui : MonoBehaviour
{
    public static bool IsVisible() => false;
}

public class Menu : MonoBehaviour
{
    public static bool IsVisible() => false;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public float m_minWaterDistance = 0.3f;

    private void Awake() => instance = this;

    // At the player's eyes along the look direction, kept above the water.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        Vector3 pos = player.transform.position + Vector3.up * 1.6f;
        pos.y = Mathf.Max(pos.y, ZoneSystem.instance.m_waterLevel + m_minWaterDistance);
        transform.position = pos;
        transform.rotation = Quaternion.LookRotation(player.m_lookDir);
        UpdateMouseCapture();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        // The cursor is locked every frame here, while the game releases it when a menu or window
        // is open.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
}

public class MusicMan : MonoBehaviour
{
    [System.Serializable]
    public class NamedMusic
    {
        public string m_name;
        public AudioClip[] m_clips;
        public float m_volume = 1f;
    }

    public static MusicMan instance;
    public static float m_masterMusicVolume = 1f;
    public List<NamedMusic> m_music = new List<NamedMusic>();
    public AudioMixerGroup m_musicMixer;
    private AudioSource m_musicSource;

    private void Awake()
    {
        instance = this;
        m_musicSource = gameObject.AddComponent<AudioSource>();
        m_musicSource.loop = true;
    }

    // The world music: the first track, on a loop.
    private void Update()
    {
        if (m_musicSource.isPlaying || Player.m_localPlayer == null) return;
        m_musicSource.clip = m_music[0].m_clips[0];
        m_musicSource.Play();
    }
}

public class Localization
{
    public static Localization instance;
    public readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    // "$token" words with a translation are replaced; the others stay as they are.
    public string Localize(string text) =>
        Regex.Replace(text, @"\$\w+", m => m_translations.TryGetValue(m.Value.Substring(1), out string t) ? t : m.Value);
}
