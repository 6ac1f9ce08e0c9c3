/*
 * Loading the plugin through a fresh Host writes the config file with every menu entry at its
 * default, creates exactly one Runner object named "StorageVision_Runner" with a ConfigMenu on it,
 * and logs the load line.
 */
using System.IO;
using System.Linq;
using StorageVision.Core;
using UnityEngine;
using Xunit;

namespace StorageVision.Tests
{
    public class PluginLoadTests
    {
        [Fact]
        public void LoadingThePluginWritesEveryDefaultStartsTheRunnerAndLogsTheLoadLine()
        {
            using var host = new Host();

            string file = File.ReadAllText(host.ConfigPath);
            Assert.Contains("[0. General]", file);
            Assert.Contains("MenuKey = F5", file);
            foreach (var entry in ModConfig.MenuEntries)
                Assert.Contains($"{entry.Definition.Key} = {entry.GetSerializedValue()}", file);
            Assert.Contains("FontSize = 22\n", file);
            Assert.Contains("Mode = LookedAt\n", file);
            Assert.Equal(21, ModConfig.MenuEntries.Count);

            var runner = Object.FindObjectsOfType<Runner>().Single().gameObject;
            Assert.Equal("StorageVision_Runner", runner.name);
            Assert.NotNull(runner.GetComponent<ConfigMenu>());
            Assert.Contains("[Info   :Storage Vision] Storage Vision 0.1.2 lastet", host.Log.ToString());
        }
    }
}
