/*
 * Tests Export.ZalvoLindealerinfo against a database that the constructor seeds with two dealer
 * links and five customers. Their credit codes, terms, cities and firm numbers decide each
 * expected output line. Each test calls Run and then checks the returned DataTable, the lines of
 * the written file, the session's gcErrormessage and gcConn, and the statistics row kept for the
 * file. The deletes run before the inserts, so every test starts from the same seven rows.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class ZalvoLindealerinfoTest : JobTest
    {
        public ZalvoLindealerinfoTest()
        {
            // Only D1 and D3 have links. D1's link carries firm number 201, and D3's firm number
            // is null, so D3 is expected to fall back to the session's 101. D2 (terms gold) and D4
            // (null credit code) only show up when providers are ignored.
            Sql("delete from stxchggs_comx", "delete from glcust_depo",
                Link("D1", "sh1", "Firm One", "201"), Link("D3", null, "Firm Three", null),
                Customer("D1", "dealer one", "s1", null, "CSA", "0XX"), Customer("D2", "dealer two", "s2", "gold", "ACA", "MUMBAI"),
                Customer("D3", "dealer three", "s3", null, "XYZ", "PUNE"), Customer("D4", "dealer four", "s4", null, null, "GOA"),
                Customer("D5", "dealer five", "s5", null, "LL", "DELHI"));
        }

        /// <summary>
        /// Turns a value into a quoted SQL literal or the bare word null, so nullable columns get
        /// real NULLs: Text("201") gives '201' and Text(null) gives null.
        /// </summary>
        private static string Text(string tcValue) => tcValue == null ? "null" : "'" + tcValue + "'";

        /// <summary>
        /// Values go in by position: account, short name, firm name, firm number.
        /// </summary>
        private static string Link(string tcAcct, string tcShort, string tcFirm, string tcFirmnum) =>
            $"insert into stxchggs_comx values ('{tcAcct}', {Text(tcShort)}, '{tcFirm}', {Text(tcFirmnum)})";

        /// <summary>
        /// The last two of the eight positional columns are fixed: 'A', and F followed by the
        /// account, for example 'FD1' for D1.
        /// </summary>
        private static string Customer(string tcAcct, string tcName, string tcShort, string tcTerms, string tcCredit, string tcCity) =>
            $"insert into glcust_depo values ('{tcAcct}', '{tcName}', '{tcShort}', {Text(tcTerms)}, {Text(tcCredit)}, '{tcCity}', 'A', 'F{tcAcct}')";

        /// <summary>
        /// The "V1", 0 and "" arguments are fixed for every test, and tcPath overrides Folder only
        /// when a test needs a directory that cannot be created.
        /// </summary>
        private DataTable Run(ldclasslibrary loLdcommon, bool tlPriderenfile, out string tcFile, short tnIgnoreprovider = 0, string tcPath = null) =>
            Export.ZalvoLindealerinfo(loLdcommon, tcPath ?? Folder, "V1", 0, "", out tcFile, tlPriderenfile, tnIgnoreprovider);

        [Fact]
        public void PriderenFile_TakesLinkedDealers_WithMappedTypeAndFirm()
        {
            var loLdcommon = Session("101");
            DataTable loRows = Run(loLdcommon, true, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            Assert.StartsWith(Folder + "netprideren_AB_", lcFile);
            // D1's type comes from its credit code, D3's unmapped code stays; D3 has no firm number and takes the session's.
            Assert.Equal(new[] { "D1,CONSUMER WATERHEATERS,201", "D3,XYZ,101" }, Lines(lcFile).OrderBy(l => l));
            // Rows are sorted by dealer code so the assertions do not depend on the order the
            // export returns them in.
            DataRow[] laRows = loRows.Rows.Cast<DataRow>().OrderBy(r => (string)r["dealer_cd"]).ToArray();
            Assert.Equal(new[] { "D1", "D3" }, laRows.Select(r => (string)r["dealer_cd"]));
            // Names come back upper-cased. D1's short name SH1 comes from its link, while D3's
            // link has a null short name, so D3 keeps its customer short name S3.
            Assert.Equal("DEALER ONE", laRows[0]["dealer_name"]);
            Assert.Equal("SH1", laRows[0]["dealer_shortname"]);
            Assert.Equal("S3", laRows[1]["dealer_shortname"]);
            Assert.Equal("FIRM ONE", laRows[0]["dealer_firmname"]);
            // A city starting with '0' is blanked in the notes.
            Assert.Equal(DBNull.Value, laRows[0]["dealer_notes"]);
            Assert.Equal("PUNE", laRows[1]["dealer_notes"]);
            Assert.Equal("Dealer count: 2", loLdcommon.gcErrormessage);
            // After a successful run the session's connection has been released.
            Assert.Null(loLdcommon.gcConn);

            AssertStatistics(lcFile, "netprideren", 2, 2, lcFile);
        }

        [Fact]
        public void DealerTypeFile_LeavesOutProvidersAndBlankCodes_UnlessIgnored()
        {
            Run(Session("101"), false, out string lcFile);
            Assert.StartsWith(Folder + "netpriderendealertype_AB_", lcFile);
            // D1, D2 and D4 (the last with a null credit code) are left out here, while D3 keeps
            // its unmapped XYZ and D5's LL maps to a type name.
            Assert.Equal(new[] { "D3,XYZ,101", "D5,LOCAL/NON-MOD DEALERS,101" }, Lines(lcFile).OrderBy(l => l));
            Assert.Equal("netpriderendealertype", Statistics(lcFile)["filetype"]);
            // Both runs may fall in the same second and so write the same file name.
            Sql("delete from ldclasslibrary.userimportfilesstat");

            // With tnIgnoreprovider set to 1 all five dealers are written: D2's type comes from
            // its terms (GOLD) and D4's type is empty.
            Run(Session("101"), false, out string lcAll, 1);
            Assert.Equal(new[] { "D1,CONSUMER WATERHEATERS,201", "D2,GOLD,101", "D3,XYZ,101", "D4,,101", "D5,LOCAL/NON-MOD DEALERS,101" },
                         Lines(lcAll).OrderBy(l => l));
        }

        [Fact]
        public void ClosedConnection_ReturnsNull_AndLeavesTheConnection()
        {
            var loLdcommon = ClosedSession();
            // A closed connection makes the export return before any file name is produced, and
            // gcConn is still set afterwards.
            Assert.Null(Run(loLdcommon, true, out string lcFile));
            Assert.Null(lcFile);
            Assert.Equal("No Open Connection", loLdcommon.gcErrormessage);
            Assert.NotNull(loLdcommon.gcConn);
        }

        [Fact]
        public void UncreatableFolderOrNullPath_ReturnNull_AndDisposeTheConnection()
        {
            Directory.CreateDirectory(Folder);
            // A plain file named afile makes afile/sub/ impossible to create as a directory, which
            // forces the directory-creation failure.
            File.WriteAllText(Folder + "afile", "");
            var loLdcommon = Session();
            Assert.Null(Run(loLdcommon, true, out string lcFile, tcPath: Folder + "afile/sub/"));
            Assert.Null(lcFile);
            Assert.Equal("Creating file directory " + Folder + "afile/sub/ failed. Contact Admin to create this directory manually.", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            loLdcommon = Session();
            // A null path ends in the caught null-reference message, which names the method. The
            // connection is disposed in this case and in the directory failure above.
            Assert.Null(Export.ZalvoLindealerinfo(loLdcommon, null, "V1", 0, "", out lcFile, true, 0));
            Assert.StartsWith("Error:-Object reference not set", loLdcommon.gcErrormessage);
            Assert.Contains("Method Name: ZalvoLindealerinfo, Location: ", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
