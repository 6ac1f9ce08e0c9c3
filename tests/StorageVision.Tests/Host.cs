using System;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using StorageVision;
using TMPro;
using UnityEngine;
using Xunit;

// The stand-ins' state is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StorageVision.Tests
{
    // Does what the example does: a fresh store level, the plugin loaded as the loader loads it, a frame.
    internal sealed class Host : IDisposable
    {
        /// <summary>
        /// The console writer from before this Host, restored on Dispose.
        /// </summary>
        private readonly TextWriter _console = Console.Out;

        private readonly bool _ownsFolder;

        public Host(string configFolder = null)
        {
            EngineHost.Clear();
            // Only a folder this Host created is deleted on Dispose. A folder passed in survives
            // so a later Host can read its file.
            _ownsFolder = configFolder == null;
            ConfigFolder = configFolder ?? Directory.CreateTempSubdirectory("storagevision-test").FullName;
            Paths.ConfigPath = ConfigFolder;
            // Log lines the plugin writes to the console land in Log, where tests search them.
            Console.SetOut(Log);
            Level = StoreLevel.Load();
            new GameObject("BepInEx_Manager").AddComponent<Plugin>();
            EngineHost.Step();
        }

        public StoreLevel Level { get; }
        public string ConfigFolder { get; }
        public StringWriter Log { get; } = new StringWriter();
        public string ConfigPath => Path.Combine(ConfigFolder, Plugin.PluginGuid + ".cfg");

        public GameObject Hud => GameObject.Find("StorageVision_CenterHud");

        public TMP_Text HudText => Hud != null ? Hud.transform.Find("Text").GetComponent<TMP_Text>() : null;

        // The info box's text, or null while it is hidden.
        public string Text => HudText?.text;

        /// <summary>
        /// Names of all outlined objects joined with commas, or "" when none is outlined.
        /// </summary>
        public string Outlined => string.Join(",", StoreLevel.Outlined().Select(o => o.name));

        public void Look(Vector3 target, int frames = 2)
        {
            Level.LookAt(target);
            EngineHost.Step(frames);
        }

        public void Look(Vector3 eye, Vector3 target, int frames = 2)
        {
            Level.LookAt(eye, target);
            EngineHost.Step(frames);
        }

        public void Dispose()
        {
            EngineHost.Clear();
            // Removes the patches this plugin's Harmony id applied, so the next Host patches
            // afresh.
            new Harmony(Plugin.PluginGuid).UnpatchAll(Plugin.PluginGuid);
            Console.SetOut(_console);
            if (_ownsFolder) Directory.Delete(ConfigFolder, true);
        }
    }
}
