/*
 * Exercises the NowomneRisklimit export, which reads current risk limits for firm 101 and writes
 * them to a CSV named RiskLimit_ plus the start date, with a No header and negated amounts. It
 * returns the limit rows and hands back a second table that ends with the file name. The
 * constructor clears every table involved and seeds four limits (two NORMAL and two ADHOC, one
 * with the PRIDEREN type), client masters, positions, one recoverable amount for C1 and one
 * riskoption row for C4. Risk builds a session for a firm and branch with financial year 2025, and
 * Run varies the layout, type and amount switches, the end day and the folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class NowomneRisklimitTest : JobTest
    {
        public NowomneRisklimitTest()
        {
            Sql("delete from risklimit_current", "delete from multi_master_tran_data", "delete from tran_position_current", "delete from temp_margin_current",
                "delete from tran_recoverable_summary", "delete from riskoption", "delete from client_master", "delete from ldclasslibrary.userimportfilesstat",
                Limit("C1", "NORMAL", null), Limit("C2", "NORMAL", "PRIDEREN"), Limit("C3", "ADHOC", null), Limit("C4", "ADHOC", null),
                Client("C1", "HO1", "D1"), Client("C2", "HO2", "D2"), Client("C3", "HO1", "D1"), Client("C4", "HO1", "D1"),
                Position("C1", 2500), Position("C2", 1000), Position("C3", 0), Position("C4", 0),
                "insert into tran_recoverable_summary values ('101', 'NSE', 'C1', 'P1', 'C', 120.4)",
                "insert into riskoption values ('101', 'NSE', 'C4', 'P1', 'limitamount', 'C', to_date('2025-02-01', 'yyyy-mm-dd'), 500)");
        }

        /// <summary>
        /// Every limit is firm 101, year 2025, exchange NSE and product P1; only the client, the
        /// collateral kind and the type differ.
        /// </summary>
        private static string Limit(string tcClient, string tcCollateral, string tcType) =>
            $"insert into risklimit_current values ('101', 2025, 'NSE', 'Co', '{tcClient}', 'C', 'P1', to_date('2025-01-01', 'yyyy-mm-dd'), null, 'M', " +
            $"'{tcCollateral}', 80, 90, 95, 1, null, 'AB', {(tcType == null ? "null" : "'" + tcType + "'")}, 1)";

        private static string Client(string tcClient, string tcHo, string tcDealer) =>
            $"insert into client_master (firmname, clientname, ho_branch_code, dealer_id) values ('101', '{tcClient}', '{tcHo}', '{tcDealer}')";

        /// <summary>
        /// The margin and settlement arguments default to 0 and NULL, so only the cash-combined
        /// test seeds a second C1 position.
        /// </summary>
        private static string Position(string tcClient, int tnAmount, int tnMargin = 0, string tcSettlement = null) =>
            $"insert into tran_position_current values ('101', 'NSE', '{tcClient}', 'P1', 1, to_date('2025-01-05', 'yyyy-mm-dd'), {tnAmount}, {tnMargin}, 0, " +
            $"{(tcSettlement == null ? "null" : "'" + tcSettlement + "'")}, 10, 50, 40, 0, 0, 0, 0, 0)";

        /// <summary>
        /// The branch id defaults to 1; tests pass one starting with 9 to turn on branch filtering.
        /// </summary>
        private static ldclasslibrary Risk(string tcFirm = "101", string tcBranchid = "1")
        {
            ldclasslibrary loLdcommon = Session(tcFirm);
            loLdcommon.gcBranchid = tcBranchid;
            loLdcommon.gnFinancialyear = 2025;
            return loLdcommon;
        }

        private DataTable Run(ldclasslibrary loLdcommon, out DataTable toExport, bool tlRms = false, bool tlPriderenfile = false, int tnIgnoreprovider = 0,
                              int tnUnreco = 0, int tnIgnorezero = 0, int tnCashcombined = 0, int tnOnlyactive = 0, int tnEndday = 20, string tcFolder = null) =>
            Export.NowomneRisklimit(tcFolder ?? Folder, "x", loLdcommon, 9, 9, 9, 9, new DateTime(2025, 1, 10), new DateTime(2025, 1, tnEndday), "V1", "B", tlPriderenfile,
                                    tnIgnoreprovider, 9, tlRms, out toExport, tnUnreco, tnIgnorezero, tnCashcombined, tnOnlyactive);

        /// <summary>
        /// The file name follows the start date, 2025-01-10, whatever the end day.
        /// </summary>
        private string File => Folder + "RiskLimit_20250110.csv";

        private static string[] Clients(DataTable toRows) => toRows.Rows.Cast<DataRow>().Select(r => (string)r["clientname"]).ToArray();

        [Fact]
        public void LimitFile_WritesNegatedAmounts_AndHandsBackTheLimitsWithTheFileName()
        {
            var loLdcommon = Risk();
            DataTable loRows = Run(loLdcommon, out DataTable loExport);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            // The PRIDEREN limit C2 is left out; the ADHOC limits have no recoverable amount.
            Assert.Equal(new[] { "No", "C,C4,,-0,,NSE,-0", "C,C3,,-0,,NSE,-0", "C,C1,,-2500,,NSE,-121" }, Lines(File));
            // Returned rows come in the same order as the file: C4, C3, then C1.
            Assert.Equal(new[] { "C4", "C3", "C1" }, Clients(loRows));
            Assert.Equal(2025m, loRows.Rows[2]["finyear"]);
            Assert.Equal(2500m, loRows.Rows[2]["openpositionvalue"]);
            // The message joins the text and the count with no space.
            Assert.Equal("Total rows exported3", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // The second table holds all four limit rows, including the PRIDEREN C2, plus a fifth
            // row carrying the file name.
            Assert.Equal(5, loExport.Rows.Count);
            Assert.Equal(File, loExport.Rows[4]["FILE_NAME"]);
            Assert.Equal(new[] { "C1", "C2", "C3", "C4" }, loExport.Rows.Cast<DataRow>().Take(4).Select(r => (string)r["clientname"]).OrderBy(c => c));

            // Statistics are recorded with type Y and three rows.
            AssertStatistics(File, "Y", 3, 3, File);
        }

        [Fact]
        public void PriderenFileAndIgnoreProvider_PickTheLimitTypes()
        {
            // The PRIDEREN file keeps only the PRIDEREN limit, while ignoring the provider keeps
            // all four.
            Assert.Equal(new[] { "C2" }, Clients(Run(Risk(), out _, tlPriderenfile: true)));
            Assert.Equal(new[] { "C4", "C3", "C2", "C1" }, Clients(Run(Risk(), out _, tnIgnoreprovider: 1)));
        }

        [Fact]
        public void UnrecoveredInAdhocAndCashCombined_MoveAndAddToTheRecoverableAmount()
        {
            // A folder given without a trailing separator still holds the file.
            Run(Risk(), out _, tnUnreco: 1, tcFolder: Folder.TrimEnd(Path.DirectorySeparatorChar));
            // With unrecovered-in-ADHOC on, C1's recoverable amount moves to the fifth field as a
            // positive 121, and the last field is left empty.
            Assert.Equal("C,C1,,-2500,121,NSE,", Lines(File)[3]);

            // A cash margin leg adds tr_amount * (selling - 1.1 * cost) = 100 * (50 - 44).
            Sql(Position("C1", 100, 1, "Cash"));
            Run(Risk(), out _, tnCashcombined: 1);
            // The open amount grows by the new position's 100 to 2600, and the 600 is subtracted
            // from -121 to give -721.
            Assert.Equal("C,C1,,-2600,,NSE,-721", Lines(File)[3]);
        }

        [Fact]
        public void RmsLayout_SkipsAdhocWithoutAmounts_AndFiltersOnActiveAndEndDate()
        {
            Run(Risk(), out _, tlRms: true);
            // The RMS layout prefixes the exchange to the first field and fills C4's sixth field
            // with its riskoption amount. It leaves C1's sixth field empty and keeps C3 out of the
            // file.
            Assert.Equal(new[] { "No", "CNSE,C4,,-0,,500,-0", "C,C1,,-2500,,,-121" }, Lines(File));

            Sql("update risklimit_current set to_cond_date = to_date('2020-01-01', 'yyyy-mm-dd') where clientname = 'C4'");
            // Once C4's condition date is moved to 2020, its row is no longer returned; turning on
            // the zero switch brings it back.
            Assert.Equal(new[] { "C3", "C1" }, Clients(Run(Risk(), out _, tlRms: true)));
            Assert.Equal(new[] { "C4", "C3", "C1" }, Clients(Run(Risk(), out _, tlRms: true, tnIgnorezero: 1)));

            Sql("update risklimit_current set active = 0 where clientname = 'C3'");
            Assert.Equal(new[] { "C3" }, Clients(Run(Risk(), out _, tlRms: true, tnOnlyactive: 1)));
        }

        [Fact]
        public void BranchIdsStartingWith9_FilterTheClients()
        {
            // A branch id starting with 9 limits clients to the session's branch code, so HO2
            // keeps only C2.
            var loLdcommon = Risk(tcBranchid: "9001");
            loLdcommon.gcBranchcode = "HO2";
            Assert.Equal(new[] { "C2" }, Clients(Run(loLdcommon, out _, tnIgnoreprovider: 1)));

            loLdcommon = Risk(tcBranchid: "9001");
            loLdcommon.gnSubho = 1;
            // The sub-HO list and the dealer list act together: HO1 or HO2 combined with dealer D2
            // leaves only C2.
            loLdcommon.gaSubbranchho = new[] { "HO1", "HO2", "" };
            loLdcommon.gnDealerfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "D2", "" };
            Assert.Equal(new[] { "C2" }, Clients(Run(loLdcommon, out _, tnIgnoreprovider: 1)));

            loLdcommon = Risk(tcBranchid: "9001");
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "HO1", "" };
            // Without the dealer filter, the HO1 entry alone selects C4, C3 and C1.
            Assert.Equal(new[] { "C4", "C3", "C1" }, Clients(Run(loLdcommon, out _, tnIgnoreprovider: 1)));

            // Lists without an empty last entry close too.
            loLdcommon = Risk(tcBranchid: "9001");
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "HO1", "HO2" };
            loLdcommon.gnDealerfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "D1" };
            // Dealer D1 keeps the HO1 clients here and drops C2.
            Assert.Equal(new[] { "C4", "C3", "C1" }, Clients(Run(loLdcommon, out _, tnIgnoreprovider: 1)));
        }

        [Fact]
        public void NoRows_BadEndDate_OrClosedConnection_ReturnNull_WithoutAFile()
        {
            var loLdcommon = Risk("999");
            Assert.Null(Run(loLdcommon, out DataTable loExport));
            Assert.Null(loExport);
            // The message shows the start date as month-day-year.
            Assert.Equal("No data found to export up to date: 01-10-2025", loLdcommon.gcErrormessage);

            loLdcommon = Risk();
            // An end day equal to the start day, 2025-01-10, is rejected, and the connection is
            // released.
            Assert.Null(Run(loLdcommon, out loExport, tnEndday: 10));
            Assert.Equal("The end date must be later than the transaction date.", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, out loExport));
            Assert.Equal("Database connection is not open.", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            // None of these runs leaves the limit file behind.
            Assert.False(System.IO.File.Exists(File));
        }
    }
}
