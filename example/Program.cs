// The start: plays the mod loader's and the game's part around the plugin, with the stand-ins in stubs/.
// It loads the store level, loads the plugin as the loader does, then steps frames with the camera turned
// to each view and prints the info box's text and the outlined object.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using StorageVision;
using TMPro;
using UnityEngine;

string configFolder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "storagevision-example");
if (args.Length == 0 && Directory.Exists(configFolder)) Directory.Delete(configFolder, true);
Paths.ConfigPath = configFolder;

StoreLevel level = StoreLevel.Load();
new GameObject("BepInEx_Manager").AddComponent<Plugin>();
EngineHost.Step();

void Show(string title)
{
    EngineHost.Step(10);
    Console.WriteLine($"== {title} ==");
    GameObject hud = GameObject.Find("StorageVision_CenterHud");
    string text = hud != null ? hud.transform.Find("Text").GetComponent<TMP_Text>().text : "(hidden)";
    Console.WriteLine("info box: " + text.Replace("\n", "\n          "));
    Console.WriteLine("outlined: " + string.Join(", ", StoreLevel.Outlined().Select(o => o.name).DefaultIfEmpty("(none)")));
    Console.WriteLine();
}

level.LookAt(level.StorageSlot(0, 0).position);
Show("Storage box: 12 of 20");
level.LookAt(level.StorageSlot(0, 1).position);
Show("Storage box: full");

level.Packaging.currentOrderIn[1] = "17|Corner Shop|x|3_3_5_9";
level.Packaging.itemsData1 = "3|5|5";
level.LookAt(new Vector3(3f, StoreLevel.EyeHeight, StoreLevel.TableZ(1)), level.TablePart(level.Packaging.boxContainersParentOBJ, 1).position);
Show("Packing table with an order");

level.LookAt(level.StorageSlot(0, 0).position);
level.ShowProductPanel(0);
EngineHost.Step(2);
var panel = (RectTransform)level.ProductShow.transform.Find("Container");
Show($"Product panel moved to the centre: anchors {panel.anchorMin}, top at {panel.anchoredPosition.y}; " +
     $"info box top at {((RectTransform)GameObject.Find("StorageVision_CenterHud").transform).anchoredPosition.y}");
level.HideProductPanel();

EngineHost.PressKey(KeyCode.F5);
EngineHost.Step();
Console.WriteLine("== Settings menu (F5) ==");
foreach (GuiControl control in GUI.Controls.Where(c => c.Kind != "Label"))
    Console.WriteLine("  " + control);
GUI.QueueToolbar("Which box", "Both");
EngineHost.Step();
EngineHost.PressKey(KeyCode.Escape);
EngineHost.Step();
Console.WriteLine("picked Which box = Both, closed with Esc; menu open: " + GUI.Controls.Any());
Console.WriteLine();

level.PickUpTray(3);
level.LookAt(level.StorageSlot(0, 1).position);
Show("Holding the order tray, the order needing Canned Beans next: the nearest box of them is outlined");
