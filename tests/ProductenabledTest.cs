/*
 * Tests Export.Productenabled against seeded firm and customer rows. The constructor clears and
 * refills lffirm and apcustomerinformation, each test calls Run with a session and a few changed
 * options, and then checks the returned rows, the lines of the written file, the session's message
 * and connection, and the recorded statistics. The six firms differ in active flag, group, a Y/N
 * flag and provider, so each filter has a firm that should drop out.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class ProductenabledTest : JobTest
    {
        /// <summary>
        /// Every test starts from these rows. Firm 101 has three customers: C2 is dated in
        /// February, outside the Run date window, and C3 differs from C1 only in country 'CA', yet
        /// C3 is never exported.
        /// </summary>
        public ProductenabledTest()
        {
            Sql("delete from apcustomerinformation", "delete from lffirm",
                Firm(101, "Y", "RETAIL", "Y", null), Firm(102, "Y", "RETAIL", "N", "PROV"), Firm(103, "N", "RETAIL", "Y", null),
                Firm(104, "Y", "STCM", "Y", null), Firm(105, "Y", "INSTITUTIONAL", "Y", null), Firm(106, "Y", "RETAIL", "N", null),
                Customer(101, "C1", "CUST1", "01/15/2025"), Customer(101, "C2", "CUST2", "02/01/2025"),
                Customer(101, "C3", "CUST3", "01/15/2025", "CA"), Customer(102, "C5", "CUST5"), Customer(103, "C6", "CUST6"),
                Customer(104, "C7", "CUST7"), Customer(105, "C8", "CUST8"), Customer(106, "C9", "CUST9"));
        }

        /// <summary>
        /// Values go in by column position, so their order must match lffirm's columns. A null
        /// provider becomes SQL null; any other provider is quoted.
        /// </summary>
        private static string Firm(int tnFirm, string tcActive, string tcGroup, string tcPrideren, string tcProvider) =>
            $"insert into lffirm values ({tnFirm}, '{tcActive}', 1, '{tcGroup}', 'X', '{tcPrideren}', {(tcProvider == null ? "null" : "'" + tcProvider + "'")})";

        /// <summary>
        /// The default check date of 01/15/2025 10:30 falls inside the 10–20 January window that
        /// Run passes.
        /// </summary>
        private static string Customer(int tnFirm, string tcClient, string tcCustomer, string tcCheckdate = "01/15/2025", string tcCountry = "us") =>
            $"insert into apcustomerinformation values (to_date('{tcCheckdate} 10:30', 'mm/dd/yyyy hh24:mi'), '{tcClient}', '1', '{tcCustomer}', 'LOC', '01', 'sb', 'N', 9, {tnFirm}, '{tcCountry}')";

        /// <summary>
        /// Defaults are the entire client, all dates, providers left out and only active clients.
        /// An empty firm filter makes the export use the session's firm, which is why
        /// Session("101") returns firm 101's customers.
        /// </summary>
        private DataTable Run(ldclasslibrary loLdcommon, bool tlPriderenfile, out string tcFile, string tcFirmfilter = "", int tnEntireclient = 1,
                              string tcClientlike = "", int tnTimeselection = 0, int tnIgnoreprovider = 0, int tnOnlyactiveclient = 1) =>
            Export.Productenabled(Folder, loLdcommon, tnEntireclient, tcClientlike, tnOnlyactiveclient, tcFirmfilter, out tcFile, "V1", tlPriderenfile,
                                  tnTimeselection, new DateTime(2025, 1, 10), new DateTime(2025, 1, 20), tnIgnoreprovider, 0);

        [Fact]
        public void PriderenFile_WritesTidAndTradeId_RecordsStatistics()
        {
            var loLdcommon = Session("101");
            DataTable loRows = Run(loLdcommon, true, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            // The 13 characters after Folder are exactly "\Prideren\AB_", so the file sits in a
            // Prideren subfolder with an AB_ name prefix.
            Assert.Equal(Folder + @"\Prideren\AB_", lcFile.Substring(0, Folder.Length + 13));
            Assert.Equal(new[] { "C1,CUST1", "C2,CUST2" }, Lines(lcFile).OrderBy(l => l));
            Assert.Equal(new[] { "CUST1", "CUST2" }, loRows.Rows.Cast<DataRow>().Select(r => (string)r["exporttradeid"]).OrderBy(c => c));
            // On success the message holds the row count with a leading space, and the connection
            // is cleared afterwards.
            Assert.Equal(" Number of rows =2", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // Statistics are keyed by the file name plus "_V1" and record the finalPrideren type
            // and 2 rows, both total and exported.
            AssertStatistics(lcFile + "_V1", "finalPrideren", 2, 2, lcFile);
        }

        [Fact]
        public void OtherLayout_RepeatsTid_AndLeavesOutProvidersUnlessIgnored()
        {
            // Firm 102 has provider PROV and flag N, so without tnIgnoreprovider it yields no rows
            // and no file lines.
            Assert.Empty(Run(Session("102"), false, out string lcSkipped).Rows);
            Assert.Empty(Lines(lcSkipped));
            // Both runs may fall in the same second and so write the same file name.
            Sql("delete from ldclasslibrary.userimportfilesstat");

            // Ignoring the provider brings C5 in. The non-Prideren layout goes to Oecs_export and
            // writes the client twice per line.
            Run(Session("102"), false, out string lcFile, tnIgnoreprovider: 1);
            Assert.Contains(@"\Oecs_export\AB_", lcFile);
            Assert.Equal(new[] { "C5,C5,CUST5" }, Lines(lcFile));
            Assert.Equal("changeOnlyPrideren", Statistics(lcFile + "_V1")["filetype"]);
        }

        [Fact]
        public void FirmFilter_BindsEachListedFirm_InsteadOfTheSessionFirm()
        {
            // The filter's parentheses, mixed quotes, spaces and trailing comma are tolerated, and
            // firms 101 and 105 are read. Session firm 999 has no rows, so every line comes from
            // the filter.
            Run(Session("999"), true, out string lcFile, "( '101' , \"105\" ,)");
            Assert.Equal(new[] { "C1,CUST1", "C2,CUST2", "C8,CUST8" }, Lines(lcFile).OrderBy(l => l));
        }

        [Fact]
        public void InactiveStcmAndNonPriderenFirms_AreLeftOut()
        {
            // Only 105 survives: 103 is inactive, 104 is in group STCM, and 106 has flag N with no
            // provider.
            Run(Session(), true, out string lcFile, "103,104,106,105");
            Assert.Equal(new[] { "C8,CUST8" }, Lines(lcFile));
            Sql("delete from ldclasslibrary.userimportfilesstat");

            // Inactive firms come in when only active clients are not asked for.
            Run(Session(), true, out lcFile, "103,104,106,105", tnOnlyactiveclient: 0);
            // Turning off the active-only filter admits 103's C6, while 104 and 106 stay out.
            Assert.Equal(new[] { "C6,CUST6", "C8,CUST8" }, Lines(lcFile).OrderBy(l => l));
        }

        [Fact]
        public void ClientLikeAndDateRange_NarrowTheRows()
        {
            // With tnEntireclient 0 the LIKE pattern C2% narrows firm 101 to C2.
            Run(Session(), true, out string lcLike, tnEntireclient: 0, tcClientlike: "C2%");
            Assert.Equal(new[] { "C2,CUST2" }, Lines(lcLike));

            // A check during the end day is inside the range.
            Sql(Customer(101, "C4", "CUST4", "01/20/2025"));
            // tnTimeselection 1 applies the 10–20 January window. C2, dated 1 February, drops out,
            // and C4, at 10:30 on 20 January, is kept.
            Run(Session(), true, out string lcRange, tnTimeselection: 1);
            Assert.Equal(new[] { "C1,CUST1", "C4,CUST4" }, Lines(lcRange).OrderBy(l => l));
        }

        [Fact]
        public void ClosedConnection_ReturnsNullWithMessage()
        {
            // A closed session fails before any file is named, so both the result and lcFile are
            // null.
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, true, out string lcFile));
            Assert.Null(lcFile);
            Assert.Equal("Database connection is not open", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void FailingQuery_ReturnsNull_WritesNoFile_AndDisposesTheConnection()
        {
            var loLdcommon = Session();
            // "ABC" is not a usable firm list, so the query fails. The error is caught into an
            // "Error: " message, the connection is cleared, and nothing is written to Folder,
            // which must exist for GetFiles.
            Assert.Null(Run(loLdcommon, true, out string lcFile, "ABC"));
            Assert.Null(lcFile);
            Assert.StartsWith("Error: ", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            Assert.Empty(Directory.GetFiles(Folder));

            // A null firm filter fails inside SplitFirmfilter, so the trace has two frames with lines.
            loLdcommon = Session();
            // A null filter raises a null-reference error, which is reported through the same
            // "Error: " path.
            Assert.Null(Run(loLdcommon, true, out lcFile, null));
            Assert.StartsWith("Error: Object reference not set", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
