// Stand-in for BepInEx's configuration, which no registry serves: Bind keeps each entry in
// memory, and Save writes them to the plug-in's .cfg file.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    /// <summary>
    /// Equals and GetHashCode are not overridden in this stub, unlike BepInEx, so two definitions
    /// with the same section and key count as different dictionary keys.
    /// </summary>
    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }
    }

    public class ConfigDescription
    {
        // Get-only, as in BepInEx: only its compiler backing field can change it.
        public string Description { get; }

        public ConfigDescription(string description)
        {
            Description = description;
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public abstract object BoxedValue { get; }

        protected ConfigEntryBase(ConfigDefinition definition, ConfigDescription description)
        {
            Definition = definition;
            Description = description;
        }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        public T Value { get; set; }
        public override object BoxedValue => Value;

        internal ConfigEntry(ConfigDefinition definition, T value, ConfigDescription description) : base(definition, description)
        {
            Value = value;
        }
    }

    public class ConfigFile
    {
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> _entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        public string ConfigFilePath { get; }
        public ICollection<ConfigDefinition> Keys => _entries.Keys;
        public ConfigEntryBase this[ConfigDefinition key] => _entries[key];

        public ConfigFile(string configFilePath)
        {
            ConfigFilePath = configFilePath;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
            // Binding the same section and key again adds a second entry in this stub, whereas
            // BepInEx returns the entry already bound.
            _entries[entry.Definition] = entry;
            return entry;
        }

        /// <summary>
        /// Writes every entry under its [section], each with its description as a comment line.
        /// </summary>
        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in _entries.Values.GroupBy(e => e.Definition.Section))
            {
                text.AppendLine("[" + section.Key + "]").AppendLine();
                foreach (var e in section)
                    text.AppendLine("## " + e.Description.Description).AppendLine(e.Definition.Key + " = " + e.BoxedValue).AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }
}
