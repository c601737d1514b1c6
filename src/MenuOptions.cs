using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace CreativeMode
{
    // Menu Create World: the "Creative mode" and "Super flat world" choices for the next new
    // world. FejdStartup_OnNewWorldDone stores them per world name (WorldFlags).
    internal static class MenuOptions
    {
        public static bool NewCreative;
        public static bool NewFlat;

        private static Toggle creative;
        private static Toggle flat;

        /// <summary>
        /// Adds the two toggles to the create-world panel once per panel; the menu is built anew
        /// after every logout, which destroys the old toggles with it.
        /// </summary>
        public static void Ensure()
        {
            if (FejdStartup.instance == null || creative != null) return;
            Transform panel = FejdStartup.instance.m_newWorldName.transform.parent;
            creative = MakeToggle(panel, "Creative mode", NewCreative, delegate(bool on) { NewCreative = on; });
            flat = MakeToggle(panel, "Super flat world", NewFlat, delegate(bool on) { NewFlat = on; });
        }

        public static void ResetNew()
        {
            NewCreative = false;
            NewFlat = false;
            if (creative != null) creative.isOn = false;
            if (flat != null) flat.isOn = false;
        }

        private static Toggle MakeToggle(Transform parent, string label, bool on, UnityEngine.Events.UnityAction<bool> changed)
        {
            GameObject go = new GameObject(label, typeof(RectTransform), typeof(Toggle));
            go.transform.SetParent(parent, false);
            GameObject textGo = new GameObject("Label", typeof(RectTransform), typeof(Text));
            textGo.transform.SetParent(go.transform, false);
            Text text = textGo.GetComponent<Text>();
            text.font = CreativeMenu.FindFont();
            text.text = label;
            text.fontSize = 20;
            Toggle toggle = go.GetComponent<Toggle>();
            // Set before the listener so a rebuilt menu shows the choices still pending.
            toggle.isOn = on;
            toggle.onValueChanged.AddListener(changed);
            return toggle;
        }
    }

    [HarmonyPatch(typeof(FejdStartup), "Awake")]
    internal static class FejdStartup_Awake
    {
        private static void Postfix() => MenuOptions.Ensure();
    }
}
