// Named texts of the connection layer, each looked up under its own name in the project's string table.
using zalvolin.Properties;

namespace InitConnect
{
    internal static class GeneralRegex
    {
        internal static string operationsprocline => Resources.ResourceManager.GetString(nameof(operationsprocline));
    }

    internal static class MessageTypes
    {
        internal static string NoDBFound => Resources.ResourceManager.GetString(nameof(NoDBFound));
    }
}
