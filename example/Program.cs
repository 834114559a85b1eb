// The start: the host's part only. Loads the plug-in as BepInEx would, runs the game's start-up and prints what
// the plug-in registered, its text read back from the language table.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using RoR2;

Chainloader.LoadPlugins(Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "LowKeyMidItems.dll")));
RoR2Application.Startup();
foreach (ItemDef item in ItemCatalog.allItemDefs.Where(d => d.name.StartsWith("LKM_")))
    Console.WriteLine($"{item.name} [{item.tier}] {Language.GetString(item.nameToken)}: {Language.GetString(item.pickupToken)}");
foreach (EquipmentDef equipment in EquipmentCatalog.allEquipmentDefs.Where(d => d.name.StartsWith("LKM_")))
    Console.WriteLine($"{equipment.name} [Equipment] {Language.GetString(equipment.nameToken)}: {Language.GetString(equipment.pickupToken)}");
