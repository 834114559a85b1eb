/*
 * Entry point loaded by BepInEx, which won't load it unless the listed R2API modules are present.
 * Awake sets the shared logger and then initialises each item once.
 */
using BepInEx;
using LowKeyMidItems.Items;

namespace LowKeyMidItems
{
    [BepInPlugin(GUID, Name, Version)]
    [BepInDependency("com.bepis.r2api.items", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    public class LowKeyMidItemsPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.lowkeymid.LowKeyMidItems";
        public const string Name = "LowKeyMidItems";
        public const string Version = "1.0.3";

        internal static BepInEx.Logging.ManualLogSource Log;

        private void Awake()
        {
            // Assigned first because ModAssets reports missing assets through this logger during
            // the Init calls.
            Log = Logger;
            Plunger.Init();
            FeralScrungler.Init();
            VoraciousFangs.Init();
            Thingamajig.Init();
            MurderousPrawn.Init();
            LitanousGrub.Init();
            TwistedBaculum.Init();
            OrbitalStrikeCannon.Init();
            KrombCore.Init();
            ChaliceOfBlood.Init();
            HexOfMildDiscomfort.Init();
            HexOfDismemberment.Init();
            VoidCorruption.Init();
            Log.LogInfo("Loaded. +10% whatever.");
        }
    }
}
