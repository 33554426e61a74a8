namespace AbCommons.Enums
{
    /// <summary>
    /// The licence types a program of this library can run under.
    /// </summary>
    public enum LicenseTypeEnum
    {
        /// <summary>
        /// ReportBug writes the value's name, such as Trial.
        /// </summary>
        Free, Trial, Full
    }
}
