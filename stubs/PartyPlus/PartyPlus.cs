// Stand-in for the PartyPlus mod, which no registry serves: its settings, its hub tile and a small
// party whose messages are built from Russian literals, as in the mod. No game or network.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using ModHub;

namespace PartyPlus
{
    [BepInPlugin("com.yourname.partyplus", "PartyPlus", "1.8.0")]
    [BepInDependency("hubauthor.modhub")]
    public class PartyPlusPlugin : BaseUnityPlugin
    {
        void Awake()
        {
            Config.Bind("Сервер", "Размер пати", 4, "Сколько игроков может быть в одном пати.");
            Config.Bind("Сервер", "Время приглашения", 30f, "Через сколько секунд приглашение в пати сгорает.");
            Config.Bind("Интерфейс", "Шрифт", "Norse", "Шрифт панели пати.");
            ModHubAPI.Register("PartyPlus", "Пати, приглашения, HUD и пинги");
            Logger.LogInfo("PartyPlus 1.8.0 загружен");
        }
    }

    public class Party
    {
        public static readonly string PingText = "Сюда";

        readonly int _size;
        readonly string[] _online;
        readonly List<string> _members = new List<string>();

        /// <param name="online">The players on the server.</param>
        public Party(int size, params string[] online)
        {
            _size = size;
            _online = online;
        }

        public string Invite(string name)
        {
            if (!_online.Contains(name)) return "Игрок «" + name + "» не в сети";
            if (_members.Count >= _size) return "Пати заполнено";
            _members.Add(name);
            return "Приглашение отправлено: " + name;
        }

        public string Members() => "В пати: " + string.Join(", ", _members);
    }
}
