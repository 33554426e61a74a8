namespace VKeyboard
{
    /// <summary>
    /// What a virtual keyboard calls on the control that has the focus.
    /// </summary>
    public interface ITextInjectable
    {
        void InsertText(string str);

        void Backspace();
    }
}
