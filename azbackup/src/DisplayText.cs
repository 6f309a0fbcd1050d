namespace Devart
{
    /// <summary>
    /// Text formatting for console messages.
    /// </summary>
    internal static class DisplayText
    {
        /// <summary>
        /// Puts a name in double quotes, e.g. AdventureWorks becomes "AdventureWorks".
        /// </summary>
        internal static string Quote(string text)
        {
            return "\"" + text + "\"";
        }
    }
}
