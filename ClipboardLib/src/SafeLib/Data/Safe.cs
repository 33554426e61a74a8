namespace SafeLib.Data
{
    /// <summary>
    /// A password safe, the owner of the passwords kept in it.
    /// </summary>
    public class Safe
    {
    }
}
