namespace SMFramework.Enumerations
{
    /// <summary>
    /// Return key of the soft keyboard for an SMEntry.
    /// </summary>
    public enum ReturnKeyType
    {
        Default,
        Done,
        Go,
        Next,
        Search,
        Send
    }
}
