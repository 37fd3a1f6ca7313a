// Lookups of the project's messages and SQL text in its string table, src/Properties/Resources.resx:
// a numbered one asks for "C" + n, a named one for its own name; a name the table does not hold gives null.
using zalvolin.Properties;

namespace zalvolin
{
    public partial class now_prideren_ctclexport
    {
        /// <summary>
        /// Builds the key by prefixing C to the decimal number, so lcMessage(205) reads the entry
        /// named C205, the same one Constants.C205 reads. A key absent from the table gives null.
        /// </summary>
        private static string lcMessage(int tnNumber) => Resources.ResourceManager.GetString("C" + tnNumber.ToString());

        /// <summary>
        /// Performs the same lookup as lcMessage. Both are private to now_prideren_ctclexport, so
        /// only the class's partial parts can call either one.
        /// </summary>
        private static string GetResourceValue(int tnNumber) => Resources.ResourceManager.GetString("C" + tnNumber.ToString());
    }

    /// <summary>
    /// A static wrapper that offers the same C-number lookup to code in this assembly outside
    /// now_prideren_ctclexport.
    /// </summary>
    internal static class EncodedStrings
    {
        /// <summary>
        /// For a non-negative number, int.ToString() yields plain digits, so Get(23598) asks for
        /// the entry C23598.
        /// </summary>
        internal static string Get(int tnNumber) => Resources.ResourceManager.GetString("C" + tnNumber.ToString());
    }

    /// <summary>
    /// Named counterparts of the numbered lookups. Each property's name already carries the C
    /// prefix, so nameof supplies the key directly and no key is built at run time.
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// C1 and EncodedStrings.Get(1) read the same entry. Both go through
        /// Resources.ResourceManager on every access and take the current UI culture's value,
        /// falling back to the neutral one.
        /// </summary>
        internal static string C1 => Resources.ResourceManager.GetString(nameof(C1));
        internal static string C122465 => Resources.ResourceManager.GetString(nameof(C122465));
        internal static string C122522 => Resources.ResourceManager.GetString(nameof(C122522));
        internal static string C122648 => Resources.ResourceManager.GetString(nameof(C122648));
        internal static string C130636 => Resources.ResourceManager.GetString(nameof(C130636));
        internal static string C130721 => Resources.ResourceManager.GetString(nameof(C130721));
        internal static string C130776 => Resources.ResourceManager.GetString(nameof(C130776));
        internal static string C130823 => Resources.ResourceManager.GetString(nameof(C130823));
        internal static string C130842 => Resources.ResourceManager.GetString(nameof(C130842));
        internal static string C130907 => Resources.ResourceManager.GetString(nameof(C130907));
        internal static string C130970 => Resources.ResourceManager.GetString(nameof(C130970));
        internal static string C131079 => Resources.ResourceManager.GetString(nameof(C131079));
        internal static string C131213 => Resources.ResourceManager.GetString(nameof(C131213));
        internal static string C131531 => Resources.ResourceManager.GetString(nameof(C131531));
        internal static string C131646 => Resources.ResourceManager.GetString(nameof(C131646));
        internal static string C131782 => Resources.ResourceManager.GetString(nameof(C131782));
        internal static string C131905 => Resources.ResourceManager.GetString(nameof(C131905));
        internal static string C132016 => Resources.ResourceManager.GetString(nameof(C132016));
        internal static string C132266 => Resources.ResourceManager.GetString(nameof(C132266));
        internal static string C132317 => Resources.ResourceManager.GetString(nameof(C132317));
        internal static string C132366 => Resources.ResourceManager.GetString(nameof(C132366));
        internal static string C132463 => Resources.ResourceManager.GetString(nameof(C132463));
        internal static string C132480 => Resources.ResourceManager.GetString(nameof(C132480));
        internal static string C132489 => Resources.ResourceManager.GetString(nameof(C132489));
        internal static string C132502 => Resources.ResourceManager.GetString(nameof(C132502));
        internal static string C132511 => Resources.ResourceManager.GetString(nameof(C132511));
        internal static string C132526 => Resources.ResourceManager.GetString(nameof(C132526));
        internal static string C132535 => Resources.ResourceManager.GetString(nameof(C132535));
        internal static string C132548 => Resources.ResourceManager.GetString(nameof(C132548));
        internal static string C132573 => Resources.ResourceManager.GetString(nameof(C132573));
        internal static string C132622 => Resources.ResourceManager.GetString(nameof(C132622));
        internal static string C205 => Resources.ResourceManager.GetString(nameof(C205));
        internal static string C23598 => Resources.ResourceManager.GetString(nameof(C23598));
        internal static string C23617 => Resources.ResourceManager.GetString(nameof(C23617));
        internal static string C23652 => Resources.ResourceManager.GetString(nameof(C23652));
        internal static string C23683 => Resources.ResourceManager.GetString(nameof(C23683));
        internal static string C326 => Resources.ResourceManager.GetString(nameof(C326));
        internal static string C337 => Resources.ResourceManager.GetString(nameof(C337));
        internal static string C350 => Resources.ResourceManager.GetString(nameof(C350));
        internal static string C377 => Resources.ResourceManager.GetString(nameof(C377));
        internal static string C3837 => Resources.ResourceManager.GetString(nameof(C3837));
        internal static string C3931 => Resources.ResourceManager.GetString(nameof(C3931));
        internal static string C4021 => Resources.ResourceManager.GetString(nameof(C4021));
        internal static string C475 => Resources.ResourceManager.GetString(nameof(C475));
        internal static string C5305 => Resources.ResourceManager.GetString(nameof(C5305));
        internal static string C5425 => Resources.ResourceManager.GetString(nameof(C5425));
        internal static string C5432 => Resources.ResourceManager.GetString(nameof(C5432));
        internal static string C5479 => Resources.ResourceManager.GetString(nameof(C5479));
        internal static string C5498 => Resources.ResourceManager.GetString(nameof(C5498));
        internal static string C785 => Resources.ResourceManager.GetString(nameof(C785));
        internal static string C788 => Resources.ResourceManager.GetString(nameof(C788));
        /// <summary>
        /// Adding a property here requires a matching C-named entry in Resources.resx. Without it,
        /// the property still compiles but returns null at run time.
        /// </summary>
        internal static string C805 => Resources.ResourceManager.GetString(nameof(C805));
    }
}
