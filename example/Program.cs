// Plays BepInEx's part and no more: sets the config folder and loads the plugin as the chainloader does.
using System.IO;
using BeenThere;
using BepInEx;
using UnityEngine;

var folder = args.Length > 0 ? args[0] : Path.Combine("BepInEx", "config");
Directory.CreateDirectory(folder);
Paths.ConfigPath = Path.GetFullPath(folder);
// ConfigPath is set first because AddComponent runs Awake, which reads it.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
