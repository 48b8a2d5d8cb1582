/*
 * BepInEx plugin entry point: when enabled, it hands its logger to Mod and hooks
 * RainWorld.OnModsInit so Mod.Initialize runs during mod initialization.
 */
using BepInEx;

namespace KillFeed
{
    [BepInPlugin(GUID, MOD_NAME, VERSION)]
    public class KillFeedPlugin : BaseUnityPlugin
    {
        public const string VERSION = "1.0.4";
        public const string MOD_NAME = "Kill Feed";
        public const string MOD_ID = "killfeed";
        public const string AUTHOR = "dranoria";
        public const string GUID = AUTHOR + "." + MOD_ID;

        public void OnEnable()
        {
            Mod.Logger = Logger;
            On.RainWorld.OnModsInit += Mod.Initialize;
        }
    }
}
