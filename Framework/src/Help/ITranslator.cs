/*
 * Declares a one-method contract that turns one string into another.
 */
namespace Help
{
    public interface ITranslator
    {
        string Translate(string str);
    }
}
