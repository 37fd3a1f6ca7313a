/*
 * Tests Export.Invexchangeenabled, which writes price log rows as a client file or as a firm file.
 * The constructor empties the four log tables and pbcont1. Log adds one row to a chosen log,
 * Priced gives it a pbcont1 row to compare against, and Firm builds the firm line expected for a
 * Log row. Run fixes the period 10 to 20 January 2025 unless a test passes times of its own.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class InvexchangeenabledTest : JobTest
    {
        /// <summary>
        /// The client file writes only the first two fields under this twelve-column header, as the
        /// expected "D1|'CUD1'" lines show.
        /// </summary>
        private const string ClientHeader = "SYSTEMKEY|EXCHANGENUM|CUSTCODE|PBAR|OUPC1|OSPECIALPRC|OPBARBUY|OPBARSELL|OPBARPRC|OPBARSELLP|ONOW|ODATEEXP";
        private const string FirmHeader = "DetailNum|Custid|A_pbarbuy|S_buycost|A_pbarsell|S_sellcost|A_pbarprc|S_buyprice|A_sellprice|S_sellprice|A_sellprc2|S_sellprc2|" +
                                          "A_specialprice|S_specialprice|A_specialpricep|S_specialpricep|A_finalprice|S_finalprice|A_pbar|Upc";

        public InvexchangeenabledTest()
        {
            Sql("delete from atgexpinvtranloginv", "delete from atginvtranloginv", "delete from atgnvtranloginv", "delete from aepinvtranlog", "delete from pbcont1");
        }

        // One price log row; a changed row differs from its pbcont1 row in the buy cost.
        private static void Log(string tcDetail, int tnBranch = 101, string tcTable = "atgexpinvtranloginv", string tcAccess = "Open", string tcUser = "U1",
                                string tcNow = "2025-01-15 14:00", string tcExtra = "")
        {
            // Log sets a now time only in atgexpinvtranloginv and aepinvtranlog, and fills
            // onetimerecord only when tcExtra is given.
            string lcNow = tcTable == "atgexpinvtranloginv" || tcTable == "aepinvtranlog" ? ", now" : "";
            // The fixed prices 12.5, 20, 25, 0, 30 and 31 reappear in every firm line, each
            // written once to two places and once as stored.
            Sql($"insert into {tcTable} (systemkey, branchnum, detailnum, custid, pbar, upc, pbarbuy, pbarsell, pbarprc, pbarsellp, srtotal, srtotalp, \"ACCESS\", " +
                $"datejoined, userjoined{lcNow}{(tcExtra == "" ? "" : ", onetimerecord")}) values ('K{tcDetail}', {tnBranch}, '{tcDetail}', 'CU{tcDetail}', 'PB{tcDetail}', " +
                $"'UPC', 12.5, 20, 25, 0, 30, 31, '{tcAccess}', to_date('2025-01-15', 'yyyy-mm-dd'), '{tcUser}'" +
                $"{(lcNow == "" ? "" : ", to_date('" + tcNow + "', 'yyyy-mm-dd hh24:mi')")}{(tcExtra == "" ? "" : ", " + tcExtra)})");
        }

        /// <summary>
        /// Its third price, 40, is the sell price 2 a changed row shows; a buy cost of 12.5 equals
        /// the log's, so that row counts as unchanged.
        /// </summary>
        private static void Priced(string tcDetail, decimal tnBuycost) =>
            Sql($"insert into pbcont1 values ('PB{tcDetail}', 'CU{tcDetail}', {tnBuycost}, 20, 25, 40, 0, 0, 0, null)");

        // A firm line of a Log row: every header column; the sell price 2 comes from pbcont1.
        private static string Firm(string tcDetail, string tcSellprc2 = "|") =>
            $"{tcDetail}|'CU{tcDetail}'|12.50|12.5|20.00|20|25.00|25|30.00|30|{tcSellprc2}|.0000|0|.0000|0|31.00|31|PB{tcDetail}|UPC";

        /// <summary>
        /// tdStart and tdEnd replace the default period only in the time-of-day test.
        /// </summary>
        private DataTable Run(ldclasslibrary loLdcommon, bool tlPriderenfile, out string tcFile, string tcFirmfilter = "", int tnTimeselection = 0,
                              int tnOnlymodified = 0, int tnIgnoreprovider = 0, DateTime? tdStart = null, DateTime? tdEnd = null) =>
            Export.Invexchangeenabled(Folder, loLdcommon, 1, "", 0, tcFirmfilter, out tcFile, "V1", tlPriderenfile, tnTimeselection,
                                      tdStart ?? new DateTime(2025, 1, 10), tdEnd ?? new DateTime(2025, 1, 20), tnOnlymodified, tnIgnoreprovider);

        [Fact]
        public void ClientFile_WritesTheSessionBranchsRows_AndRecordsStatistics()
        {
            Log("D1");
            Log("D2", 102);
            var loLdcommon = Session("101");
            DataTable loRows = Run(loLdcommon, true, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            Assert.StartsWith(Folder + "CLIENTFILE_AB_", lcFile);
            Assert.Equal(new[] { ClientHeader, "D1|'CUD1'" }, Lines(lcFile));
            DataRow loRow = Assert.Single(loRows.Rows.Cast<DataRow>());
            // The firm number comes back quoted, as '101'.
            Assert.Equal("'101'", loRow["firmnumber"]);
            Assert.Equal("12.50", loRow["a_pbarbuy"]);
            // A zero sell price falls back to srtotal.
            Assert.Equal("30.00", loRow["a_sellprice"]);
            // On success the message ends with the number of rows written.
            Assert.Equal("Export file created SUCCESSFULLY 1", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // The statistics key is the file name and V1 joined by "|".
            AssertStatistics(lcFile + "|V1", "Client File Export", 1, 1, lcFile);
        }

        [Fact]
        public void FirmFile_HasAOneLineHeader_AndKeepsProviderRowsOnlyWhenIgnored()
        {
            Log("D1", 102);
            // D2's user is PRIDEREN padded with spaces, and D3's is ZALVOLIN.
            Log("D2", tcUser: " PRIDEREN ");
            Log("D3", tcUser: "ZALVOLIN");

            // Even with tnIgnoreprovider 1 the client file leaves out D2 and D3.
            Run(Session(), true, out string lcClient, "101,102", tnIgnoreprovider: 1);
            Assert.Equal(new[] { ClientHeader, "D1|'CUD1'" }, Lines(lcClient));

            // Without tnIgnoreprovider the firm file also leaves out D2 and D3.
            Run(Session(), false, out string lcFirm, "101,102");
            Assert.StartsWith(Folder + "FIRMFILE_AB_", lcFirm);
            Assert.Equal(new[] { FirmHeader, Firm("D1") }, Lines(lcFirm));
            Assert.Equal("Firm File Export", Statistics(lcFirm + "|V1")["filetype"]);

            // Sorted by the quoted firm number, then the detail number.
            Run(Session(), false, out string lcAll, "101,102", tnIgnoreprovider: 1);
            Assert.Equal(new[] { FirmHeader, Firm("D2"), Firm("D3"), Firm("D1") }, Lines(lcAll));
        }

        [Fact]
        public void FirmListAccessAndTimeOfDay_NarrowTheRows()
        {
            Log("D1", tcNow: "2025-01-10 14:00");
            Log("D2", 102, tcNow: "2025-01-10 14:30");
            Log("D3", 103, tcNow: "2025-01-10 02:30");
            Log("D4", tcAccess: "Closed");
            string Details(DataTable toRows) => string.Join(",", toRows.Rows.Cast<DataRow>().Select(r => (string)r["detailnum"]));

            // The filter replaces session firm 999, and D4 is left out by its Closed access.
            Assert.Equal("D1,D2", Details(Run(Session("999"), true, out _, "('101', 102)")));
            // No word-only entry is left, so nothing matches.
            Assert.Empty(Run(Session(), true, out _, "1-01, 'a b'").Rows);
            // The period runs from 13:00 to 15:00 on the 10th, in 24-hour time.
            Assert.Equal("D1,D2", Details(Run(Session(), true, out _, "101,102,103", 1,
                                                   tdStart: new DateTime(2025, 1, 10, 13, 0, 0), tdEnd: new DateTime(2025, 1, 10, 15, 0, 0))));
        }

        [Fact]
        public void OnlyModified_UnionsTheFourLogs_WithChangedPricesOnly()
        {
            Log("D1");
            Priced("D1", 10);
            Log("D2", tcTable: "atginvtranloginv");
            Priced("D2", 10);
            Log("D3", tcTable: "atgnvtranloginv");
            Priced("D3", 12.5m);
            // D4's onetimerecord of 1 keeps it out, while D5's null lets it in.
            Log("D4", tcTable: "aepinvtranlog", tcExtra: "1");
            Priced("D4", 10);
            Log("D5", tcTable: "aepinvtranlog", tcExtra: "null");
            Priced("D5", 10);
            // D6 has no pbcont1 row and D7 belongs to branch 102, so neither is written.
            Log("D6");
            Log("D7", 102, "atginvtranloginv");
            Priced("D7", 10);
            // Only the expiry date changed.
            Log("D8", tcTable: "atgnvtranloginv");
            Priced("D8", 12.5m);
            Sql("update atgnvtranloginv set dateexp = DATE '2025-03-01' where detailnum = 'D8'", "update pbcont1 set dateexp = DATE '2025-02-01' where pbar = 'PBD8'");

            Run(Session(), false, out string lcFile, tnOnlymodified: 1);
            // D3 matches its pbcont1 buy cost and is dropped; each written row takes sell price 2
            // from pbcont1's 40, as 40.00|40, in place of the empty pair of other runs.
            Assert.Equal(new[] { FirmHeader, Firm("D1", "40.00|40"), Firm("D2", "40.00|40"), Firm("D5", "40.00|40"), Firm("D8", "40.00|40") }, Lines(lcFile));
        }

        [Fact]
        public void ClosedConnection_ReturnsNull_WithTheHiddenMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, true, out string lcFile));
            Assert.Null(lcFile);
            // The job returns null with a null message and gives no file name.
            Assert.Null(loLdcommon.gcErrormessage);
        }
    }
}
