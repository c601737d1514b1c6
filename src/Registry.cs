/*
 * Builds the mod's prefabs (one spawn egg per creature prefab, one disc per music track, a nuke
 * item, a laser wand, a jukebox piece with a matching item, and three terrain ops) under a hidden
 * holder object. It then adds them to the ObjectDB and ZNetScene lists and their private lookup
 * dictionaries. Ensure can run any number of times: each builder is guarded by a flag or null
 * check, and Register adds list entries only when absent and overwrites dictionary keys. The Awake
 * postfixes call it directly, and Plugin.Update calls EnsureThrottled every frame. TerrainLimits
 * separately rewrites the 8 m terrain edit limit in three TerrainComp methods.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace CreativeMode
{
    /// <summary>
    /// Registers the custom items (one spawn egg per creature, music discs, nuke) with the
    /// ObjectDB/ZNetScene.
    /// </summary>
    [HarmonyPatch(typeof(ZNetScene), "Awake")]
    internal static class ZNetScene_Awake
    {
        /// <summary>
        /// Ensure returns early until both ObjectDB.instance and ZNetScene.instance exist, so the
        /// work happens in whichever Awake postfix runs second, or later through EnsureThrottled.
        /// </summary>
        private static void Postfix() => Registry.Ensure();
    }

    [HarmonyPatch(typeof(ObjectDB), "Awake")]
    internal static class ObjectDB_Awake
    {
        private static void Postfix() => Registry.Ensure();
    }

    internal static class Registry
    {
        public const string EggPrefix = "CM_Egg_";
        public const string DiscPrefix = "CM_Disc_";
        public const string NukeName = "CM_Nuke";
        public const string JukeboxName = "CM_Jukebox";
        public const string WandName = "CM_LaserWand";
        public const string CraterOpName = "CM_CraterOp";
        public const string DigOpName = "CM_DigOp";
        public const string SmoothOpName = "CM_SmoothOp";
        public const string JukeboxItemName = "CM_JukeboxItem";

        private static readonly FieldInfo ItemByHash = AccessTools.Field(typeof(ObjectDB), "m_itemByHash");
        /// <summary>
        /// ItemByData is read through ?. in Register, so if this field isn't found only that
        /// dictionary is left unfilled.
        /// </summary>
        private static readonly FieldInfo ItemByData = AccessTools.Field(typeof(ObjectDB), "m_itemByData");
        private static readonly FieldInfo NamedPrefabs = AccessTools.Field(typeof(ZNetScene), "m_namedPrefabs");
        /// <summary>
        /// Every prefab MakeItem creates, in creation order; Register walks it and Registered uses
        /// items[0] as its probe.
        /// </summary>
        private static readonly List<GameObject> items = new List<GameObject>();

        public static TerrainOp CraterOp { get; private set; }
        public static TerrainOp DigOp { get; private set; }
        public static TerrainOp SmoothOp { get; private set; }

        private static GameObject holder;
        private static GameObject jukebox;
        /// <summary>
        /// The holder outlives scene loads and these flags are only ever set to true, so each
        /// builder succeeds at most once per process and later Ensure calls only re-register.
        /// </summary>
        private static bool eggsBuilt, discsBuilt, nukeBuilt, jukeboxBuilt, wandBuilt;
        /// <summary>
        /// Compared with Time.unscaledTime, so the one-second retry keeps running when the game's
        /// time scale is zero.
        /// </summary>
        private static float nextTry;

        public static bool Complete => eggsBuilt && discsBuilt && nukeBuilt && jukeboxBuilt && wandBuilt
                                        && CraterOp != null && DigOp != null && SmoothOp != null;

        /// <summary>Per-frame hook, throttled to once a second, that re-runs Ensure while the
        /// registration is incomplete or missing from the databases.</summary>
        public static void EnsureThrottled()
        {
            // Once everything is built and still present in the databases, the per-frame call
            // costs only these checks.
            if (Complete && ObjectDB.instance != null && ZNetScene.instance != null && Registered()) return;
            if (Time.unscaledTime < nextTry) return;
            nextTry = Time.unscaledTime + 1f;
            Ensure();
        }

        private static bool Registered()
        {
            // Probes with the jukebox and the first item only: if the databases are rebuilt
            // without them, this turns false and the next throttled Ensure re-adds everything.
            // With no items, the second test passes.
            return jukebox != null && ZNetScene.instance.m_prefabs.Contains(jukebox)
                   && (items.Count == 0 || ObjectDB.instance.m_items.Contains(items[0]));
        }

        public static void Ensure()
        {
            if (ObjectDB.instance == null || ZNetScene.instance == null) return;
            try
            {
                if (holder == null)
                {
                    holder = new GameObject("CreativeModePrefabs");
                    // Clones instantiated under an inactive parent stay inactive, so the prefabs
                    // exist without running as live objects; DontDestroyOnLoad keeps them across
                    // scene loads.
                    holder.SetActive(false);
                    Object.DontDestroyOnLoad(holder);
                }
                var baseItem = ObjectDB.instance.GetItemPrefab("Coal") ?? ObjectDB.instance.m_items.FirstOrDefault();
                if (baseItem == null) return; // ObjectDB not populated yet

                if (!eggsBuilt) BuildEggs(baseItem);
                // Discs wait for MusicMan; discsBuilt stays false meanwhile, so a later call
                // builds them.
                if (!discsBuilt && MusicMan.instance != null) BuildDiscs(baseItem);
                if (!nukeBuilt) BuildNuke(baseItem);
                if (!jukeboxBuilt) BuildJukebox();
                if (!wandBuilt) BuildWand();
                if (CraterOp == null || DigOp == null || SmoothOp == null) BuildTerrainOps();
                // Register runs on every call, even when nothing new was built, so entries lost
                // from rebuilt databases come back.
                Register();
            }
            catch (System.Exception e)
            {
                // Flags set before the exception stay set, so the next call retries only the
                // builders that hadn't finished.
                Plugin.Log.LogError("Registry failed: " + e);
            }
        }

        private static GameObject MakeItem(GameObject baseItem, string prefabName, string displayName,
            string desc, Sprite icon, int stack, bool keepType = false)
        {
            // Anything not overwritten below, such as the base item's model and other components,
            // carries over from the clone.
            var go = Object.Instantiate(baseItem, holder.transform);
            go.name = prefabName;
            var drop = go.GetComponent<ItemDrop>();
            var s = drop.m_itemData.m_shared;
            s.m_name = displayName;
            s.m_description = desc;
            s.m_icons = new[] { icon };
            s.m_maxStackSize = stack;
            s.m_weight = 0.1f;
            s.m_value = 0;
            s.m_maxQuality = 1;
            s.m_variants = 0;
            s.m_questItem = false;
            // Without keepType every item becomes a Material; the wand passes true to keep its
            // base item's type.
            if (!keepType) s.m_itemType = ItemDrop.ItemData.ItemType.Material;
            // Points the item data at this prefab rather than at the base item's.
            drop.m_itemData.m_dropPrefab = go;
            items.Add(go);
            return go;
        }

        // ---- spawn eggs ----------------------------------------------------------------

        private static void BuildEggs(GameObject baseItem)
        {
            var seen = new HashSet<string>();
            foreach (var prefab in ZNetScene.instance.m_prefabs.ToList())
            {
                if (prefab == null) continue;
                var character = prefab.GetComponent<Character>();
                if (character == null || character is Player) continue;
                // Skips repeated prefab names, so each name gets one egg.
                if (!seen.Add(prefab.name)) continue;
                string raw = character.m_name;
                string pretty = Localization.instance.Localize(raw);
                // An empty result or one still starting with $ is treated as unlocalized, and the
                // prefab name is shown instead.
                if (string.IsNullOrEmpty(pretty) || pretty.StartsWith("$")) pretty = prefab.name;
                string display = character.m_boss ? pretty + " Spawn Egg [BOSS]" : pretty + " Spawn Egg";
                string desc = "Use it (hotbar key) to spawn a " + prefab.name + " where you are looking.";
                // The egg prefab is named EggPrefix plus the creature's prefab name, so a creature
                // prefab Troll gives CM_Egg_Troll, stacking to 20.
                MakeItem(baseItem, EggPrefix + prefab.name, display, desc, Icons.Egg(prefab.name, character.m_boss), 20);
            }
            eggsBuilt = true;
        }

        // ---- music discs ----------------------------------------------------------------

        private static void BuildDiscs(GameObject baseItem)
        {
            foreach (var music in MusicMan.instance.m_music)
            {
                // Tracks with no clips get no disc.
                if (music == null || music.m_clips == null || music.m_clips.Length == 0) continue;
                string display = "Music Disc: " + Pretty(music.m_name);
                MakeItem(baseItem, DiscPrefix + music.m_name, display, "Use it on a Jukebox to play this track.", Icons.Disc(music.m_name), 1);
            }
            discsBuilt = true;
        }

        public static string Pretty(string raw)
        {
            // Replaces underscores with spaces, trims, and upper-cases only the first character: "
            // boss_fight " becomes "boss fight" and then "Boss fight"; input of only spaces and
            // underscores returns empty.
            raw = raw.Replace('_', ' ').Trim();
            return raw.Length == 0 ? raw : char.ToUpperInvariant(raw[0]) + raw.Substring(1);
        }

        // ---- nuke -----------------------------------------------------------------------

        private static void BuildNuke(GameObject baseItem)
        {
            MakeItem(baseItem, NukeName, "Tactical Nuke",
                "Use it (hotbar key) to call down a nuclear strike where you are looking. Obliterates terrain, buildings and all life in the blast.",
                Icons.Nuke(), 10);
            nukeBuilt = true;
        }

        // ---- laser wand ------------------------------------------------------------------

        private static void BuildWand()
        {
            // Takes the first staff prefab found, falling back to the torch.
            var baseItem = ObjectDB.instance.GetItemPrefab("StaffFireball")
                           ?? ObjectDB.instance.GetItemPrefab("StaffIceShards")
                           ?? ObjectDB.instance.GetItemPrefab("StaffClusterbomb")
                           ?? ObjectDB.instance.GetItemPrefab("StaffSkeleton")
                           ?? ObjectDB.instance.GetItemPrefab("StaffGreenRoots")
                           ?? ObjectDB.instance.GetItemPrefab("Torch");
            // While none of these exist wandBuilt stays false, so Complete is false and
            // EnsureThrottled keeps calling Ensure once a second.
            if (baseItem == null) return;
            Plugin.Log.LogInfo("Laser wand based on " + baseItem.name);
            var go = MakeItem(baseItem, WandName, "Laser Wand",
                "Hold the left mouse button to fire a beam that destroys anything destructible and kills any creature in its path.",
                Icons.Wand(), 1, keepType: true);
            var shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
            // The wand never wears out and gains no status effect from its base item when
            // equipped.
            shared.m_useDurability = false;
            shared.m_equipStatusEffect = null;
            wandBuilt = true;
        }

        private static void BuildTerrainOps()
        {
            // The crater and dig ops paint a slightly wider circle than they level; the smooth op
            // is built the same way and then turned into a pure smoothing op with levelling and
            // painting off.
            CraterOp = MakeTerrainOp(CraterOpName, 7.5f, 8f);
            DigOp = MakeTerrainOp(DigOpName, 3.2f, 3.6f);
            SmoothOp = MakeTerrainOp(SmoothOpName, 0f, 0f);
            var smoothSettings = SmoothOp.m_settings;
            smoothSettings.m_level = false;
            smoothSettings.m_paintCleared = false;
            smoothSettings.m_smooth = true;
            smoothSettings.m_smoothRadius = 11f;
            smoothSettings.m_smoothPower = 3f;
        }

        private static TerrainOp MakeTerrainOp(string name, float levelRadius, float paintRadius)
        {
            var go = new GameObject(name);
            go.transform.SetParent(holder.transform, false);
            var op = go.AddComponent<TerrainOp>();
            // Each op levels at zero offset and paints cleared dirt with no height check; the
            // paint curve runs linearly from 1 at time 0 to 0 at time 1.
            op.m_settings = new TerrainOp.Settings
            {
                m_level = true,
                m_levelRadius = levelRadius,
                m_levelOffset = 0f,
                m_paintCleared = true,
                m_paintRadius = paintRadius,
                m_paintType = TerrainModifier.PaintType.Dirt,
                m_paintStrength = 1f,
                m_paintHeightCheck = false,
                m_paintCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f),
            };
            // An empty effect list, so applying the op plays no effects.
            op.m_onPlacedEffect = new EffectList { m_effectPrefabs = new EffectList.EffectData[0] };
            return op;
        }

        // ---- jukebox ---------------------------------------------------------------------

        private static void BuildJukebox()
        {
            var root = new GameObject(JukeboxName);
            root.transform.SetParent(holder.transform, false);
            int pieceLayer = LayerMask.NameToLayer("piece");
            var body = GameObject.CreatePrimitive(PrimitiveType.Cube);
            body.name = "Body";
            body.transform.SetParent(root.transform, false);
            // The unit cube is raised 0.5 so its base sits at the root's origin and its top face
            // at 1.0.
            body.transform.localPosition = new Vector3(0f, 0.5f, 0f);
            body.transform.localScale = Vector3.one;
            body.GetComponent<Renderer>().sharedMaterial = Visuals.PixelMaterial(Icons.JukeboxSideTexture());
            var top = GameObject.CreatePrimitive(PrimitiveType.Quad);
            top.name = "Top";
            // The quad loses its collider, so only the cube collides.
            Object.DestroyImmediate(top.GetComponent<Collider>());
            top.transform.SetParent(root.transform, false);
            // Sits at 1.002, just above the cube's top face, and is turned 90 degrees about X to
            // face up.
            top.transform.localPosition = new Vector3(0f, 1.002f, 0f);
            top.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            top.GetComponent<Renderer>().sharedMaterial = Visuals.PixelMaterial(Icons.JukeboxTopTexture());
            // Passing true includes inactive children, so every part, the root included, ends up
            // on the piece layer.
            foreach (var t in root.GetComponentsInChildren<Transform>(true)) t.gameObject.layer = pieceLayer;

            var nview = root.AddComponent<ZNetView>();
            nview.m_persistent = true;
            nview.m_type = ZDO.ObjectType.Default;

            var piece = root.AddComponent<Piece>();
            piece.m_name = "Jukebox";
            piece.m_description = "Plays any music disc. Use a disc on it; press E to stop.";
            piece.m_icon = Icons.Jukebox();
            piece.m_enabled = true;
            piece.m_category = Piece.PieceCategory.Misc;
            piece.m_canBeRemoved = true;
            piece.m_allowedInDungeons = true;
            // An empty requirement list means the piece costs nothing to build.
            piece.m_resources = new Piece.Requirement[0];
            root.AddComponent<Jukebox>();
            jukebox = root;

            // Looks up the same base item Ensure used, since BuildJukebox takes no argument.
            var baseItem = ObjectDB.instance.GetItemPrefab("Coal") ?? ObjectDB.instance.m_items.FirstOrDefault();
            MakeItem(baseItem, JukeboxItemName, "Jukebox",
                "Use it (hotbar key) to place a Jukebox where you are looking. Use a Music Disc on the Jukebox to play it.",
                Icons.Jukebox(), 10);
            jukeboxBuilt = true;
        }

        private static void Register()
        {
            var odb = ObjectDB.instance; var znet = ZNetScene.instance;
            if (odb == null || znet == null) return;
            // A reflected value that isn't the expected dictionary type yields null, and that
            // lookup is then skipped.
            var byHash = ItemByHash.GetValue(odb) as Dictionary<int, GameObject>;
            var byData = ItemByData?.GetValue(odb) as Dictionary<ItemDrop.ItemData.SharedData, GameObject>;
            foreach (var go in items)
            {
                // List adds are guarded by Contains and dictionary writes replace by the stable
                // hash of the prefab name, so repeated calls add no duplicates.
                if (!odb.m_items.Contains(go)) odb.m_items.Add(go);
                if (byHash != null) byHash[go.name.GetStableHashCode()] = go;
                if (byData != null) byData[go.GetComponent<ItemDrop>().m_itemData.m_shared] = go;
            }
            foreach (var op in new[] { CraterOp, DigOp, SmoothOp })
            {
                if (op == null) continue;
                if (!odb.m_terrainOps.Contains(op)) odb.m_terrainOps.Add(op);
                odb.m_terrainOpsByHash[op.gameObject.name.GetStableHashCode()] = op;
            }
            var names = NamedPrefabs.GetValue(znet) as Dictionary<int, GameObject>;
            // The jukebox goes into ZNetScene only; it is not in items, so ObjectDB never lists it
            // as an item.
            foreach (var go in items.Concat(jukebox != null ? new[] { jukebox } : new GameObject[0]))
            {
                if (!znet.m_prefabs.Contains(go)) znet.m_prefabs.Add(go);
                if (names != null) names[go.name.GetStableHashCode()] = go;
            }
            // Also offer the Jukebox in the Hammer build menu (additive: touches neither
            // the player's hotbar nor inventory).
            var hammer = odb.GetItemPrefab("Hammer");
            var table = hammer != null ? hammer.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces : null;
            // The Contains check keeps repeated Register calls from adding the jukebox again.
            if (table != null && jukebox != null && !table.m_pieces.Contains(jukebox))
            {
                table.m_pieces.Add(jukebox);
                Plugin.Log.LogInfo("Jukebox added to the Hammer build menu (" + table.m_pieces.Count + " pieces)");
            }
        }
    }

    /// <summary>Replaces the vanilla 8 m terrain edit limit in TerrainComp.LevelTerrain,
    /// RaiseTerrain and ApplyToHeightmap with Plugin.TerrainDepthLimit in creative-enabled
    /// worlds.</summary>
    [HarmonyPatch]
    internal static class TerrainLimits
    {
        private const float Vanilla = 8f;
        private static int frame = -1;
        private static float cached = Vanilla;

        public static float Limit()
        {
            // Resolve once per frame.
            if (frame == Time.frameCount) return cached;
            frame = Time.frameCount;
            // Uses the world flag, not Plugin.Creative, so the raised limit holds in an allowed
            // world even with creative switched off. Max keeps it at least 8: a setting of 5 gives
            // 8, and 40 gives 40.
            cached = ZNet.instance != null && WorldFlags.CreativeAllowed(ZNet.instance.GetWorldName())
                ? Mathf.Max(Vanilla, Plugin.TerrainDepthLimit.Value)
                : Vanilla;
            return cached;
        }

        /// <summary>
        /// Called in place of the -8 constant in the patched methods.
        /// </summary>
        public static float NegLimit() { return -Limit(); }

        /// <summary>
        /// Harmony applies the transpiler below to each method yielded here.
        /// </summary>
        static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(TerrainComp), "LevelTerrain");
            yield return AccessTools.Method(typeof(TerrainComp), "RaiseTerrain");
            yield return AccessTools.Method(typeof(TerrainComp), "ApplyToHeightmap");
        }

        // 8f -> Limit(), -8f -> -Limit().
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var limit = AccessTools.Method(typeof(TerrainLimits), "Limit");
            var neg = AccessTools.Method(typeof(TerrainLimits), "NegLimit");
            foreach (var ins in instructions)
            {
                // A call to a static no-argument method returning float pushes one float, just as
                // ldc.r4 does, so the stack stays balanced. The instruction is changed in place,
                // keeping any labels on it. Any float constant exactly 8 or -8 in these three
                // methods is rewritten, whatever it is used for.
                if (ins.opcode == OpCodes.Ldc_R4)
                {
                    if (ins.operand is float f)
                    {
                        if (f == Vanilla) { ins.opcode = OpCodes.Call; ins.operand = limit; }
                        else if (f == -Vanilla) { ins.opcode = OpCodes.Call; ins.operand = neg; }
                    }
                }
                yield return ins;
            }
        }
    }
}
