/*
 * Keeps two sets of world names in memory, each loaded from its own text file in the BepInEx
 * config folder when the class first initializes. After every change, the matching whole file is
 * rewritten. Lookups and setters ignore null or empty names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;

namespace CreativeMode
{
    // Creative-mode world settings. Two world-local flags, one file each in
    // the BepInEx config folder, keyed by world name.
    //  - creativeworlds.txt: this world allows gameplay-command access.
    //  - flatworlds.txt: flat world generation (see FlatWorld).
    internal static class WorldFlags
    {
        /// <summary>
        /// A missing file yields an empty set, so no world is creative or flat until added.
        /// </summary>
        private static readonly HashSet<string> creative = Load("CreativeMode.creativeworlds.txt");
        private static readonly HashSet<string> flat = Load("CreativeMode.flatworlds.txt");

        private static string PathOf(string file)
        {
            return Path.Combine(Paths.ConfigPath, file);
        }

        private static HashSet<string> Load(string file)
        {
            var set = new HashSet<string>();
            string path = PathOf(file);
            if (File.Exists(path))
            {
                // Blank lines are skipped and kept lines trimmed, so " Alpha " and "Alpha" become
                // one entry.
                foreach (string line in File.ReadAllLines(path))
                    if (line.Trim().Length > 0)
                        set.Add(line.Trim());
            }
            return set;
        }

        private static void Save(HashSet<string> set, string file)
        {
            string path = PathOf(file);
            // Rewrites the full set each time, in HashSet enumeration order.
            File.WriteAllLines(path, new List<string>(set).ToArray());
        }

        public static bool CreativeAllowed(string world)
        {
            return !string.IsNullOrEmpty(world) && creative.Contains(world);
        }

        public static void SetCreativeAllowed(string world, bool allowed)
        {
            if (string.IsNullOrEmpty(world)) return;
            // Re-adding a present name or removing an absent one changes nothing but still
            // rewrites the file.
            if (allowed) creative.Add(world); else creative.Remove(world);
            Save(creative, "CreativeMode.creativeworlds.txt");
        }

        public static bool IsFlat(string world)
        {
            return !string.IsNullOrEmpty(world) && flat.Contains(world);
        }

        public static void AddFlat(string world)
        {
            if (string.IsNullOrEmpty(world)) return;
            flat.Add(world);
            Save(flat, "CreativeMode.flatworlds.txt");
        }
    }
}
