using System.IO;
using System.Linq;
using HighlightPlus;
using Rewired;
using StarterAssets;
using UnityEngine;
using Xunit;

namespace StorageVision.Tests
{
    public class ConfigMenuTests
    {
        /// <summary>
        /// The enabled flag of each controller map of player 0, in order, so a test can compare the
        /// whole set before and after the menu.
        /// </summary>
        private static bool[] MapsEnabled => ReInput.players.GetPlayer(0).controllers.maps.all.Select(m => m.enabled).ToArray();

        private static void Act(System.Action queue)
        {
            queue();
            // Runs two frames after queuing so the input has been handled and its effects are
            // visible when the caller asserts.
            EngineHost.Step(2);
        }

        [Fact]
        public void TheMenuChangesSettingsAtOnceAndSavesThemOnCloseForTheNextStart()
        {
            // One folder is shared by both Host blocks so the second start reads the file the
            // first one wrote. A Host does not delete a folder it was given, so the test deletes
            // it itself at the end.
            string folder = Directory.CreateTempSubdirectory("storagevision-test").FullName;
            using (var host = new Host(folder))
            {
                // Looking at box 0-0 first gives an outlined box and an info text, so the menu's
                // colour, size and price changes have something to show up on.
                host.Look(host.Level.StorageSlot(0, 0).position);
                Act(() => EngineHost.PressKey(KeyCode.F5));

                Assert.Equal(("Window", "Storage Vision  -  F5 / Esc to close"), (GUI.Controls[0].Kind, GUI.Controls[0].Label));
                Assert.Contains(GUI.Controls, c => c.Kind == "Label" && c.Label == "Work table");
                Assert.Contains(GUI.Controls, c => c.Kind == "Toolbar" && c.Label == "Which box" && c.Value == "Looked At of Looked At | Order Target | Both");
                Assert.False(FirstPersonController.Instance.allowPlayerInput);
                Assert.Equal(new[] { false, false, false }, MapsEnabled);
                Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
                // The file as it stood when the menu opened. Comparing against it after several
                // changes proves nothing is written while the menu is open.
                string saved = File.ReadAllText(host.ConfigPath);

                // A slider value of 30.4 becomes a font size of exactly 30, so the value reaches
                // the text as a whole size.
                Act(() => GUI.QueueSlider("Info text size", 30.4f));
                Assert.Equal(30f, host.HudText.fontSize);
                Act(() => GUI.QueueClick("Red", "Outline color"));
                Assert.Equal(Color.red, GameObject.Find("Box 0-0").GetComponent<HighlightEffect>().outlineColor);
                Act(() => GUI.QueueClick("Include prices"));
                Assert.DoesNotContain("price", host.Text);
                Act(() => GUI.QueueToolbar("Which box", "Order Target"));
                // In Order Target mode with no tray held nothing is outlined, so box 0-0 loses the
                // outline it had in Looked At mode.
                Assert.Equal("", host.Outlined);
                Assert.Equal(saved, File.ReadAllText(host.ConfigPath));

                Act(() => EngineHost.PressKey(KeyCode.Escape));
                Assert.Empty(GUI.Controls);
                Assert.True(FirstPersonController.Instance.allowPlayerInput);
                string file = File.ReadAllText(host.ConfigPath);
                // Each setting is checked as a whole line ending in \n, so a longer value such as
                // 300 would not pass as 30.
                foreach (string line in new[] { "FontSize = 30\n", "ShowPrices = false\n", "Mode = OrderTarget\n", "Color = FF0000FF\n" })
                    Assert.Contains(line, file);
            }

            using (var host = new Host(folder))
            {
                // A fresh plugin load reads back the four values saved on close: 30, prices off,
                // Order Target and red.
                Assert.Equal((30f, false, HighlightMode.OrderTarget, Color.red),
                    (ModConfig.HudFontSize.Value, ModConfig.StorageShowPrices.Value, ModConfig.HighlightModeEntry.Value, ModConfig.HighlightColor.Value));

                Act(() => EngineHost.PressKey(KeyCode.F5));
                // Reset to defaults, then Close. The defaults 22, prices on, Looked At and green
                // are live at once and are written to the file on close.
                Act(() => GUI.QueueClick("Reset to defaults"));
                Act(() => GUI.QueueClick("Close"));
                Assert.Empty(GUI.Controls);
                Assert.Equal((22f, true, HighlightMode.LookedAt, Color.green),
                    (ModConfig.HudFontSize.Value, ModConfig.StorageShowPrices.Value, ModConfig.HighlightModeEntry.Value, ModConfig.HighlightColor.Value));
                Assert.Contains("FontSize = 22\n", File.ReadAllText(host.ConfigPath));
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void AValueOutOfRangeInTheFileComesBackClamped()
        {
            string folder = Directory.CreateTempSubdirectory("storagevision-test").FullName;
            // The file exists before the plugin loads. FontSize 500 comes back as 60, the top of
            // its range, while the OffsetY of -12.5 is within range and is kept unchanged.
            File.WriteAllText(Path.Combine(folder, Plugin.PluginGuid + ".cfg"), "[1. Center HUD]\nFontSize = 500\nOffsetY = -12.5\n");

            using (new Host(folder))
            {
                Assert.Equal(60f, ModConfig.HudFontSize.Value);
                Assert.Equal(-12.5f, ModConfig.HudOffsetY.Value);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ClosingPutsBackOnlyWhatTheMenuTookAway()
        {
            using var host = new Host();
            // Player input is off before the menu opens. On close it must stay off, because the
            // menu did not turn it off.
            FirstPersonController.Instance.allowPlayerInput = false;

            Act(() => EngineHost.PressKey(KeyCode.F5));
            // Automatic saving is off while the menu is open, which is why the file does not
            // change during edits; closing turns it back on.
            Assert.False(ModConfig.File.SaveOnConfigSet);
            Act(() => GUI.QueueClick("Close"));

            Assert.False(FirstPersonController.Instance.allowPlayerInput);
            // After close the maps read true, false, true. A map the menu did not switch off is
            // not switched back on.
            Assert.Equal(new[] { true, false, true }, MapsEnabled);
            Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
            Assert.True(ModConfig.File.SaveOnConfigSet);
        }
    }
}
