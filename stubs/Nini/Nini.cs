// Stand-in for the Nini configuration library, which no package registry here serves. It holds
// only the members that vmMelsecClient's settings call and hands the INI reading and writing on
// to the ini-parser-netstandard package.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IniParser;
using IniParser.Model;

namespace Nini.Config
{
    /// <summary>
    /// A source of named configuration sections.
    /// </summary>
    public interface IConfigSource
    {
        /// <summary>
        /// The sections of this source, by name.
        /// </summary>
        ConfigCollection Configs { get; }

        /// <summary>
        /// Adds an empty section and returns it.
        /// </summary>
        IConfig AddConfig(string name);
    }

    /// <summary>
    /// One section: keys with text values.
    /// </summary>
    public interface IConfig
    {
        /// <summary>
        /// The value of a key, or null when the key is absent.
        /// </summary>
        string Get(string key);

        /// <summary>
        /// The value of a key, or null when the key is absent.
        /// </summary>
        string GetString(string key);

        /// <summary>
        /// The value of a key as a number; throws when the key is absent or not a number.
        /// </summary>
        int GetInt(string key);

        /// <summary>
        /// The value of a key as a flag; throws when the key is absent or not a flag.
        /// </summary>
        bool GetBoolean(string key);

        /// <summary>
        /// The keys in file order.
        /// </summary>
        string[] GetKeys();

        /// <summary>
        /// Sets a key to the value's text.
        /// </summary>
        void Set(string key, object value);
    }

    /// <summary>
    /// The sections of a source; the indexer gives null for a section that is absent.
    /// </summary>
    public class ConfigCollection
    {
        private readonly List<IConfig> _configs = new List<IConfig>();

        /// <summary>
        /// The section of that name, or null.
        /// </summary>
        public IConfig this[string name]
        {
            get { return _configs.Cast<IniConfig>().FirstOrDefault(c => c.Name == name); }
        }

        internal void Add(IConfig config)
        {
            _configs.Add(config);
        }

        internal IEnumerable<IniConfig> All
        {
            get { return _configs.Cast<IniConfig>(); }
        }
    }

    /// <summary>
    /// A section of an INI file, keys kept in the order they were read or set.
    /// </summary>
    public class IniConfig : IConfig
    {
        private readonly List<KeyValuePair<string, string>> _values = new List<KeyValuePair<string, string>>();

        internal IniConfig(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The section name.
        /// </summary>
        public string Name { get; private set; }

        /// <inheritdoc />
        public string Get(string key)
        {
            int index = _values.FindIndex(kv => kv.Key == key);
            return index < 0 ? null : _values[index].Value;
        }

        /// <inheritdoc />
        public string GetString(string key)
        {
            return Get(key);
        }

        /// <inheritdoc />
        public int GetInt(string key)
        {
            return int.Parse(GetRequired(key));
        }

        /// <inheritdoc />
        public bool GetBoolean(string key)
        {
            return bool.Parse(GetRequired(key));
        }

        /// <inheritdoc />
        public string[] GetKeys()
        {
            return _values.Select(kv => kv.Key).ToArray();
        }

        /// <inheritdoc />
        public void Set(string key, object value)
        {
            var pair = new KeyValuePair<string, string>(key, value == null ? "" : value.ToString());
            int index = _values.FindIndex(kv => kv.Key == key);
            if (index < 0)
                _values.Add(pair);
            else
                _values[index] = pair;
        }

        private string GetRequired(string key)
        {
            string value = Get(key);
            if (value == null)
                throw new ArgumentException("Value not found: " + key);
            return value;
        }
    }

    /// <summary>
    /// Configuration read from and saved to an INI file in UTF-8.
    /// </summary>
    public class IniConfigSource : IConfigSource
    {
        private readonly ConfigCollection _configs = new ConfigCollection();

        /// <summary>
        /// An empty source.
        /// </summary>
        public IniConfigSource()
        {
        }

        /// <summary>
        /// A source read from the file.
        /// </summary>
        public IniConfigSource(string fileName)
        {
            IniData data = new FileIniDataParser().ReadFile(fileName, Encoding.UTF8);
            foreach (SectionData section in data.Sections)
            {
                IConfig config = AddConfig(section.SectionName);
                foreach (KeyData key in section.Keys)
                    config.Set(key.KeyName, key.Value);
            }
        }

        /// <inheritdoc />
        public ConfigCollection Configs
        {
            get { return _configs; }
        }

        /// <inheritdoc />
        public IConfig AddConfig(string name)
        {
            IniConfig config = new IniConfig(name);
            _configs.Add(config);
            return config;
        }

        /// <summary>
        /// Writes every section to the file.
        /// </summary>
        public void Save(string fileName)
        {
            IniData data = new IniData();
            foreach (IniConfig config in _configs.All)
            {
                data.Sections.AddSection(config.Name);
                foreach (string key in config.GetKeys())
                    data[config.Name].AddKey(key, config.Get(key));
            }
            new FileIniDataParser().WriteFile(fileName, data, new UTF8Encoding(false));
        }
    }
}
