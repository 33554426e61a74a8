namespace AbFlexTrans
{
    /// <summary>
    /// The language the user works in.
    /// </summary>
    public class LanguageInfo
    {
        public LanguageInfo(string languageName)
        {
            LanguageName = languageName;
        }

        /// <summary>
        /// Set only by the constructor, and may be null.
        /// </summary>
        public string LanguageName { get; private set; }
    }
}
