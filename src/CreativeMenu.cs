/*
 * Builds and drives an in-game item browser overlay: the first open creates a screen-space canvas
 * with category tabs, a search box, an icon grid of item prefabs, and two extra panels for
 * weather/time and music. Toggle and Close find the single component on the plugin's GameObject
 * and go through SetOpen, which is the only writer of the static Open flag. The two Harmony
 * patches read that flag to stop mouse capture and player input while the menu is showing. Tab
 * clicks and search edits both lead to Refilter, which picks the visible panel and shows or hides
 * each item button. Clicking an item button goes through ItemSlotHandler to Give, which adds the
 * item to the local player's inventory.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CreativeMode
{
    public class CreativeMenu : MonoBehaviour
    {
        /// <summary>
        /// Static so that Close, Update and the Harmony patches can read the state without a
        /// component reference; only SetOpen writes it.
        /// </summary>
        public static bool Open { get; private set; }

        /// <summary>
        /// Tab labels, laid out left to right in this order. "All" turns off category filtering,
        /// and "Weather" and "Fun Stuff" make Refilter show their own panels instead of the item
        /// grid. Every other label only finds items if it matches a string from CategoryOf or from
        /// the prefix checks in BuildItemButtons.
        /// </summary>
        private static readonly string[] Categories = { "All", "Weapons", "Armor", "Tools", "Food", "Materials", "Trophies", "Misc", "Eggs", "Discs", "Special", "Weather", "Fun Stuff" };

        /// <summary>
        /// Canvas created by Build; while it is null the UI has not been built, and SetOpen uses
        /// that to build it on the first open.
        /// </summary>
        private GameObject root;
        private InputField search;
        /// <summary>
        /// Current tab label, compared as a plain string in Refilter.
        /// </summary>
        private string category = "All";
        /// <summary>
        /// One entry per item button, filled once by BuildItemButtons and walked by Refilter on
        /// every tab or search change.
        /// </summary>
        private readonly System.Collections.Generic.List<Entry> entries = new System.Collections.Generic.List<Entry>();
        /// <summary>
        /// The item scroll view, weatherPanel and funPanel share one area of the panel, and
        /// Refilter keeps exactly one of the three active.
        /// </summary>
        private GameObject scrollGo;
        private GameObject weatherPanel;
        private GameObject funPanel;
        private Text musicLabel;
        /// <summary>
        /// Set by BuildWeather, so its buttons are created only once: the first time the Weather
        /// tab is shown while EnvMan exists.
        /// </summary>
        private bool weatherBuilt;
        /// <summary>
        /// Bottom text line that starts as the usage hint and is overwritten with the name of the
        /// item slot under the pointer.
        /// </summary>
        private Text hoverLabel;
        /// <summary>
        /// Resolved at the start of Build, because MakeText assigns this font to every label it
        /// creates.
        /// </summary>
        private Font font;

        /// <summary>
        /// Ties one grid button to the strings Refilter matches: its category for the tab filter,
        /// and both names for the search.
        /// </summary>
        private class Entry
        {
            public GameObject Button;
            public string PrefabName;
            public string DisplayName;
            public string Category;
        }

        /// <summary>
        /// Adds the component to the plugin's GameObject on first use, so later Toggle and Close
        /// calls find the same instance. The new state is the inverse of the static flag.
        /// </summary>
        public static void Toggle()
        {
            CreativeMenu menu = Plugin.Instance.GetComponent<CreativeMenu>();
            if (menu == null)
            {
                menu = Plugin.Instance.gameObject.AddComponent<CreativeMenu>();
            }
            menu.SetOpen(!Open);
        }

        /// <summary>
        /// Returns early when the menu is closed. Unlike Toggle, it never creates the component.
        /// </summary>
        public static void Close()
        {
            if (!Open)
            {
                return;
            }
            CreativeMenu menu = Plugin.Instance.GetComponent<CreativeMenu>();
            if (menu != null)
            {
                menu.SetOpen(false);
            }
        }

        /// <summary>
        /// Builds the UI only on the first open. Each open then refilters, so the view matches the
        /// current tab and search text, and focuses the search field so typing goes straight into
        /// it.
        /// </summary>
        private void SetOpen(bool open)
        {
            if (open && root == null)
            {
                Build();
            }
            if (root != null)
            {
                root.SetActive(open);
            }
            Open = open;
            if (open)
            {
                Refilter();
                search.ActivateInputField();
            }
        }

        /// <summary>
        /// Runs every frame while the menu is open: Escape closes it, the music label stays in
        /// sync, and the cursor is made visible and unlocked again on every frame, not just once on
        /// open.
        /// </summary>
        private void Update()
        {
            if (!Open)
            {
                return;
            }
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                SetOpen(false);
                // Returning here stops the cursor lines below from freeing the cursor again in the
                // same frame the menu closed.
                return;
            }
            RefreshFun();
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>
        /// Maps the item type to a tab by comparing the enum value's name as a string. For example,
        /// Shield and Torch go to Weapons and Trophy goes to Trophies; any name not listed falls to
        /// Misc.
        /// </summary>
        private static string CategoryOf(ItemDrop.ItemData.SharedData s)
        {
            switch (s.m_itemType.ToString())
            {
                case "OneHandedWeapon":
                case "TwoHandedWeapon":
                case "TwoHandedWeaponLeft":
                case "Bow":
                case "Shield":
                case "Ammo":
                case "AmmoNonEquipable":
                case "Attach_Atgeir":
                case "Torch":
                    return "Weapons";
                case "Helmet":
                case "Legs":
                case "Customization":
                case "Chest":
                case "Hands":
                case "Shoulder":
                case "Utility":
                case "Trinket":
                    return "Armor";
                case "Tool":
                case "Fish":
                    return "Tools";
                case "Consumable":
                    return "Food";
                case "Material":
                    return "Materials";
                case "Trophy":
                    return "Trophies";
                default:
                    return "Misc";
            }
        }

        /// <summary>
        /// Creates the whole hierarchy once. The scaler uses a 1920x1080 reference resolution with
        /// scale-with-screen-size, so the fixed pixel sizes below scale with the window.
        /// </summary>
        private void Build()
        {
            font = FindFont();

            root = new GameObject("CreativeMenuCanvas", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            // Keeps the canvas across scene loads, so root stays valid for later opens.
            DontDestroyOnLoad(root);
            Canvas canvas = root.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws this overlay above screen-space canvases that have a
            // lower order.
            canvas.sortingOrder = 500;
            CanvasScaler scaler = root.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);

            GameObject panel = MakeImage("Panel", root.transform, new Color(0.08f, 0.07f, 0.06f, 0.96f));
            // A centred 1400x760 panel; every other element is a child anchored to its edges.
            Rect(panel, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), Vector2.zero, new Vector2(1400f, 760f));

            GameObject title = MakeText("Title", panel.transform, "Creative Items", 30, TextAnchor.MiddleLeft);
            // Stretched across the top with 20 px inset on each side, centred 30 px below the top
            // edge.
            Rect(title, new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(0f, -30f), new Vector2(-40f, 50f));

            GameObject searchBox = MakeImage("Search", panel.transform, new Color(0.18f, 0.16f, 0.14f, 1f));
            // Anchored to the top-right corner with its centre 190 px from the right edge, so the
            // 340 px box ends 20 px from that edge.
            Rect(searchBox, new Vector2(1f, 1f), new Vector2(1f, 1f), new Vector2(-190f, -30f), new Vector2(340f, 40f));
            GameObject text = MakeText("Text", searchBox.transform, "", 22, TextAnchor.MiddleLeft);
            Stretch(text, 10f, 4f);
            GameObject placeholder = MakeText("Placeholder", searchBox.transform, "Search...", 22, TextAnchor.MiddleLeft);
            placeholder.GetComponent<Text>().color = new Color(1f, 1f, 1f, 0.4f);
            Stretch(placeholder, 10f, 4f);
            // The InputField is added after its text and placeholder children exist so they can be
            // wired in. Every edit re-runs Refilter.
            search = searchBox.AddComponent<InputField>();
            search.textComponent = text.GetComponent<Text>();
            search.placeholder = placeholder.GetComponent<Text>();
            search.onValueChanged.AddListener(delegate(string _) { Refilter(); });

            float tabX = 20f;
            foreach (string name in Categories)
            {
                // A per-iteration copy, so each tab's delegate keeps its own label.
                string captured = name;
                float width = 98f;
                GameObject tab = MakeButton(panel.transform, captured, 20, new Color(0.25f, 0.2f, 0.15f, 1f), delegate
                {
                    category = captured;
                    Refilter();
                });
                // Tabs form one row with left edges at 20, 124, 228, and so on (104 px apart). The
                // thirteenth tab ends at 20 + 12*104 + 98 = 1366, inside the 1400 px panel.
                Rect(tab, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(tabX + width / 2f, -85f), new Vector2(width, 36f));
                tabX += width + 6f;
            }

            GameObject scroll = MakeImage("Scroll", panel.transform, new Color(0f, 0f, 0f, 0.25f));
            scrollGo = scroll;

            weatherPanel = MakeImage("WeatherPanel", panel.transform, new Color(0f, 0f, 0f, 0.25f));
            Rect(weatherPanel, new Vector2(0f, 0f), new Vector2(1f, 1f), Vector2.zero, Vector2.zero);
            // These offsets leave 20 px at each side, 60 px at the bottom for the hover text and
            // 120 px at the top for the title, search box and tabs. The fun panel and the item
            // scroll view use the same values, so all three fill the same area.
            weatherPanel.GetComponent<RectTransform>().offsetMin = new Vector2(20f, 60f);
            weatherPanel.GetComponent<RectTransform>().offsetMax = new Vector2(-20f, -120f);
            GridLayoutGroup wgrid = weatherPanel.AddComponent<GridLayoutGroup>();
            wgrid.cellSize = new Vector2(250f, 48f);
            wgrid.spacing = new Vector2(10f, 10f);
            wgrid.padding = new RectOffset(14, 14, 14, 14);
            // Hidden until Refilter selects the Weather tab; its buttons are added later by
            // BuildWeather.
            weatherPanel.SetActive(false);

            funPanel = MakeImage("FunPanel", panel.transform, new Color(0f, 0f, 0f, 0.25f));
            Rect(funPanel, new Vector2(0f, 0f), new Vector2(1f, 1f), Vector2.zero, Vector2.zero);
            funPanel.GetComponent<RectTransform>().offsetMin = new Vector2(20f, 60f);
            funPanel.GetComponent<RectTransform>().offsetMax = new Vector2(-20f, -120f);
            GridLayoutGroup fgrid = funPanel.AddComponent<GridLayoutGroup>();
            fgrid.cellSize = new Vector2(420f, 60f);
            fgrid.spacing = new Vector2(10f, 10f);
            fgrid.padding = new RectOffset(14, 14, 14, 14);
            funPanel.SetActive(false);
            // Unlike the weather buttons, these are created right away, because BuildFun does not
            // read EnvMan.
            BuildFun();

            // The offsets set on the next two lines override this position and size, giving the
            // same rectangle as the two other panels.
            Rect(scroll, new Vector2(0f, 0f), new Vector2(1f, 1f), new Vector2(0f, -20f), new Vector2(-40f, -230f));
            scroll.GetComponent<RectTransform>().offsetMin = new Vector2(20f, 60f);
            scroll.GetComponent<RectTransform>().offsetMax = new Vector2(-20f, -120f);
            // Clips grid buttons that are scrolled outside the viewport.
            scroll.AddComponent<RectMask2D>();
            // Content is anchored to the top and stretched to the viewport width. The
            // ContentSizeFitter sets its height to the grid's preferred height, so the ScrollRect
            // has a content height to scroll.
            GameObject content = new GameObject("Content", typeof(RectTransform), typeof(GridLayoutGroup), typeof(ContentSizeFitter));
            content.transform.SetParent(scroll.transform, false);
            RectTransform contentRT = content.GetComponent<RectTransform>();
            contentRT.anchorMin = new Vector2(0f, 1f);
            contentRT.anchorMax = new Vector2(1f, 1f);
            contentRT.pivot = new Vector2(0.5f, 1f);
            contentRT.sizeDelta = Vector2.zero;
            GridLayoutGroup grid = content.GetComponent<GridLayoutGroup>();
            grid.cellSize = new Vector2(64f, 64f);
            grid.spacing = new Vector2(6f, 6f);
            grid.padding = new RectOffset(8, 8, 8, 8);
            content.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            ScrollRect scrollRect = scroll.AddComponent<ScrollRect>();
            scrollRect.content = contentRT;
            // Vertical scrolling only; the grid wraps rows to the viewport width.
            scrollRect.horizontal = false;
            scrollRect.scrollSensitivity = 40f;

            GameObject hover = MakeText("Hover", panel.transform, "Click: full stack   Shift/Right-click: 1", 22, TextAnchor.MiddleLeft);
            Rect(hover, new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 30f), new Vector2(-40f, 40f));
            hoverLabel = hover.GetComponent<Text>();

            // Fills the grid from ObjectDB. This runs once, at the first open.
            BuildItemButtons(content.transform);
        }

        /// <summary>
        /// Skips any prefab that is null, has no ItemDrop or has no first icon, so every entry has
        /// a sprite. The category is chosen in order: egg prefix first, then disc prefix, then
        /// "CM_", and only then the item type through CategoryOf.
        /// </summary>
        private void BuildItemButtons(Transform parent)
        {
            if (ObjectDB.instance == null)
            {
                return;
            }
            foreach (GameObject go in ObjectDB.instance.m_items)
            {
                if (go == null)
                {
                    continue;
                }
                ItemDrop item = go.GetComponent<ItemDrop>();
                if (item == null)
                {
                    continue;
                }
                ItemDrop.ItemData.SharedData shared = item.m_itemData.m_shared;
                if (shared.m_icons == null || shared.m_icons.Length == 0 || shared.m_icons[0] == null)
                {
                    continue;
                }

                Entry entry = new Entry();
                entry.PrefabName = go.name;
                // Localized once, at build time. Search later matches this stored text.
                entry.DisplayName = Localization.instance.Localize(shared.m_name);
                entry.Category = go.name.StartsWith(Registry.EggPrefix) ? "Eggs" : go.name.StartsWith(Registry.DiscPrefix) ? "Discs" : go.name.StartsWith("CM_") ? "Special" : CategoryOf(shared);

                GameObject button = MakeImage(go.name, parent, new Color(0.22f, 0.19f, 0.16f, 1f));
                GameObject iconGo = MakeImage("Icon", button.transform, Color.white);
                iconGo.GetComponent<Image>().sprite = shared.m_icons[0];
                // The icon ignores raycasts, so pointer events reach the ItemSlotHandler on the
                // button image behind it.
                iconGo.GetComponent<Image>().raycastTarget = false;
                Stretch(iconGo, 4f, 4f);

                string captured = go.name;
                ItemSlotHandler handler = button.AddComponent<ItemSlotHandler>();
                // The click passes the pointer event so that Give can tell a right-click from a
                // left-click. Hover shows the display name followed by the prefab name in
                // parentheses.
                handler.OnClick = delegate(PointerEventData ev) { Give(captured, ev); };
                handler.OnHover = delegate { hoverLabel.text = entry.DisplayName + "  (" + captured + ")"; };
                entry.Button = button;
                entries.Add(entry);
            }
        }

        /// <summary>
        /// Sets the built flag, then adds six time buttons and one button for each environment in
        /// EnvMan. The time values are day fractions: 0.25 dawn, 0.5 noon, 0.75 dusk, 0 midnight.
        /// The value -1 makes SetTime release the lock, and SetWeather treats the empty name of
        /// Auto weather as automatic.
        /// </summary>
        private void BuildWeather()
        {
            weatherBuilt = true;
            Transform parent = weatherPanel.transform;
            Color action = new Color(0.2f, 0.3f, 0.45f, 1f);
            // Renames each button to its plain label, replacing the "Tab_" prefix that MakeButton
            // gives it.
            void Add(string label, Color color, UnityAction act)
            {
                GameObject b = MakeButton(parent, label, 22, color, act);
                b.name = label;
            }
            Add("Auto weather", new Color(0.3f, 0.45f, 0.2f, 1f), delegate { SetWeather(""); });
            Add("Time: Dawn", action, delegate { SetTime(0.25f); });
            Add("Time: Noon", action, delegate { SetTime(0.5f); });
            Add("Time: Dusk", action, delegate { SetTime(0.75f); });
            Add("Time: Midnight", action, delegate { SetTime(0f); });
            Add("Resume time", new Color(0.3f, 0.45f, 0.2f, 1f), delegate { SetTime(-1f); });

            foreach (EnvSetup env in EnvMan.instance.m_environments)
            {
                // A per-iteration copy, so each delegate forces its own environment.
                string name = env.m_name;
                Add(name, new Color(0.25f, 0.2f, 0.15f, 1f), delegate { SetWeather(name); });
            }
        }

        /// <summary>
        /// Adds one toggle button, whose label RefreshFun rewrites, and a tip text pinned to the
        /// bottom of the panel.
        /// </summary>
        private void BuildFun()
        {
            // The label starts empty; RefreshFun fills it once the Text child has been found
            // below.
            GameObject music = MakeButton(funPanel.transform, "", 22, new Color(0.25f, 0.2f, 0.15f, 1f), delegate { CreativeMusic.Toggle(); RefreshFun(); });
            musicLabel = music.GetComponentInChildren<Text>();
            RefreshFun();
            GameObject tip = MakeText("Tip", funPanel.transform, "", 18, TextAnchor.UpperLeft);
            tip.GetComponent<Text>().text = "Creative music replaces the world music with your own tracks (shuffled). Put .ogg / .wav / .mp3 files in:\n" + SafeMusicFolder() + "\nTurn it off to bring the normal music back.";
            // Excludes the tip from the GridLayoutGroup, so it is not put into a 420x60 cell and
            // the manual anchoring below applies.
            tip.AddComponent<LayoutElement>().ignoreLayout = true;
            RectTransform tipRT = tip.GetComponent<RectTransform>();
            tipRT.anchorMin = new Vector2(0f, 0f);
            tipRT.anchorMax = new Vector2(1f, 0f);
            tipRT.pivot = new Vector2(0.5f, 0f);
            tipRT.anchoredPosition = new Vector2(0f, 14f);
            tipRT.sizeDelta = new Vector2(-40f, 70f);
        }

        /// <summary>
        /// If reading CreativeMusic.MusicFolder throws, this returns a fixed relative path, so the
        /// exception does not abort BuildFun.
        /// </summary>
        private static string SafeMusicFolder()
        {
            try
            {
                return CreativeMusic.MusicFolder;
            }
            catch
            {
                return "BepInEx/plugins/CreativeMode/music";
            }
        }

        /// <summary>
        /// Called after each toggle click and every open frame from Update, so the label also
        /// follows changes made elsewhere. Does nothing before BuildFun has set musicLabel.
        /// </summary>
        private void RefreshFun()
        {
            if (musicLabel != null)
            {
                musicLabel.text = "Creative Music: " + (CreativeMusic.On ? "ON" : "OFF");
            }
        }

        private void SetWeather(string env)
        {
            if (EnvMan.instance == null)
            {
                return;
            }
            EnvMan.instance.SetForceEnvironment(env);
            // The empty name from the Auto weather button skips the instant switch.
            if (env.Length > 0)
            {
                EnvMan.instance.ForceInstantEnvironmentSwitch();
            }
            if (Player.m_localPlayer != null)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, env.Length > 0 ? "Weather: " + env : "Weather: automatic");
            }
        }

        /// <summary>
        /// A negative fraction turns the time lock off and leaves m_debugTime unchanged. A fraction
        /// of 0 or above locks the clock to that value, for example 0.5 for the Noon button.
        /// </summary>
        private void SetTime(float fraction)
        {
            if (EnvMan.instance == null)
            {
                return;
            }
            EnvMan.instance.m_debugTimeOfDay = fraction >= 0f;
            if (fraction >= 0f)
            {
                EnvMan.instance.m_debugTime = fraction;
            }
            if (Player.m_localPlayer != null)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, fraction >= 0f ? "Time locked" : "Time resumed");
            }
        }

        /// <summary>
        /// First picks the visible panel from the tab. Then it sets every item button's visibility,
        /// even when the grid is hidden. A button shows when the tab is "All" or equals its
        /// category, and the query is empty or appears in either name. For example, " Bow " becomes
        /// "bow" and matches any display or prefab name containing it, ignoring case.
        /// </summary>
        private void Refilter()
        {
            bool weather = category == "Weather";
            bool fun = category == "Fun Stuff";
            if (scrollGo != null)
            {
                scrollGo.SetActive(!weather && !fun);
            }
            if (funPanel != null)
            {
                funPanel.SetActive(fun);
            }
            if (weatherPanel != null)
            {
                weatherPanel.SetActive(weather);
                // If EnvMan is missing, the panel is shown empty, and the build is tried again on
                // the next Refilter while the Weather tab is selected.
                if (weather && !weatherBuilt && EnvMan.instance != null)
                {
                    BuildWeather();
                }
            }

            // Falls back to an empty query, which matches everything, when the search field is not
            // set.
            string query = search != null ? search.text.Trim().ToLowerInvariant() : "";
            foreach (Entry entry in entries)
            {
                bool categoryOk = category == "All" || entry.Category == category;
                bool searchOk = query.Length == 0
                    || entry.DisplayName.ToLowerInvariant().Contains(query)
                    || entry.PrefabName.ToLowerInvariant().Contains(query);
                entry.Button.SetActive(categoryOk && searchOk);
            }
        }

        /// <summary>
        /// A right-click or either Shift key gives one item; any other click gives a full stack.
        /// Quality is always the item's maximum. Both numbers are at least 1, so a left-click on an
        /// item with max stack 50 and max quality 4 gives 50 at quality 4, and an item with max
        /// stack 0 still gives one.
        /// </summary>
        private void Give(string prefabName, PointerEventData ev)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            GameObject prefab = ObjectDB.instance.GetItemPrefab(prefabName);
            if (prefab == null)
            {
                return;
            }
            ItemDrop.ItemData.SharedData shared = prefab.GetComponent<ItemDrop>().m_itemData.m_shared;
            bool oneOnly = ev.button == PointerEventData.InputButton.Right || Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            int amount = oneOnly ? 1 : Mathf.Max(1, shared.m_maxStackSize);
            int quality = Mathf.Max(1, shared.m_maxQuality);
            ItemDrop.ItemData added = player.GetInventory().AddItem(prefabName, amount, quality, 0, 0L, "", false, false);
            // A null result from AddItem is reported to the player as a full inventory.
            if (added == null)
            {
                player.Message(MessageHud.MessageType.Center, "Inventory full");
            }
        }

        /// <summary>
        /// Returns the first loaded font whose name contains "Averia". If there is none, it returns
        /// the first font found, and if no fonts are loaded, Unity's built-in legacy runtime font.
        /// </summary>
        public static Font FindFont()
        {
            Font fallback = null;
            foreach (Font f in Resources.FindObjectsOfTypeAll<Font>())
            {
                if (f.name.Contains("Averia"))
                {
                    return f;
                }
                if (fallback == null)
                {
                    fallback = f;
                }
            }
            return fallback != null ? fallback : Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        }

        private GameObject MakeImage(string name, Transform parent, Color color)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            go.GetComponent<Image>().color = color;
            return go;
        }

        /// <summary>
        /// Labels never block raycasts, so a click on a label reaches the button or slot
        /// underneath.
        /// </summary>
        private GameObject MakeText(string name, Transform parent, string text, int size, TextAnchor anchor)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Text));
            go.transform.SetParent(parent, false);
            Text t = go.GetComponent<Text>();
            t.font = font;
            t.text = text;
            t.fontSize = size;
            t.alignment = anchor;
            t.color = new Color(0.95f, 0.9f, 0.8f, 1f);
            t.raycastTarget = false;
            return go;
        }

        private GameObject MakeButton(Transform parent, string label, int size, Color color, UnityAction onClick)
        {
            // The object is named "Tab_" plus the label; BuildWeather renames its buttons
            // afterwards.
            GameObject go = MakeImage("Tab_" + label, parent, color);
            Button button = go.AddComponent<Button>();
            button.onClick.AddListener(onClick);
            GameObject textGo = MakeText("Label", go.transform, label, size, TextAnchor.MiddleCenter);
            Stretch(textGo, 0f, 0f);
            return go;
        }

        /// <summary>
        /// With equal min and max anchors, pos is the offset from that anchor point and size is the
        /// absolute size. With stretched anchors, size acts as an inset: -40 in width means 20 px
        /// in from each side.
        /// </summary>
        private static void Rect(GameObject go, Vector2 anchorMin, Vector2 anchorMax, Vector2 pos, Vector2 size)
        {
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;
        }

        /// <summary>
        /// Fills the parent, leaving padX at the left and right and padY at the top and bottom.
        /// </summary>
        private static void Stretch(GameObject go, float padX, float padY)
        {
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(padX, padY);
            rt.offsetMax = new Vector2(-padX, -padY);
        }
    }

    // While the menu is open the camera doesn't capture the mouse and the player takes no input,
    // so the cursor stays free for clicking the menu.
    [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
    internal static class GameCamera_UpdateMouseCapture
    {
        /// <summary>
        /// Returning false skips the original mouse-capture update completely while the menu is
        /// open.
        /// </summary>
        private static bool Prefix()
        {
            return !CreativeMenu.Open;
        }
    }

    [HarmonyPatch(typeof(PlayerController), "TakeInput")]
    internal static class PlayerController_TakeInput
    {
        /// <summary>
        /// Runs after the original and replaces its result with false while the menu is open.
        /// </summary>
        private static void Postfix(ref bool __result)
        {
            if (CreativeMenu.Open)
            {
                __result = false;
            }
        }
    }

    /// <summary>
    /// Uses raw pointer callbacks instead of a Button, so the click handler can see which mouse
    /// button was used. Callbacks that are not set are ignored.
    /// </summary>
    internal class ItemSlotHandler : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler
    {
        public System.Action<PointerEventData> OnClick;
        public System.Action OnHover;

        public void OnPointerClick(PointerEventData e) { OnClick?.Invoke(e); }
        public void OnPointerEnter(PointerEventData e) { OnHover?.Invoke(); }
    }
}
