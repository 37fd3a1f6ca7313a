/*
 * Tests the dealer clearing mapping export over ldclasslibrary.cl_structure. The constructor seeds
 * three clients: D1 and D3 of firm 101 and D2 of firm 102, with D3 inactive and D2 updated after
 * the range. Each test runs Export.Dealerclmapping through Run and checks the dealer,code file
 * lines, the returned rows, the session message and connection, and the statistics.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class DealerclmappingTest : JobTest
    {
        public DealerclmappingTest()
        {
            Sql("delete from ldclasslibrary.cl_structure",
                Client("D1", "F1", "K1", "101", "Alpha Client", "Y", "2025-01-12"), Client("D2", "F2", "K2", "102", "Beta", "Y", "2025-01-25"),
                Client("D3", "F3", "K3", "101", "Gamma", "N", "2025-01-12"));
        }

        /// <summary>
        /// Each client is stamped 10:30 on its update day, so the date tests check times inside a
        /// day.
        /// </summary>
        private static string Client(string tcDealer, string tcFrontcode, string tcClasscode, string tcFirm, string tcName, string tcActive, string tcUpdated) =>
            "insert into ldclasslibrary.cl_structure (chdealernumber, chestintdealer, chclasscode, chfirmno, chclientname, chclientactivestatusyn, ndlstupddt) " +
            $"values ('{tcDealer}', '{tcFrontcode}', '{tcClasscode}', '{tcFirm}', '{tcName}', '{tcActive}', to_date('{tcUpdated} 10:30', 'yyyy-mm-dd hh24:mi'))";

        // The paths that run: no Prideren file and the provider ignored, as the join to the provider's
        // accounts names its database through a hidden string.
        private DataTable Run(ldclasslibrary loLdcommon, out string tcFile, int tnEntireDealer = 1, int tnUserDealerfrontcode = 1, int tnActiveclient = 1,
                              string tcFirmfilter = "", string tcClientlike = "", int tnEntiredate = 1, bool tlPriderenfile = false, string tcFolder = null) =>
            Export.Dealerclmapping(loLdcommon, tcFolder ?? Folder, tcFirmfilter == "" ? 1 : 0, tcFirmfilter, tnEntiredate, new DateTime(2025, 1, 10), new DateTime(2025, 1, 20),
                                   tcClientlike == "" ? 1 : 0, tcClientlike, tnActiveclient, tnEntireDealer, "V1", out tcFile, tlPriderenfile, 1, tnUserDealerfrontcode);

        [Fact]
        public void WritesDealerAndFrontCodeOfActiveClients_RecordsStatistics()
        {
            var loLdcommon = Session();
            DataTable loRows = Run(loLdcommon, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            // The name carries today's date as yyMMdd, and the folder is joined by a backslash.
            Assert.Equal(Folder + @"\user_dealer.AB." + DateTime.Now.ToString("yyMMdd") + ".txt", lcFile);
            // Inactive D3 is left out; each line is the dealer number and the front code.
            Assert.Equal(new[] { "D1,F1", "D2,F2" }, Lines(lcFile).OrderBy(l => l));
            Assert.Equal(new[] { "Alpha Client", "Beta" }, loRows.Rows.Cast<DataRow>().Select(r => (string)r["chclientname"]).OrderBy(c => c));
            Assert.Equal("Total  : 2", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // Statistics are keyed by the file name plus ,V1.
            AssertStatistics(lcFile + ",V1", "Prideren: Dealer Clearing Mapping", 2, 2, lcFile);
        }

        [Fact]
        public void ClassCode_TakesThePlaceOfTheFrontCode_UnlessAllDealersAreAskedWithFrontCode()
        {
            Run(Session(), out string lcFile, tnUserDealerfrontcode: 0);
            // Front code off writes the class codes K1 and K2 in place of F1 and F2.
            Assert.Equal(new[] { "D1,K1", "D2,K2" }, Lines(lcFile).OrderBy(l => l));

            DataTable loRows = Run(Session(), out lcFile, tnEntireDealer: 0);
            Assert.Equal(new[] { "D1,K1", "D2,K2" }, Lines(lcFile).OrderBy(l => l));
            // Entire dealer off does the same even with front code on, and chbranchcode comes back
            // as a single space.
            Assert.Equal(" ", loRows.Rows[0]["chbranchcode"]);
        }

        [Fact]
        public void FirmClientAndDateFilters_NarrowTheRows()
        {
            // The firm filter takes quoted and unquoted firms separated by |. With active clients
            // not required, inactive D3 of firm 101 appears and D2 of firm 102 does not.
            Run(Session(), out string lcFile, tnActiveclient: 0, tcFirmfilter: "'101'| 103");
            Assert.Equal(new[] { "D1,F1", "D3,F3" }, Lines(lcFile).OrderBy(l => l));

            // The pattern matches inside the name regardless of case: PHA finds Alpha Client.
            Run(Session(), out lcFile, tcClientlike: "PHA");
            Assert.Equal(new[] { "D1,F1" }, Lines(lcFile));

            // The end day counts whole, and the dates reach the SQL alike under a day/month culture.
            Sql(Client("D4", "F4", "K4", "101", "Delta", "N", "2025-01-20"));
            CultureInfo loCulture = CultureInfo.CurrentCulture;
            // Under en-GB, 2025-01-10 formats as 10/01/2025, which read month first would be
            // October 1.
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try { Run(Session(), out lcFile, tnActiveclient: 0, tnEntiredate: 0); }
            finally { CultureInfo.CurrentCulture = loCulture; }
            // D4, stamped 10:30 on the end day 2025-01-20, is in; D2, updated 2025-01-25, is out.
            Assert.Equal(new[] { "D1,F1", "D3,F3", "D4,F4" }, Lines(lcFile).OrderBy(l => l));
        }

        [Fact]
        public void PriderenFile_JoinsThroughAHiddenDatabaseName_AndFails()
        {
            var loLdcommon = Session();
            Assert.Null(Run(loLdcommon, out string lcFile, tlPriderenfile: true));
            Assert.Null(lcFile);
            Assert.StartsWith("Failed during . : ", loLdcommon.gcErrormessage);
            // The failure clears gcConn and leaves the folder empty.
            Assert.Null(loLdcommon.gcConn);
            Assert.Empty(Directory.GetFiles(Folder));
        }

        [Fact]
        public void ClosedConnection_ReturnsNull_AndKeepsTheConnection()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, out string lcFile));
            Assert.Null(lcFile);
            // A closed connection gives a message of three spaces and keeps gcConn.
            Assert.Equal("   ", loLdcommon.gcErrormessage);
            Assert.NotNull(loLdcommon.gcConn);
        }

        // The message's words are hidden strings, so only the folder stands in it.
        [Fact]
        public void FolderThatCannotBeCreated_ReturnsNullWithMessage()
        {
            var loLdcommon = Session();
            string lcFolder = FolderUnderAFile();
            Assert.Null(Run(loLdcommon, out string lcFile, tcFolder: lcFolder));
            Assert.Null(lcFile);
            Assert.Equal("    directory " + lcFolder + " - ", loLdcommon.gcErrormessage);
        }
    }
}
