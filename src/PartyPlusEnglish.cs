/*
 * Translates the user-facing strings of two other BepInEx plugins from Russian to English while
 * the game runs. Awake finds each dependency's assembly through the chainloader and scans its
 * methods for string literals that are keys of Translations.Map. It patches each matching method
 * with a Harmony transpiler that swaps those literals for their English values. It then rewrites
 * matching config entry descriptions and the hub's registered tile titles and descriptions through
 * reflection. All three paths use the same exact-match lookup, so a string is translated only when
 * it appears in the map character for character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;

namespace PartyPlusEnglish
{
    /// <summary>
    /// The two dependency attributes make BepInEx load both target plugins first, so their
    /// instances and configs exist when Awake runs.
    /// </summary>
    [BepInPlugin(Guid, "PartyPlus English", Version)]
    [BepInDependency(PartyPlusGuid)]
    [BepInDependency(ModHubGuid)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "modauthor.partyplus.english";
        public const string Version = "1.0.0";
        const string PartyPlusGuid = "com.yourname.partyplus";
        const string ModHubGuid = "hubauthor.modhub";

        /// <summary>
        /// Counts literal operands rewritten across all patched methods; it is static because the
        /// static Transpiler increments it.
        /// </summary>
        static int _replaced;

        /// <summary>
        /// Patching comes first, then the config descriptions of each found plugin, then the hub
        /// entries once both plugins have been handled.
        /// </summary>
        void Awake()
        {
            var harmony = new Harmony(Guid);
            // Transpiler is private and static, so the lookup needs exactly these binding flags;
            // with the wrong flags GetMethod returns null.
            var transpiler = new HarmonyMethod(typeof(Plugin).GetMethod(
                nameof(Transpiler), BindingFlags.NonPublic | BindingFlags.Static));
            int patched = 0;
            foreach (var dep in new[] { PartyPlusGuid, ModHubGuid })
            {
                // A dependency that is missing from PluginInfos, or whose Instance is null, is
                // logged and skipped. The other plugin is still processed.
                if (!Chainloader.PluginInfos.TryGetValue(dep, out var info) || info.Instance == null)
                {
                    Logger.LogWarning("Plugin not found: " + dep);
                    continue;
                }
                // The plugin instance's runtime type is used only to reach its assembly; every
                // type in that assembly is then searched.
                var asm = info.Instance.GetType().Assembly;
                foreach (var m in TargetMethods(asm))
                    try { harmony.Patch(m, transpiler: transpiler); patched++; }
                    catch (Exception e) { Logger.LogWarning("Could not patch " + m.DeclaringType + "." + m.Name + ": " + e.Message); }
                TranslateConfigDescriptions(info.Instance.Config);
            }
            TranslateHubEntries();
            Logger.LogInfo("PartyPlus English " + Version + ": patched " + patched + " methods, " + _replaced + " strings.");
        }

        /// <summary>
        /// Yields constructors and methods declared directly on each type whose IL contains at
        /// least one translatable literal. Methods with no literal in the map are never patched.
        /// </summary>
        static IEnumerable<MethodBase> TargetMethods(Assembly asm)
        {
            Type[] types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var t in types)
            {
                // Open generic types and generic methods cannot be patched as they are, so both
                // are skipped.
                if (t.IsGenericTypeDefinition) continue;
                bool isPlugin = typeof(BaseUnityPlugin).IsAssignableFrom(t);
                var methods = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly).Cast<MethodBase>()
                    .Concat(t.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly));
                foreach (var m in methods)
                {
                    if (m.IsAbstract || m.ContainsGenericParameters) continue;
                    // A plugin's Awake has already run by the time this plugin loads, so rewriting
                    // its strings would have no visible effect.
                    if (isPlugin && m.Name == "Awake") continue;
                    // Methods without an IL body, such as extern ones, have nothing to scan or
                    // rewrite.
                    if (m.GetMethodBody() == null) continue;
                    if (ContainsTranslatable(m)) yield return m;
                }
            }
        }

        /// <summary>
        /// Reads the method's unpatched IL and returns true at the first ldstr whose operand is a
        /// map key.
        /// </summary>
        static bool ContainsTranslatable(MethodBase m)
        {
            try
            {
                foreach (var ci in PatchProcessor.GetOriginalInstructions(m))
                    if (ci.opcode == OpCodes.Ldstr && ci.operand is string s && Translations.Map.ContainsKey(s))
                        return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Rewrites ldstr operands in place and returns the same instruction list, so the IL length
        /// and branch targets stay unchanged.
        /// </summary>
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var list = new List<CodeInstruction>(instructions);
            foreach (var ci in list)
                if (ci.opcode == OpCodes.Ldstr && ci.operand is string s && Translations.Map.TryGetValue(s, out var r))
                {
                    // The replacement keeps the original placeholders, so later string.Format
                    // calls still line up with their arguments: "{0:0} м" with 12.3 formats as "12
                    // m".
                    ci.operand = r;
                    _replaced++;
                }
            return list;
        }

        /// <summary>
        /// Replaces the descriptions of matching config entries and saves the file only if at least
        /// one changed.
        /// </summary>
        void TranslateConfigDescriptions(ConfigFile cfg)
        {
            // ConfigDescription.Description has no setter, so its backing field is written
            // directly; if the lookup returns null, nothing is translated.
            var f = typeof(ConfigDescription).GetField("<Description>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
            if (f == null) return;
            bool changed = false;
            // Keys are copied into a list first, so the loop does not enumerate the config's own
            // collection while reading entries from it.
            foreach (var key in cfg.Keys.ToList())
            {
                var def = cfg[key].Description;
                // Entries without a description, or whose text is not an exact map key, keep their
                // text unchanged.
                if (def != null && def.Description != null && Translations.Map.TryGetValue(def.Description, out var r))
                {
                    f.SetValue(def, r);
                    changed = true;
                }
            }
            // Saving rewrites the config file with the English description comments; a failed save
            // is only logged.
            if (changed) try { cfg.Save(); } catch (Exception e) { Logger.LogWarning("Config save failed: " + e.Message); }
        }

        /// <summary>
        /// Finds the hub type by its assembly-qualified name and reads the static _entries
        /// collection through reflection. It then translates each entry's Title and Description
        /// fields.
        /// </summary>
        void TranslateHubEntries()
        {
            try
            {
                var t = Type.GetType("ModHub.ModHubAPI, ModHub");
                // If the type, the field, or an enumerable value is missing, the chain ends in
                // null and the method returns without changes.
                var entries = t?.GetField("_entries", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public)?.GetValue(null) as System.Collections.IEnumerable;
                if (entries == null) return;
                foreach (var e in entries)
                {
                    foreach (var name in new[] { "Title", "Description" })
                    {
                        // GetField with no flags finds only public fields; a non-public one, or a
                        // field whose value is not a string, is left alone.
                        var f = e.GetType().GetField(name);
                        if (f == null) continue;
                        if (f.GetValue(e) is string s && Translations.Map.TryGetValue(s, out var r))
                            f.SetValue(e, r);
                    }
                }
            }
            catch (Exception e) { Logger.LogWarning("Hub entry translation failed: " + e.Message); }
        }
    }

    static class Translations
    {
        /// <summary>
        /// Keys must equal the source literals exactly, including leading or trailing spaces,
        /// newlines, rich-text fragments such as "&gt;мёртв&lt;/color&gt;" and format items like
        /// "{0:0.0}". Values keep the same placeholders and tag fragments so the surrounding markup
        /// and formatting still work. Because the collection initializer calls Add, a duplicate key
        /// would throw when the class is first used.
        /// </summary>
        internal static readonly Dictionary<string, string> Map = new Dictionary<string, string>
        {
            {"{0} приглашает тебя в пати\n[{1}] принять   [{2}] отклонить", "{0} invites you to the party\n[{1}] accept   [{2}] decline"},
            {"Слишком далеко для пинга (макс. {0:0} м)", "Too far to ping (max {0:0} m)"},
            {"Сюда", "Here"},
            {"Враг: ", "Enemy: "},
            {"[PartyPlus] Загружено пати: {0}", "[PartyPlus] Parties loaded: {0}"},
            {"[PartyPlus] Не удалось загрузить пати: ", "[PartyPlus] Failed to load parties: "},
            {"[PartyPlus] Не удалось сохранить пати: ", "[PartyPlus] Failed to save parties: "},
            {"Игрок «", "Player \""},
            {"» не в сети", "\" is offline"},
            {" уже в пати", " is already in a party"},
            {"Пати заполнено", "Party is full"},
            {"Приглашение отправлено: ", "Invite sent: "},
            {"Нет активных приглашений", "No active invites"},
            {"Приглашение истекло", "Invite expired"},
            {"перешёл в другое пати", "joined another party"},
            {"Пати уже заполнено", "Party is already full"},
            {" вступил в пати", " joined the party"},
            {" отклонил приглашение", " declined the invite"},
            {"вышел из пати", "left the party"},
            {"Ты не в пати", "You are not in a party"},
            {". Пати распущено", ". Party disbanded"},
            {"{0:0} м", "{0:0} m"},
            {"Панель пати — тащи мышью", "Party panel — drag with mouse"},
            {"не в сети", "offline"},
            {">мёртв</color>", ">dead</color>"},
            {"</color> приглашает тебя в пати", "</color> invites you to the party"},
            {"[{0}] принять    [{1}] отклонить    [{2}] меню", "[{0}] accept    [{1}] decline    [{2}] menu"},
            {"[{0}] / Esc — закрыть   ·   колесо мыши — прокрутка", "[{0}] / Esc — close   ·   mouse wheel — scroll"},
            {"Приглашение от <color=#", "Invite from <color=#"},
            {"Принять", "Accept"},
            {"Отклонить", "Decline"},
            {"Твоё пати", "Your party"},
            {"Ты не в пати. Пригласи кого-нибудь ниже.", "You are not in a party. Invite someone below."},
            {">(ты)</color>", ">(you)</color>"},
            {">не в сети</color>", ">offline</color>"},
            {"Покинуть пати", "Leave party"},
            {"Игроки на сервере", "Players on server"},
            {"Пригласить", "Invite"},
            {"Больше никого нет", "No one else here"},
            {"Интерфейс", "Interface"},
            {"Закрепить панель пати на месте", "Lock party panel in place"},
            {">Перетащи панель мышью, потом поставь галочку обратно.</color>", ">Drag the panel with the mouse, then tick the box again.</color>"},
            {"Размер пинга", "Ping size"},
            {"Прозрачность пинга", "Ping opacity"},
            {"Сбросить позицию панели", "Reset panel position"},
            {"Цвет полосы HP", "HP bar color"},
            {"При малом здоровье", "Low health"},
            {"Порог малого HP", "Low HP threshold"},
            {"Обводка тиммейтов сквозь стены", "Teammate outline through walls"},
            {"Выключена админом сервера", "Disabled by server admin"},
            {"Включить обводку", "Enable outline"},
            {"Яркость", "Brightness"},
            {"Дальность", "Range"},
            {"Сервер", "Server"},
            {">Менять может только админ сервера.</color>", ">Only the server admin can change these.</color>"},
            {"Ты админ — изменения разойдутся всем игрокам, когда закроешь меню.", "You are admin — changes are sent to all players when you close the menu."},
            {"Размер пати", "Party size"},
            {"Время приглашения", "Invite time"},
            {"Частота обновления", "Update rate"},
            {"Пинги включены", "Pings enabled"},
            {"Длительность пинга", "Ping duration"},
            {"Дальность пинга", "Ping range"},
            {"Ники над тиммейтами", "Names above teammates"},
            {"Дальность ников", "Name range"},
            {"Разрешить обводку тиммейтов", "Allow teammate outline"},
            {"Отправить на сервер", "Send to server"},
            {"Отправить на сервер *", "Send to server *"},
            {"выкл", "off"},
            {"без огр.", "unlimited"},
            {"{0:0} с", "{0:0} s"},
            {"{0:0.0} с", "{0:0.0} s"},
            {"Сколько игроков может быть в одном пати.", "How many players can be in one party."},
            {"Как часто (в секундах) сервер рассылает позиции и HP тиммейтов.", "How often (in seconds) the server sends teammate positions and HP."},
            {"Через сколько секунд приглашение в пати сгорает.", "After how many seconds a party invite expires."},
            {"Разрешить пинги для пати.", "Allow pings for the party."},
            {"Сколько секунд пинг висит в мире.", "How many seconds a ping stays in the world."},
            {"Максимальная дальность луча пинга в метрах.", "Maximum ping ray distance in meters."},
            {"Показывать ник, HP и дистанцию над тиммейтами (видно сквозь стены).", "Show name, HP and distance above teammates (visible through walls)."},
            {"С какой максимальной дистанции видно ник тиммейта. 0 = без ограничений.", "Maximum distance at which a teammate's name is visible. 0 = unlimited."},
            {"Разрешить игрокам подсвечивать тиммейтов сквозь стены. Если выключено — обводки не будет ни у кого.", "Allow players to highlight teammates through walls. If off, nobody gets an outline."},
            {"Поставить пинг туда, куда смотришь (по умолчанию колёсико мыши).", "Place a ping where you are looking (default: mouse wheel click)."},
            {"Быстро принять приглашение в пати.", "Quickly accept a party invite."},
            {"Быстро отклонить приглашение в пати.", "Quickly decline a party invite."},
            {"Панель с никами и HP тиммейтов.", "Panel with teammate names and HP."},
            {"true = панель пати закреплена на месте. false = свободное перемещение: открой меню пати (или инвентарь) и перетащи панель мышью. Позиция сохраняется сама.", "true = party panel is locked in place. false = free movement: open the party menu (or inventory) and drag the panel with the mouse. Position is saved automatically."},
            {"Отступ панели пати слева (пиксели).", "Party panel offset from the left (pixels)."},
            {"Отступ панели пати сверху (пиксели).", "Party panel offset from the top (pixels)."},
            {"Размер метки пинга на экране (1 = обычный, 0.5 = в два раза меньше).", "Ping marker size on screen (1 = normal, 0.5 = half size)."},
            {"Непрозрачность метки пинга (1 = полностью видна, 0.2 = почти прозрачная).", "Ping marker opacity (1 = fully visible, 0.2 = almost transparent)."},
            {"Цвет полосы здоровья тиммейтов (HEX, например B8E0F2FF). Меняется и в меню пати.", "Teammate health bar color (HEX, e.g. B8E0F2FF). Can also be changed in the party menu."},
            {"Цвет полосы, когда у тиммейта мало здоровья.", "Bar color when a teammate has low health."},
            {"При какой доле HP полоса меняет цвет (0.3 = 30%). 0 = никогда.", "HP fraction at which the bar changes color (0.3 = 30%). 0 = never."},
            {"Убирает ванильную полосу HP над игроками из твоего пати — вместо неё рисуется полоса PartyPlus (ник, HP, дистанция). У мобов и чужих игроков всё как было.", "Hides the vanilla HP bar above your party members and draws the PartyPlus bar instead (name, HP, distance). Mobs and other players are unchanged."},
            {"Размер цифры расстояния до тиммейта и до пинга.", "Size of the distance number for teammates and pings."},
            {"Подсвечивать силуэт тиммейта, когда он за стеной, деревом или горой.", "Highlight a teammate's silhouette when they are behind a wall, tree or mountain."},
            {"Цвет силуэта тиммейта сквозь стены (HEX). Меняется и в меню пати.", "Teammate silhouette color through walls (HEX). Can also be changed in the party menu."},
            {"Насколько яркий силуэт (1 = сплошной, 0.2 = еле видно).", "How bright the silhouette is (1 = solid, 0.2 = barely visible)."},
            {"До какого расстояния (м) подсвечивать тиммейтов. 0 = без ограничений.", "Up to what distance (m) teammates are highlighted. 0 = unlimited."},
            {"Использовать шрифт Valheim. Если вместо русских букв квадратики — выключи. Применяется после перезапуска.", "Use the Valheim font. If letters show up as squares, turn this off. Applies after restart."},
            {"Масштаб всего интерфейса мода.", "Scale of the whole mod interface."},
            {"Пати, приглашения, HUD и пинги", "Party, invites, HUD and pings"},
            {"PartyPlus 1.8.0 загружен", "PartyPlus 1.8.0 loaded"},
            {"[PartyPlus] Шейдер Hidden/Internal-Colored не найден — обводка тиммейтов отключена", "[PartyPlus] Shader Hidden/Internal-Colored not found — teammate outline disabled"},
            {"[PartyPlus] EnemyHud.UpdateHuds не найден — стандартная полоса над тиммейтами не будет скрываться", "[PartyPlus] EnemyHud.UpdateHuds not found — the vanilla bar above teammates will not be hidden"},
            {"{0} / Esc — закрыть", "{0} / Esc — close"},
            {"Все плитки скрыты — включи их в настройках", "All tiles are hidden — enable them in settings"},
            {"Пока ни один мод не подключён к хабу", "No mods are connected to the hub yet"},
            {"Основное", "General"},
            {"Клавиша хаба", "Hub key"},
            {"Нажми клавишу...", "Press a key..."},
            {"Надпись окна", "Window caption"},
            {"Плиток в ряду", "Tiles per row"},
            {"Рядов без прокрутки", "Rows without scrolling"},
            {"Масштаб меню", "Menu scale"},
            {"Плитки в хабе", "Tiles in hub"},
            {"Пока ни один мод не подключён", "No mods connected yet"},
            {"Сбросить всё", "Reset all"},
            {"Изменения сохраняются сразу. Esc — назад", "Changes are saved immediately. Esc — back"},
            {"Нажми новую клавишу (можно с Ctrl/Shift/Alt). Esc — отмена", "Press a new key (Ctrl/Shift/Alt allowed). Esc — cancel"},
            {"Клавиша, открывающая общее меню модов", "Key that opens the shared mod menu"},
            {"Надпись внизу окна хаба", "Caption at the bottom of the hub window"},
            {"Сколько рядов видно без прокрутки", "How many rows are visible without scrolling"},
            {"Масштаб всех меню, использующих ModHub", "Scale of all menus that use ModHub"},
            {"id плиток через запятую, которые скрыты в хабе (удобнее менять в самом хабе через шестерёнку)", "Comma-separated tile ids hidden in the hub (easier to change in the hub itself via the gear)"},
        };
    }
}
