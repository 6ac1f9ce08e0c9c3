/*
 * Entry point loaded by BepInEx. Awake sets the shared log, binds every setting, applies the
 * order-arrow patch and creates one hidden, persistent object that carries the per-frame Runner
 * and the settings menu. The order matters, since the patch and the Runner read Log and ModConfig.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using StorageVision.Patches;
using UnityEngine;

namespace StorageVision
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "no.brilato.storagevision";
        public const string PluginName = "Storage Vision";
        public const string PluginVersion = "0.1.2";

        internal static ManualLogSource Log;

        private Harmony _harmony;
        private GameObject _runnerObject;

        private void Awake()
        {
            Log = Logger;
            ModConfig.Bind(Config);

            _harmony = new Harmony(PluginGuid);
            ApplyPatch(typeof(PinpointShelfPatch));

            _runnerObject = new GameObject("StorageVision_Runner");
            DontDestroyOnLoad(_runnerObject);
            _runnerObject.hideFlags = HideFlags.HideAndDontSave;
            _runnerObject.AddComponent<Runner>();
            _runnerObject.AddComponent<Core.ConfigMenu>();

            Log.LogInfo($"{PluginName} {PluginVersion} lastet");
        }

        private void ApplyPatch(System.Type patchClass)
        {
            try
            {
                // A patch that fails to apply is only logged, so the rest of the mod still loads
                // and the game keeps its own arrows.
                _harmony.CreateClassProcessor(patchClass).Patch();
            }
            catch (System.Exception e)
            {
                Log.LogError($"Failed to apply patch {patchClass.Name} (game update?): {e}");
            }
        }
    }
}
