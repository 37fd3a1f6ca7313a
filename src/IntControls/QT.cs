// Named words of the interface controls, each looked up under its own name in the project's string table.
using zalvolin.Properties;

namespace IntControls
{
    /// <summary>
    /// Each property reads the shared Resources.ResourceManager on every access rather than caching
    /// the result. It therefore follows the current UI culture at the moment of the read and gives
    /// null for a name the table lacks.
    /// </summary>
    internal static class QT
    {
        /// <summary>
        /// nameof ties the key to the property name, so renaming a property also renames the key it
        /// asks for. The table must then hold an entry under the new name, or the property returns
        /// null.
        /// </summary>
        internal static string Accessing => Resources.ResourceManager.GetString(nameof(Accessing));
        internal static string But => Resources.ResourceManager.GetString(nameof(But));
        internal static string Combine => Resources.ResourceManager.GetString(nameof(Combine));
        internal static string Dataconnection => Resources.ResourceManager.GetString(nameof(Dataconnection));
        internal static string DqOldAop => Resources.ResourceManager.GetString(nameof(DqOldAop));
        internal static string Error => Resources.ResourceManager.GetString(nameof(Error));
        internal static string ErrorEncountered2 => Resources.ResourceManager.GetString(nameof(ErrorEncountered2));
        internal static string Is => Resources.ResourceManager.GetString(nameof(Is));
        internal static string Notestablished1 => Resources.ResourceManager.GetString(nameof(Notestablished1));
        internal static string OperatingSystem => Resources.ResourceManager.GetString(nameof(OperatingSystem));
        internal static string Operation => Resources.ResourceManager.GetString(nameof(Operation));
        internal static string Statement => Resources.ResourceManager.GetString(nameof(Statement));
        internal static string Were => Resources.ResourceManager.GetString(nameof(Were));
        internal static string When => Resources.ResourceManager.GetString(nameof(When));
        internal static string WillClose => Resources.ResourceManager.GetString(nameof(WillClose));
    }
}
