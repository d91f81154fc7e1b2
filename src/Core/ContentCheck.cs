/*
 * Produces the string that RoR2's network mod-compatibility list compares between peers, plus the
 * diagnostic lines the check command prints. Register gathers a prefixed name for every item in
 * ContentPacks, sorts the names and hashes them into an 8-character hex checksum. It then appends
 * "key;checksum" to the network mod list and stores a readable copy in OwnSummary. If the mech did
 * not load, a fixed marker replaces the checksum. GameSummary applies the same count-and-hash
 * scheme to RoR2's full catalogs, so two players can see which catalog differs.
 */
using RoR2;
using RoR2.UI;
using RoR2.Skills;
using RoR2.Networking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace AC6Mod.Core
{
    // Registers the mod with RoR2's network mod-compatibility check: every peer
    // advertises a "mod;checksum" line, so peers with a different content set
    // (or a mech that didn't load) don't match.
    internal static class ContentCheck
    {
        /// <summary>
        /// The part of the advertised entry before ";".
        /// </summary>
        internal const string ModListKey = "com.norlevan.ac6mech.content";

        /// <summary>
        /// Differs from any hash, so a peer whose mech failed never matches a peer whose mech
        /// loaded.
        /// </summary>
        internal const string NotLoadedValue = "MECH-NOT-LOADED";

        // Adds this build's checksum (or the not-loaded marker) to RoR2's network
        // mod-compatibility list.
        internal static void Register(bool loaded)
        {
            string checksum;
            if (loaded)
            {
                List<string> names = OwnContentNames();
                checksum = Hash(names);
                // OwnSummary is set before the list is touched, so it is still correct for the
                // check command if the append below throws.
                OwnSummary = checksum + " (" + names.Count + " entries)";
            }
            else
            {
                checksum = NotLoadedValue;
                OwnSummary = NotLoadedValue + ": players whose mech loaded will refuse this game (mod mismatch) until the mod is reinstalled";
            }
            try
            {
                // LINQ Append returns a new sequence with the entry at the end, and that sequence
                // is assigned back. Each call adds one more entry.
                NetworkModCompatibilityHelper.networkModList = NetworkModCompatibilityHelper.networkModList
                    .Append(ModListKey + ";" + checksum);
                Log.Info("[AC6] content " + OwnSummary);
            }
            catch (Exception e)
            {
                // The failure is logged and swallowed, so plugin start-up continues without the
                // compatibility entry.
                Log.Error("[AC6] could not add the content check to RoR2's network mod list: " + e);
            }
        }

        // What the checksum covers: every body, master, projectile, effect, buff,
        // skill, skill family, entity state, survivor, unlockable and network
        // sound this mod registers, sorted by name.
        private static List<string> OwnContentNames()
        {
            // Every entry carries a kind prefix. A body and a buff with the same name therefore
            // stay distinct lines in the hash.
            List<string> names = new List<string>();
            foreach (GameObject b in ContentPacks.bodyPrefabs) names.Add("body:" + Name(b));
            foreach (GameObject m in ContentPacks.masterPrefabs) names.Add("master:" + Name(m));
            foreach (GameObject p in ContentPacks.projectilePrefabs) names.Add("projectile:" + Name(p));
            // A null item still adds its bare prefix, so it counts toward the entry total and
            // changes the hash.
            foreach (EffectDef e in ContentPacks.effectDefs) names.Add("effect:" + (e != null ? Name(e.prefab) : ""));
            foreach (BuffDef b in ContentPacks.buffDefs) names.Add("buff:" + Name(b));
            foreach (SkillDef s in ContentPacks.skillDefs) names.Add("skill:" + (s != null ? s.skillName : ""));
            foreach (SkillFamily f in ContentPacks.skillFamilies) names.Add("family:" + Name(f));
            foreach (Type t in ContentPacks.entityStates) names.Add("state:" + (t != null ? t.FullName : ""));
            foreach (SurvivorDef s in ContentPacks.survivorDefs) names.Add("survivor:" + (s != null ? s.cachedName : ""));
            foreach (UnlockableDef u in ContentPacks.unlockableDefs) names.Add("unlockable:" + (u != null ? u.cachedName : ""));
            foreach (NetworkSoundEventDef s in ContentPacks.networkSoundEventDefs) names.Add("sound:" + (s != null ? s.eventName : ""));
            // Ordinal sorting makes the checksum independent of registration order and of the
            // machine's culture settings.
            names.Sort(StringComparer.Ordinal);
            return names;
        }

        // This build's checksum and entry count, or the not-loaded note.
        internal static string OwnSummary { get; private set; } = "not registered";

        // Counts and hashes of RoR2's whole catalogs, one part per catalog.
        internal static string GameSummary()
        {
            try
            {
                // Each part reads as "label count/hash", and the parts are joined with ", ".
                var parts = new List<string>
                {
                    Part("bodies", Enumerable.Range(0, BodyCatalog.bodyCount).Select(i => BodyCatalog.GetBodyName((BodyIndex)i))),
                    Part("survivors", SurvivorCatalog.allSurvivorDefs.Select(s => s != null ? s.cachedName : "")),
                    Part("masters", MasterCatalog.allMasters.Select(m => Name(m))),
                    Part("skills", SkillCatalog.allSkillDefs.Select(s => s != null ? s.skillName : "")),
                    Part("skill families", SkillCatalog.allSkillFamilies.Select(f => Name(f))),
                    Part("states", States()),
                    Part("projectiles", Enumerable.Range(0, ProjectileCatalog.projectilePrefabCount).Select(i => Name(ProjectileCatalog.GetProjectilePrefab(i)))),
                    Part("effects", Enumerable.Range(0, EffectCatalog.effectCount).Select(i => EffectName(EffectCatalog.GetEffectDef((EffectIndex)i)))),
                    Part("buffs", Enumerable.Range(0, BuffCatalog.buffCount).Select(i => Name(BuffCatalog.GetBuffDef((BuffIndex)i)))),
                };
                return "game content (must match every other player's in multiplayer): " + string.Join(", ", parts.ToArray());
            }
            catch (Exception e)
            {
                // Any exception while reading a catalog replaces the whole summary with this one
                // line.
                return "game content: could not read RoR2's catalogs: " + e.Message;
            }
        }

        private static IEnumerable<string> States()
        {
            // There is no upper bound: enumeration stops at the first index for which the catalog
            // returns a null type.
            for (var i = 0; ; i++)
            {
                Type type = EntityStateCatalog.GetStateType((EntityStateIndex)i);
                if (type == null) yield break;
                yield return type.FullName;
            }
        }

        private static string Part(string label, IEnumerable<string> names)
        {
            // The sequence is materialised once, so the count and the hash come from the same
            // enumeration.
            List<string> list = names.ToList();
            return label + " " + list.Count + "/" + Hash(list);
        }

        private static string Name(UnityEngine.Object o)
        {
            // Null and destroyed objects both contribute an empty name rather than throwing.
            return o != null ? o.name : "";
        }

        private static string EffectName(EffectDef e)
        {
            return e != null ? e.prefabName : "";
        }

        private static string Hash(IEnumerable<string> names)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Names are joined with "\n" before hashing, so ["a", "b"] hashes "a\nb". Order
                // therefore matters, which is why OwnContentNames sorts first.
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", names)));
                StringBuilder sb = new StringBuilder(8);
                // Keeps the first 4 of the 16 digest bytes, giving 8 lowercase hex characters.
                for (var i = 0; i < 4; i++) sb.Append(hash[i].ToString("x2"));
                return sb.ToString();
            }
        }
    }
}
