using System;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using ModHub;
using PartyPlus;

namespace Example
{
    /// <summary>
    /// Does the host's part: loads both mods and the plug-in, as BepInEx and the game would, then
    /// shows once what a player would see of them.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            Chainloader.Load(typeof(ModHubPlugin).Assembly, typeof(PartyPlusPlugin).Assembly, typeof(PartyPlusEnglish.Plugin).Assembly);
            // Play is compiled only now, after the plug-in has patched the mods.
            Play(args.Length > 0 ? args : new[] { "Bjorn", "Astrid", "Ulf", "Sigrid" });
        }

        /// <summary>
        /// Invites each name into a party of two; the last name is a player who is offline.
        /// </summary>
        static void Play(string[] names)
        {
            var party = new Party(2, names.Take(names.Length - 1).ToArray());
            foreach (var name in names)
                Console.WriteLine(party.Invite(name));
            Console.WriteLine(party.Members());
            Console.WriteLine("Ping: " + Party.PingText);
            Console.WriteLine();
            Console.WriteLine(ModHubAPI.Render());
            foreach (var guid in new[] { "com.yourname.partyplus", "hubauthor.modhub" })
            {
                var path = Chainloader.PluginInfos[guid].Instance.Config.ConfigFilePath;
                Console.WriteLine();
                Console.WriteLine("== " + path);
                Console.Write(File.ReadAllText(path));
            }
        }
    }
}
