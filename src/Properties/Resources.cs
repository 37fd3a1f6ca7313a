// The project's one string table, src/Properties/Resources.resx: each name is looked up there, and a
// name the table does not hold gives null.
using System.Resources;

namespace zalvolin.Properties
{
    /// <summary>
    /// Every string lookup in the shown code ends here: QT, Constants, EncodedStrings, lcMessage,
    /// GetResourceValue and the nested Resource1 all call GetString on the one ResourceManager
    /// below. An entry renamed or removed in Resources.resx therefore turns each matching property
    /// into null rather than failing at build time.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Created once, when the class is first used, and never replaced. The base name must equal
        /// the name the build gives the embedded resx; a mismatch makes the first GetString throw
        /// MissingManifestResourceException instead of returning null. typeof(Resources).Assembly
        /// keeps the search in this assembly and its culture satellites, whoever the caller is.
        /// </summary>
        internal static ResourceManager ResourceManager { get; } = new ResourceManager("zalvolin.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Read again on every access, with nothing cached in a field. GetString without a culture
        /// uses the current UI culture and falls back through parent cultures to the neutral table.
        /// A null result concatenated with + behaves as an empty string.
        /// </summary>
        internal static string CommodityExport01 => ResourceManager.GetString(nameof(CommodityExport01));
        internal static string CommodityExport03 => ResourceManager.GetString(nameof(CommodityExport03));
        internal static string CommodityExport04 => ResourceManager.GetString(nameof(CommodityExport04));
        internal static string CommodityExport05 => ResourceManager.GetString(nameof(CommodityExport05));
        internal static string CommodityExport06 => ResourceManager.GetString(nameof(CommodityExport06));
        internal static string CommodityExport07 => ResourceManager.GetString(nameof(CommodityExport07));
        internal static string CommodityExport08 => ResourceManager.GetString(nameof(CommodityExport08));
        internal static string CommodityExport09 => ResourceManager.GetString(nameof(CommodityExport09));
        internal static string CommodityExport10 => ResourceManager.GetString(nameof(CommodityExport10));
        internal static string CommodityExport11 => ResourceManager.GetString(nameof(CommodityExport11));
        internal static string CommodityExport12 => ResourceManager.GetString(nameof(CommodityExport12));
        internal static string CommodityExport13 => ResourceManager.GetString(nameof(CommodityExport13));
        internal static string CommodityExport14 => ResourceManager.GetString(nameof(CommodityExport14));
        internal static string CommodityExport15 => ResourceManager.GetString(nameof(CommodityExport15));
        internal static string CommodityExport16 => ResourceManager.GetString(nameof(CommodityExport16));
        internal static string CommodityExport17 => ResourceManager.GetString(nameof(CommodityExport17));
        internal static string CommodityExport19 => ResourceManager.GetString(nameof(CommodityExport19));
        internal static string CommodityExport20 => ResourceManager.GetString(nameof(CommodityExport20));
        internal static string CommodityExport21 => ResourceManager.GetString(nameof(CommodityExport21));
        internal static string CommodityExport22 => ResourceManager.GetString(nameof(CommodityExport22));
        internal static string CommodityExport23 => ResourceManager.GetString(nameof(CommodityExport23));
        internal static string CommodityExport24 => ResourceManager.GetString(nameof(CommodityExport24));
        internal static string CommodityExport25 => ResourceManager.GetString(nameof(CommodityExport25));
        internal static string CommodityExport26 => ResourceManager.GetString(nameof(CommodityExport26));
        internal static string CommodityExport27 => ResourceManager.GetString(nameof(CommodityExport27));
        internal static string CommodityExport28 => ResourceManager.GetString(nameof(CommodityExport28));
        internal static string CommodityExport29 => ResourceManager.GetString(nameof(CommodityExport29));
        internal static string CommodityExport30 => ResourceManager.GetString(nameof(CommodityExport30));
        internal static string CommodityExport31 => ResourceManager.GetString(nameof(CommodityExport31));
        internal static string CommodityExport32 => ResourceManager.GetString(nameof(CommodityExport32));
        internal static string CommodityExport33 => ResourceManager.GetString(nameof(CommodityExport33));
        internal static string CommodityExport34 => ResourceManager.GetString(nameof(CommodityExport34));
        internal static string CommodityExport35 => ResourceManager.GetString(nameof(CommodityExport35));
        internal static string CommodityExport36 => ResourceManager.GetString(nameof(CommodityExport36));
        internal static string CommodityExport37 => ResourceManager.GetString(nameof(CommodityExport37));
        internal static string CommodityExport38 => ResourceManager.GetString(nameof(CommodityExport38));
        internal static string CommodityExport39 => ResourceManager.GetString(nameof(CommodityExport39));
        /// <summary>
        /// The name is the key character for character, leading zeros included, so Common_020 and
        /// Common_20 would be two different entries.
        /// </summary>
        internal static string Common_020 => ResourceManager.GetString(nameof(Common_020));
        internal static string Common_021 => ResourceManager.GetString(nameof(Common_021));
        internal static string Common_043 => ResourceManager.GetString(nameof(Common_043));
        internal static string Common_066 => ResourceManager.GetString(nameof(Common_066));
        internal static string Common_093 => ResourceManager.GetString(nameof(Common_093));
        internal static string Common_151 => ResourceManager.GetString(nameof(Common_151));
        internal static string Common_175 => ResourceManager.GetString(nameof(Common_175));
        internal static string Common_202 => ResourceManager.GetString(nameof(Common_202));
        internal static string Common_225 => ResourceManager.GetString(nameof(Common_225));
        internal static string Dealerinfo01 => ResourceManager.GetString(nameof(Dealerinfo01));
        internal static string Dealerinfo02 => ResourceManager.GetString(nameof(Dealerinfo02));
        internal static string Dealerinfo03 => ResourceManager.GetString(nameof(Dealerinfo03));
        internal static string Dealerinfo04 => ResourceManager.GetString(nameof(Dealerinfo04));
        internal static string Dealerinfo05 => ResourceManager.GetString(nameof(Dealerinfo05));
        internal static string Dealerinfo06 => ResourceManager.GetString(nameof(Dealerinfo06));
        internal static string Dealerinfo07 => ResourceManager.GetString(nameof(Dealerinfo07));
        internal static string Dealerinfo08 => ResourceManager.GetString(nameof(Dealerinfo08));
        internal static string Files_01 => ResourceManager.GetString(nameof(Files_01));
        internal static string Files_03 => ResourceManager.GetString(nameof(Files_03));
        internal static string Files_04 => ResourceManager.GetString(nameof(Files_04));
        internal static string Files_05 => ResourceManager.GetString(nameof(Files_05));
        /// <summary>
        /// Files_057 and Files_05 are separate keys; lookup needs an exact match, so neither name
        /// finds the other's entry.
        /// </summary>
        internal static string Files_057 => ResourceManager.GetString(nameof(Files_057));
        internal static string Files_06 => ResourceManager.GetString(nameof(Files_06));
        internal static string Files_09 => ResourceManager.GetString(nameof(Files_09));
        internal static string Files_122 => ResourceManager.GetString(nameof(Files_122));
        internal static string Files_17 => ResourceManager.GetString(nameof(Files_17));
        internal static string Files_170 => ResourceManager.GetString(nameof(Files_170));
        internal static string Files_171 => ResourceManager.GetString(nameof(Files_171));
        internal static string Files_172 => ResourceManager.GetString(nameof(Files_172));
        internal static string Files_18 => ResourceManager.GetString(nameof(Files_18));
        internal static string Files_50 => ResourceManager.GetString(nameof(Files_50));
        internal static string Files_51 => ResourceManager.GetString(nameof(Files_51));
        internal static string Files_52 => ResourceManager.GetString(nameof(Files_52));
        internal static string Files_53 => ResourceManager.GetString(nameof(Files_53));
        internal static string MsgOrderFile09 => ResourceManager.GetString(nameof(MsgOrderFile09));
        internal static string User_ID02 => ResourceManager.GetString(nameof(User_ID02));
        internal static string ctclexp_007 => ResourceManager.GetString(nameof(ctclexp_007));
        internal static string ctclexp_119 => ResourceManager.GetString(nameof(ctclexp_119));
        internal static string ctrlexporttransfile_04 => ResourceManager.GetString(nameof(ctrlexporttransfile_04));
        internal static string ctrlexporttransfile_09 => ResourceManager.GetString(nameof(ctrlexporttransfile_09));
        internal static string ctrlexporttransfile_10 => ResourceManager.GetString(nameof(ctrlexporttransfile_10));
        internal static string ctrlexporttransfile_11 => ResourceManager.GetString(nameof(ctrlexporttransfile_11));
        internal static string ctrlexporttransfile_33 => ResourceManager.GetString(nameof(ctrlexporttransfile_33));
        internal static string ctrlexporttransfile_34 => ResourceManager.GetString(nameof(ctrlexporttransfile_34));
        internal static string ctrlexporttransfile_35 => ResourceManager.GetString(nameof(ctrlexporttransfile_35));
        /// <summary>
        /// Matching is case-sensitive because IgnoreCase is left at its default of false, so
        /// dealerexport07 will not find an entry written as Dealerexport07.
        /// </summary>
        internal static string dealerexport07 => ResourceManager.GetString(nameof(dealerexport07));
        internal static string dealerexport08 => ResourceManager.GetString(nameof(dealerexport08));

        /// <summary>
        /// A nested class without a ResourceManager of its own: the unqualified ResourceManager
        /// resolves to the outer class's property. Its entries therefore live in the same
        /// Resources.resx, and their names share one key space with those above.
        /// </summary>
        internal static class Resource1
        {
            /// <summary>
            /// The long prefixes are part of the key and must appear in the table exactly as
            /// written here.
            /// </summary>
            internal static string ldclasslibraryGetLinenumber_000001 => ResourceManager.GetString(nameof(ldclasslibraryGetLinenumber_000001));
            internal static string ldclasslibraryGetLinenumber_000002 => ResourceManager.GetString(nameof(ldclasslibraryGetLinenumber_000002));
            internal static string ldclasslibraryGetLinenumber_000004 => ResourceManager.GetString(nameof(ldclasslibraryGetLinenumber_000004));
            internal static string ldclasslibrarycreatedir_000021 => ResourceManager.GetString(nameof(ldclasslibrarycreatedir_000021));
            internal static string ldclasslibrarycreatedir_000025 => ResourceManager.GetString(nameof(ldclasslibrarycreatedir_000025));
            /// <summary>
            /// InvClientContactClient and InvclientParticipantcode differ in case. Each property
            /// asks for its name exactly as spelled, so the table entries must follow the same
            /// casing.
            /// </summary>
            internal static string zalvolin_InvClientContactClient_000001 => ResourceManager.GetString(nameof(zalvolin_InvClientContactClient_000001));
            internal static string zalvolin_InvclientParticipantcode_000001 => ResourceManager.GetString(nameof(zalvolin_InvclientParticipantcode_000001));
            internal static string zalvolin_InvclientParticipantcode_000002 => ResourceManager.GetString(nameof(zalvolin_InvclientParticipantcode_000002));
            internal static string zalvolin_InvclientParticipantcode_000003 => ResourceManager.GetString(nameof(zalvolin_InvclientParticipantcode_000003));
            internal static string zalvolin_InvclientParticipantcode_000004 => ResourceManager.GetString(nameof(zalvolin_InvclientParticipantcode_000004));
            internal static string zalvolin_InvclientParticipantcode_000005 => ResourceManager.GetString(nameof(zalvolin_InvclientParticipantcode_000005));
            internal static string zalvolin_InvclientParticipantcode_000006 => ResourceManager.GetString(nameof(zalvolin_InvclientParticipantcode_000006));
        }
    }
}
