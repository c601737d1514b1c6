// The example host: plays the loader and the game (the stand-ins in stubs/) and reads one line a
// frame: keys, holds, aims, clicks, typing, worlds and "screen".
using System;
using System.Globalization;
using System.Linq;
using BepInEx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    /// <summary>
    /// Boots in the working directory, then runs each line from standard input until ReadLine
    /// returns null at the end of input.
    /// </summary>
    public static void Main()
    {
        Boot(Environment.CurrentDirectory);
        for (string line; (line = System.Console.ReadLine()) != null;) Run(line);
    }

    /// <summary>
    /// GameRootPath is set first because the plugin's base constructor builds its config and plugin
    /// paths from it while Chainloader.Load adds the plugin.
    /// </summary>
    public static void Boot(string root)
    {
        Paths.GameRootPath = root;
        Chainloader.Load(typeof(CreativeMode.Plugin));
        StandIn.Boot();
    }

    private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Only objects active in the hierarchy that hold a pointer handler or a Selectable match, so a
    /// label sharing a button's name is passed over. Gives null when none matches.
    /// </summary>
    private static GameObject Find(string name) => Engine.Objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy
        && (o.GetComponent<IEventSystemHandler>() != null || o.GetComponent<Selectable>() != null));

    public static void Run(string line)
    {
        // Splitting with a count of 2 keeps spaces in the argument: "type my world" gives the
        // command "type" and the argument "my world".
        string[] w = line.Trim().Split(' ', 2);
        string arg = w.Length > 1 ? w[1] : "";
        // Every command, even a click that finds nothing, ends by running this many frames. Only
        // wait changes it, and "wait 0" runs none.
        int frames = 1;
        switch (w[0])
        {
            case "": break;
            case "wait": frames = int.Parse(arg); break;
            // Key names parse as KeyCode member names, case-sensitive, and an unknown name throws.
            // A held key stays in the set over later lines until it is released.
            case "hold": Input.held.Add(Enum.Parse<KeyCode>(arg)); break;
            case "release": Input.held.Remove(Enum.Parse<KeyCode>(arg)); break;
            case "start": StandIn.StartWorld(arg); break;
            case "logout": StandIn.Logout(); break;
            case "screen": Screen(); break;
            case "type": InputField.focused.text += arg; break;
            // Aims from eye height, 1.6 m above the player's position: a player at (0, 0, 0) given
            // "aim 0 1.6 10" gets the look direction (0, 0, 1). This needs a local player.
            case "aim":
                Player p = Player.m_localPlayer;
                string[] v = arg.Split(' ');
                p.m_lookDir = (new Vector3(F(v[0]), F(v[1]), F(v[2])) - p.transform.position - Vector3.up * 1.6f).normalized;
                break;
            case "click":
            case "hover":
                // A trailing " right" (six characters) picks the right button: "click Done right"
                // looks up "Done", and name then differs from arg.
                string name = arg.EndsWith(" right") ? arg.Substring(0, arg.Length - 6) : arg;
                GameObject go = Find(name);
                var e = new PointerEventData { button = name != arg ? PointerEventData.InputButton.Right : PointerEventData.InputButton.Left };
                // A hover only sends pointer-enter. A click tries a pointer-click handler first,
                // then flips a Toggle, then invokes a Button's onClick.
                if (go == null) System.Console.WriteLine("No " + name);
                else if (w[0] == "hover") go.GetComponent<IPointerEnterHandler>()?.OnPointerEnter(e);
                else if (go.GetComponent<IPointerClickHandler>() is IPointerClickHandler h) h.OnPointerClick(e);
                else if (go.GetComponent<Toggle>() is Toggle t) t.isOn = !t.isOn;
                else go.GetComponent<Button>()?.onClick.Invoke();
                break;
            default:
                // Any other line adds each of its words, as a KeyCode, to Input.pressed before the
                // frame runs, so "W Space" gives both keys. Extra spaces are skipped.
                foreach (string key in line.Split(' ', StringSplitOptions.RemoveEmptyEntries)) Input.pressed.Add(Enum.Parse<KeyCode>(key));
                break;
        }
        for (int i = 0; i < frames; i++) Engine.Frame();
    }

    /// <summary>
    /// Uses one decimal and invariant culture: (1.24, 0, -3) prints as "(1.2, 0.0, -3.0)".
    /// </summary>
    private static string V(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", v.x, v.y, v.z);

    // What a player would see, as text.
    public static void Screen()
    {
        // Each active object prints at most one line, by the first kind it matches: toggle, input
        // (with "_" when focused), button, then non-empty text. Text whose parent is a Selectable
        // is left out as that control's label.
        var o = System.Console.Out;
        o.WriteLine("--- screen ---");
        foreach (GameObject go in Engine.Objects.Where(g => g.activeInHierarchy))
        {
            if (go.GetComponent<Toggle>() is Toggle t) o.WriteLine("toggle [" + (t.isOn ? "x" : " ") + "] " + go.name);
            else if (go.GetComponent<InputField>() is InputField f) o.WriteLine("input " + go.name + ": " + f.text + (f.isFocused ? "_" : ""));
            else if (go.GetComponent<Selectable>() != null || go.GetComponent<IPointerClickHandler>() != null) o.WriteLine("button " + go.name);
            else if (go.GetComponent<Text>() is Text x && x.text.Length > 0 && go.transform.parent?.GetComponent<Selectable>() == null) o.WriteLine("text " + x.text);
        }
        Player p = Player.m_localPlayer;
        // In the menu there is no local player, so only the interface lines above are printed.
        if (p == null) return;
        if (p.GetHoverObject()?.GetComponentInParent<Hoverable>() is Hoverable hv) o.WriteLine("hover " + hv.GetHoverText().Replace("\n", " | "));
        var rb = p.GetComponent<Rigidbody>();
        o.WriteLine("player at " + V(p.transform.position) + " velocity " + V(rb.linearVelocity) + " health " + p.m_health + " stamina " + p.m_stamina
            + " right hand " + p.GetRightItem()?.m_dropPrefab.name + " selected piece " + Localization.instance.Localize(p.GetSelectedPiece()?.m_name ?? ""));
        foreach (ItemDrop.ItemData i in p.GetInventory().GetAllItems())
            o.WriteLine("inventory " + i.m_gridPos + " " + i.m_dropPrefab.name + " x" + i.m_stack);
        // Lists active root objects other than the player, within 60 m, that have a ZNetView or
        // Renderer on them or their children.
        foreach (GameObject go in Engine.Objects.Where(g => g.transform.parent == null && g.activeInHierarchy && g != p.gameObject
            && g.GetComponentsInChildren<Component>().Any(c => c is ZNetView || c is Renderer) && (g.transform.position - p.transform.position).magnitude < 60f))
            o.WriteLine("object " + go.name + " at " + V(go.transform.position));
        Transform cam = Camera.main.transform;
        o.WriteLine("camera at " + V(cam.position));
        // Takes the first HeightmapCollider hit in the returned array within 1000 m. With none,
        // collider stays null and the line is left out.
        RaycastHit ground = Physics.RaycastAll(cam.position, cam.forward, 1000f).FirstOrDefault(h => h.collider is HeightmapCollider);
        if (ground.collider != null) o.WriteLine("ground where aimed " + V(ground.point));
        o.WriteLine("environment " + EnvMan.instance.GetCurrentEnvironment().m_name + ", time of day " + EnvMan.instance.GetDayFraction().ToString("F2", CultureInfo.InvariantCulture));
        foreach (AudioSource a in Engine.FindAll<AudioSource>().Where(a => a.isPlaying))
            o.WriteLine("audio " + a.gameObject.name + " plays " + a.clip.name + (a.mute ? " (muted)" : ""));
    }
}
