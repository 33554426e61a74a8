namespace AbSettingsKeeper
{
    /// <summary>
    /// One setting: a value under a key, in a group.
    /// </summary>
    public class SettingEntry
    {
        /// <summary>
        /// An entry can't be changed; SetEntry takes a new one under the same key.
        /// </summary>
        public SettingEntry(string key, string group, string value)
        {
            Key = key;
            Group = group;
            Value = value;
        }

        public string Key { get; private set; }

        public string Group { get; private set; }

        public string Value { get; private set; }
    }
}
