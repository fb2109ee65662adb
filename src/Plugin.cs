using System.IO;
using BepInEx;
using BepInEx.Logging;

namespace BeenThere
{
    /// <summary>The mod as BepInEx starts it: reads the server's settings from BeenThere.cfg.</summary>
    [BepInPlugin("beenthere", "BeenThere", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log;

        /// <summary>The settings in force; the defaults until Awake has read the config.</summary>
        public static Settings Effective = new Settings();

        private void Awake()
        {
            Log = Logger;
            var path = Path.Combine(Paths.ConfigPath, "BeenThere.cfg");
            // Reset on every Awake, so a second start does not keep the last file's values.
            Effective = new Settings();
            if (!File.Exists(path))
                File.WriteAllLines(path, Effective.Lines());
            else
            {
                // One bad line refuses the whole file: every setting falls back to its default.
                Effective = Settings.FromLines(File.ReadAllLines(path), out var error) ?? Effective;
                if (error != null) Log.LogError(path + ": " + error + "; the defaults stay");
            }
            Log.LogInfo("settings in force: " + string.Join(", ", Effective.Lines()));
        }
    }
}
