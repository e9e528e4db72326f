// Stand-in for the ModHub mod, which no registry serves: a hub where mods register a tile, shown
// here as text instead of a game window. Its texts are Russian, as in the mod.
using System.Collections.Generic;
using System.Text;
using BepInEx;
using BepInEx.Configuration;

namespace ModHub
{
    [BepInPlugin("hubauthor.modhub", "ModHub", "1.0.0")]
    public class ModHubPlugin : BaseUnityPlugin
    {
        internal static ConfigEntry<string> HubKey;

        void Awake()
        {
            HubKey = Config.Bind("Основное", "Клавиша хаба", "F7", "Клавиша, открывающая общее меню модов");
            Config.Bind("Основное", "Масштаб меню", 1f, "Масштаб всех меню, использующих ModHub");
        }
    }

    public class HubEntry
    {
        public string Title;
        public string Description;
    }

    public static class ModHubAPI
    {
        static readonly List<HubEntry> _entries = new List<HubEntry>();

        public static void Register(string title, string description)
        {
            _entries.Add(new HubEntry { Title = title, Description = description });
        }

        /// <summary>
        /// The hub window: a line for each tile, and the key that closes it.
        /// </summary>
        public static string Render()
        {
            var text = new StringBuilder();
            if (_entries.Count == 0) text.AppendLine("Пока ни один мод не подключён к хабу");
            foreach (var e in _entries)
                text.AppendLine(e.Title + " — " + e.Description);
            return text.Append(string.Format("{0} / Esc — закрыть", ModHubPlugin.HubKey.Value)).ToString();
        }
    }
}
