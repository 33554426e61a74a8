/*
 * Holds setting entries in memory, keyed by their Key, and mirrors them in an XML file of Entry
 * elements under one root. The constructor loads the file if it exists, and each SetEntry rewrites
 * the whole file from all entries. Reads and writes share one lock on the dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AbSettingsKeeper
{
    /// <summary>
    /// Keeps setting entries in a file: reads the file when made and writes it whenever an entry is set.
    /// </summary>
    public class SettingsKeeper
    {
        #region Fields

        private readonly string _filePath;
        private readonly Dictionary<string, SettingEntry> _entries = new Dictionary<string, SettingEntry>();

        #endregion

        #region Constructors

        public SettingsKeeper(string filePath)
        {
            _filePath = filePath;
            if (!File.Exists(filePath))
            {
                return;
            }
            // A missing attribute gives null through the string cast. When two elements share a
            // key, the later one wins.
            foreach (var element in XDocument.Load(filePath).Root.Elements("Entry"))
            {
                var entry = new SettingEntry((string)element.Attribute("Key"), (string)element.Attribute("Group"),
                                             (string)element.Attribute("Value"));
                _entries[entry.Key] = entry;
            }
        }

        #endregion

        #region Public Methods

        public SettingEntry GetEntry(string key)
        {
            lock (_entries)
            {
                SettingEntry entry;
                return _entries.TryGetValue(key, out entry) ? entry : null;
            }
        }

        public void SetEntry(SettingEntry entry)
        {
            lock (_entries)
            {
                // Group is not part of the key, so this entry replaces any earlier entry with the
                // same Key, even one in another group.
                _entries[entry.Key] = entry;
                var root = new XElement("Settings", _entries.Values.Select(e => new XElement("Entry",
                    new XAttribute("Key", e.Key), new XAttribute("Group", e.Group), new XAttribute("Value", e.Value))));
                // Saving inside the lock stops two writers from saving the file at the same time
                // or interleaving their dictionary changes.
                new XDocument(root).Save(_filePath);
            }
        }

        #endregion
    }
}
