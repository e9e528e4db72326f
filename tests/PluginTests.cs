/*
 * Tests check that the plug-in turns the two mods' Russian texts into English: strings that
 * patched methods return, config descriptions in memory and in the saved files, and the hub tiles.
 * The static constructor clears the config folder and loads all three assemblies once, keeping
 * everything they logged in LoadLog. Tests read that log or the shared Chainloader.PluginInfos.
 * LoadWith runs another load against a temporary set of PluginInfos and then puts the earlier set
 * back, so later tests still find the first instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using ModHub;
using PartyPlus;
using Xunit;

namespace PartyPlusEnglish.Tests
{
    /// <summary>
    /// Harmony patches and Chainloader.PluginInfos last for the whole process. Both mods and the
    /// plug-in are loaded once, before any test; a test that loads again with other PluginInfos
    /// puts the old ones back.
    /// </summary>
    public class PluginTests
    {
        const string PartyPlusGuid = "com.yourname.partyplus";
        const string ModHubGuid = "hubauthor.modhub";
        static readonly string LoadLog;

        static PluginTests()
        {
            var configFolder = Path.Combine(AppContext.BaseDirectory, "BepInEx");
            // Deleting the folder first means the saved .cfg files checked below were written by
            // this run, not left from an earlier one.
            if (Directory.Exists(configFolder)) Directory.Delete(configFolder, true);
            LoadLog = Load(typeof(ModHubPlugin).Assembly, typeof(PartyPlusPlugin).Assembly, typeof(Plugin).Assembly);
        }

        [Fact]
        public void CodeTexts_ReadInEnglish()
        {
            // A size of 1 with two players online reaches each of Invite's three returns: Bjorn
            // joins, Astrid finds the party full, and Ulf is not online.
            var party = new Party(1, "Bjorn", "Astrid");
            Assert.Equal("Invite sent: Bjorn", party.Invite("Bjorn"));
            Assert.Equal("Party is full", party.Invite("Astrid"));
            Assert.Equal("Player \"Ulf\" is offline", party.Invite("Ulf"));
            Assert.Equal("Here", Party.PingText);
            // "В пати: " is no key of the Map.
            Assert.Equal("В пати: Bjorn", party.Members());
            // Party.Invite, Party's static constructor and ModHubAPI.Render; not the plug-ins' Awake.
            Assert.Contains("PartyPlus English 1.0.0: patched 3 methods, 7 strings.", LoadLog);
        }

        [Fact]
        public void ConfigDescriptions_TranslatedAndSaved()
        {
            var partyPlus = Chainloader.PluginInfos[PartyPlusGuid].Instance.Config;
            var modHub = Chainloader.PluginInfos[ModHubGuid].Instance.Config;
            // The font description is expected to stay Russian; the order follows config.Keys.
            Assert.Equal(new[] { "How many players can be in one party.", "After how many seconds a party invite expires.", "Шрифт панели пати." }, Descriptions(partyPlus));
            Assert.Equal(new[] { "Key that opens the shared mod menu", "Scale of all menus that use ModHub" }, Descriptions(modHub));
            var saved = File.ReadAllText(partyPlus.ConfigFilePath);
            Assert.Contains("## How many players can be in one party.", saved);
            Assert.Contains("## Шрифт панели пати.", saved);
            Assert.Contains("## Key that opens the shared mod menu", File.ReadAllText(modHub.ConfigFilePath));
        }

        [Fact]
        public void HubTiles_Translated()
        {
            Assert.Equal("PartyPlus — Party, invites, HUD and pings" + Environment.NewLine + "F7 / Esc — close", ModHubAPI.Render());
        }

        [Fact]
        public void DependencyWithoutInstance_WarnedAndOtherStillTranslated()
        {
            // PartyPlus is registered as found but not started, with a null Instance, and its
            // assembly is not loaded, so the plug-in has to warn and still translate ModHub.
            var (log, loaded) = LoadWith(new Dictionary<string, PluginInfo> { [PartyPlusGuid] = new PluginInfo() },
                typeof(ModHubPlugin).Assembly, typeof(Plugin).Assembly);
            Assert.Contains("Plugin not found: " + PartyPlusGuid, log);
            Assert.DoesNotContain("Plugin not found: " + ModHubGuid, log);
            // ModHubAPI.Render alone.
            Assert.Contains("PartyPlus English 1.0.0: patched 1 methods, ", log);
            Assert.Contains("Key that opens the shared mod menu", Descriptions(loaded[ModHubGuid].Instance.Config));
        }

        [Fact]
        public void PatchAndSaveFailures_WarnedAndSkipped()
        {
            var mod = new FakeMod();
            // A folder where the .cfg file should be makes Save fail.
            Directory.CreateDirectory(mod.Config.ConfigFilePath);
            // FakeMod is registered under the PartyPlus GUID, and ModHub is registered without an
            // instance, so only the plug-in's own assembly is loaded and both error paths run in
            // one load.
            var (log, _) = LoadWith(new Dictionary<string, PluginInfo> { [PartyPlusGuid] = new PluginInfo { Instance = mod }, [ModHubGuid] = new PluginInfo() },
                typeof(Plugin).Assembly);
            Assert.Contains("Plugin not found: " + ModHubGuid, log);
            Assert.Contains("Could not patch PartyPlusEnglish.Tests.FakeMod.Varargs: ", log);
            // Full still comes back in English, so the failed Varargs patch did not stop the other
            // patches.
            Assert.Equal("Party is full", FakeMod.Full());
            Assert.Contains("Config save failed: ", log);
            // The description is translated in memory even though saving it failed.
            Assert.Equal(new[] { "Ping size" }, Descriptions(mod.Config));
        }

        static string[] Descriptions(ConfigFile config) => config.Keys.Select(k => config[k].Description.Description).ToArray();

        static (string, Dictionary<string, PluginInfo>) LoadWith(Dictionary<string, PluginInfo> registered, params Assembly[] assemblies)
        {
            // The copy is taken before the overrides go in; the finally block restores it even if
            // Load throws.
            var saved = new Dictionary<string, PluginInfo>(Chainloader.PluginInfos);
            foreach (var info in registered) Chainloader.PluginInfos[info.Key] = info.Value;
            // The result copies PluginInfos before the finally block clears the shared dictionary.
            try { return (Load(assemblies), new Dictionary<string, PluginInfo>(Chainloader.PluginInfos)); }
            finally
            {
                Chainloader.PluginInfos.Clear();
                // Clearing and then adding restores exactly the earlier entries and drops any that
                // this load added.
                foreach (var info in saved) Chainloader.PluginInfos.Add(info.Key, info.Value);
            }
        }

        /// <summary>
        /// Loads the plug-ins and returns what they logged.
        /// </summary>
        static string Load(params Assembly[] assemblies)
        {
            var console = Console.Out;
            var log = new StringWriter();
            // The loggers write to the console, so the StringWriter catches every line; the
            // finally block restores the console even on failure.
            Console.SetOut(log);
            try { Chainloader.Load(assemblies); }
            finally { Console.SetOut(console); }
            return log.ToString();
        }
    }

    /// <summary>
    /// A mod for the error paths. Harmony can't patch a varargs method. The Map keys stand in this
    /// class alone, since the plug-in patches every method of this assembly that holds one.
    /// </summary>
    [BepInPlugin("tests.fakemod", "FakeMod", "1.0.0")]
    public class FakeMod : BaseUnityPlugin
    {
        public FakeMod()
        {
            // The entry is bound in the constructor because nothing calls Awake when a test
            // creates FakeMod directly.
            Config.Bind("Интерфейс", "Размер пинга", 1f, "Размер пинга");
        }

        /// <summary>
        /// __arglist makes this a varargs method, which the class summary says Harmony can't patch.
        /// </summary>
        public static string Varargs(__arglist) => "Сюда";

        public static string Full() => "Пати заполнено";
    }
}
