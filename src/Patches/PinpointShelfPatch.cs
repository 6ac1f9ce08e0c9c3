using System;
using HarmonyLib;

namespace StorageVision.Patches
{
    // Hides the game's order arrows: instead of generating them, the existing ones are deactivated.
    [HarmonyPatch(typeof(PinpointShelfFromTray), "GeneratePinpointers")]
    internal static class PinpointShelfPatch
    {
        private static bool Prefix(PinpointShelfFromTray __instance)
        {
            try
            {
                // With the option off the game's method runs unchanged.
                if (!ModConfig.HideOrderArrows.Value) return true;

                // Keep currentProductID across DeactivatePinpointers(), it is still
                // needed to find the order target.
                int productId = __instance.currentProductID;
                // DeactivatePinpointers resets currentProductID, so it is saved and put back right
                // after.
                __instance.DeactivatePinpointers();
                __instance.currentProductID = productId;
                // Returning false skips the game's GeneratePinpointers entirely.
                return false;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"PinpointShelfPatch failed, falling back to vanilla: {e}");
                // On any error, true lets the original method run.
                return true; // let the game show its arrows instead
            }
        }
    }
}
