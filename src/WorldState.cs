using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BeenThere
{
    /// <summary>The per-player record, keyed by character name.</summary>
    public sealed class PlayerRecord
    {
        public string Name;
        public readonly HashSet<string> Kills = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // null: no catch-up of their own; then the server's DefaultCatchUp applies. "" or "none":
        // opted out. Anything else names a tier.
        public string CatchUp;

        public PlayerRecord(string name) => Name = name;
    }

    /// <summary>
    /// The per-world record of all players.
    /// </summary>
    public sealed class WorldState
    {
        /// <summary>The world the record belongs to.</summary>
        public string World = "";

        /// <summary>
        /// Names that differ only in case share one record.
        /// </summary>
        public readonly Dictionary<string, PlayerRecord> Players
            = new Dictionary<string, PlayerRecord>(StringComparer.OrdinalIgnoreCase);

        public PlayerRecord Get(string name) => name != null && Players.TryGetValue(name, out var r) ? r : null;

        public PlayerRecord GetOrAdd(string name)
        {
            var r = Get(name);
            // Callers pass names that have already passed ValidName; a null name would fail here
            // as a dictionary key.
            if (r == null) Players[name] = r = new PlayerRecord(name);
            return r;
        }

        /// <summary>Credits a tier; returns whether any character was newly credited.</summary>
        public bool Credit(IEnumerable<string> names, string tier)
        {
            bool changed = false;
            foreach (var n in names)
                if (ValidName(n)) changed |= GetOrAdd(n).Kills.Add(tier);
            return changed;
        }

        /// <summary>
        /// Credits a boss's tier and applies the catch-up rule: a tier that reaches a
        /// character's catch-up ends it. Below the cap it leaves the catch-up alone.
        /// </summary>
        /// <param name="disarmed">The characters whose catch-up ended.</param>
        public bool Credit(IEnumerable<string> names, Tier tier, Settings s, out List<string> disarmed)
        {
            disarmed = new List<string>();
            bool changed = false;
            foreach (var n in names)
            {
                if (!ValidName(n)) continue;
                var r = GetOrAdd(n);
                changed |= r.Kills.Add(tier.Name);
                if (Rules.CatchUpEndsWith(s, r, tier))
                {
                    // Opt-out is stored as "" rather than null, so the server default cannot
                    // re-arm a catch-up that has ended.
                    r.CatchUp = ""; // opted out
                    disarmed.Add(r.Name);
                    // The record changed even if the kill was already there, because the catch-up
                    // was cleared.
                    changed = true;
                }
            }
            return changed;
        }

        public bool Uncredit(string name, string tier)
        {
            var r = Get(name);
            return r != null && r.Kills.Remove(tier);
        }

        public bool SetCatchUp(string name, string tier)
        {
            if (!ValidName(name)) return false;
            var r = GetOrAdd(name);
            // null (follow the default) and "" (opted out) are distinct values here, so switching
            // between them counts as a change.
            if (r.CatchUp == tier) return false;
            r.CatchUp = tier;
            return true;
        }

        /// <summary>Names go into the one-line-per-record save format, so they may not contain its separators.</summary>
        public static bool ValidName(string name)
            => !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(new[] { ';', '=', '\n', '\r' }) < 0;

        /// <summary>
        /// The per-world save file format, one character per line:
        ///     player=&lt;name&gt;;kills=&lt;tier,tier,...&gt;[;catchup=&lt;tier|none&gt;]
        /// The catchup field is optional: absent means the player follows the server default.
        /// </summary>
        public string Serialize()
        {
            var sb = new StringBuilder();
            sb.Append("# BeenThere state, one character per line. Edit while the server runs; it reloads on save.\n");
            sb.Append("# player=<character name>;kills=<tiers>;catchup=<tier|none>  (no catchup field: the server default applies)\n");
            sb.Append("world=").Append(World).Append('\n');
            // Sorting keeps the file stable between saves, so an unchanged state writes identical
            // text.
            foreach (var p in Players.Values.OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase))
            {
                sb.Append("player=").Append(p.Name);
                sb.Append(";kills=").Append(string.Join(",", p.Kills.OrderBy(k => k, StringComparer.OrdinalIgnoreCase)));
                if (p.CatchUp != null)
                    sb.Append(";catchup=").Append(p.CatchUp.Length == 0 ? "none" : p.CatchUp);
                sb.Append('\n');
            }
            return sb.ToString();
        }

        /// <summary>Parses a save file; null and an error for anything unreadable.</summary>
        public static WorldState Parse(string text, out string error)
        {
            var ws = new WorldState();
            foreach (var raw in (text ?? "").Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line[0] == '#') continue;
                var parts = line.Split(';');
                int eq0 = parts[0].IndexOf('=');
                var key0 = eq0 < 0 ? "" : parts[0].Substring(0, eq0).Trim().ToLowerInvariant();
                // A world line is valid only with no other fields on it.
                if (key0 == "world" && parts.Length == 1) { ws.World = parts[0].Substring(eq0 + 1).Trim(); continue; }
                if (key0 != "player") { error = "unknown line: " + line; return null; }
                PlayerRecord r = null;
                // The first part is always the player field, so r is set before any kills or
                // catchup field is read.
                foreach (var part in parts)
                {
                    int eq = part.IndexOf('=');
                    if (eq < 0) { error = "field without '=': " + line; return null; }
                    var k = part.Substring(0, eq).Trim().ToLowerInvariant();
                    var v = part.Substring(eq + 1).Trim();
                    switch (k)
                    {
                        case "player":
                            // A repeated or invalid name rejects the whole file, not just the
                            // line.
                            if (!ValidName(v) || ws.Players.ContainsKey(v)) { error = "bad or repeated player name: " + line; return null; }
                            r = ws.GetOrAdd(v);
                            break;
                        case "kills":
                            foreach (var t in v.Split(','))
                                if (t.Trim().Length > 0) r.Kills.Add(t.Trim());
                            break;
                        case "catchup":
                            // "none" and a blank value both read as "", the opted-out value.
                            r.CatchUp = Rules.IsNone(v) ? "" : v;
                            break;
                        default:
                            error = "unknown field " + k + ": " + line;
                            return null;
                    }
                }
            }
            error = null;
            return ws;
        }
    }

    /// <summary>
    /// Everything the server pushes to a client, as one text message:
    ///     [settings]
    ///     key=value                  (Settings.Lines)
    ///     [state]
    ///     player=&lt;name&gt;;kills=&lt;tiers&gt;;catchup=&lt;tier|none&gt;
    /// (the state section is WorldState.Serialize; a line without catchup follows the default)
    /// </summary>
    public static class Wire
    {
        public static string Pack(Settings settings, WorldState state)
        {
            // Unpack expects this exact order, settings then state, each with its header line.
            var sb = new StringBuilder("[settings]\n");
            foreach (var l in settings.Lines()) sb.Append(l).Append('\n');
            sb.Append("[state]\n").Append(state.Serialize());
            return sb.ToString();
        }

        public static bool Unpack(string text, out Settings settings, out WorldState state, out string error)
        {
            settings = null; state = null;
            int split = text.IndexOf("[state]\n", StringComparison.Ordinal);
            if (!text.StartsWith("[settings]\n", StringComparison.Ordinal) || split < 0)
            { error = "not a BeenThere wire message"; return false; }
            // 11 is the length of "[settings]\n", and the 8 below is the length of "[state]\n".
            var settingLines = text.Substring(11, split - 11).Split('\n').Where(l => l.Trim().Length > 0);
            settings = Settings.FromLines(settingLines, out error);
            if (settings == null) return false;
            state = WorldState.Parse(text.Substring(split + 8), out error);
            return state != null;
        }
    }

    /// <summary>Settings and state taken together.</summary>
    internal sealed class Snapshot
    {
        public Settings Settings;
        public WorldState State;
    }
}
