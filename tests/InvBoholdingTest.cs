/*
 * Tests the investment holdings export over positions in the onesystem and gmft schemas. The
 * constructor maps product PX1 to reference price RPO1, described as Bond, and seeds three
 * positions: A1 with a reference price and operation D, A2 without a reference price, and A3 with
 * quantity 0. Each test runs Export.InvBoholding through Run as of 2025-01-15 with the fixed value
 * 7, either as the Prideren file or as the plain holdings file. It then checks lines, rows,
 * message, connection and statistics.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class InvBoholdingTest : JobTest
    {
        private static readonly DateTime Holdingupto = new DateTime(2025, 1, 15);

        public InvBoholdingTest()
        {
            Sql("delete from onesystem.positions", "delete from onesystem.owners", "delete from onesystem.prices", "delete from onesystem.protectedsec",
                "delete from onesystem.entities", "delete from onesystem.entityaccountofficerdetails", "delete from onesystem.accounts",
                "delete from gmft.mastersec_full", "delete from gmft.now_prodmapping", "delete from gmft.firmcode", "delete from gmft.code",
                "insert into gmft.firmcode values (101, '')", "insert into gmft.code values ('REFOBJECTPRICE', 'RPO1', 'Bond')",
                "insert into gmft.now_prodmapping values ('PX1', 'RPO1')",
                Position("A1", "AG1", 101, 100, "RPO1", "D"), Position("A2", "", 101, 50, "", ""), Position("A3", "AG3", 101, 0, "RPO1", ""));
        }

        // An empty text is NULL, as in Oracle.
        private static string Position(string tcAccount, string tcAgent, int tnFirm, int tnQuantity, string tcRefprice, string tcOperation,
                                       string tcStatus = "S", string tcSettle = "2025-01-15", string tcEffect = "", string tcSalesman = "S1") =>
            "insert into onesystem.positions (account, agent, cusip, salesman, firm, quantity_left, settlementdate, cstatus, ref_price_object_code, " +
            "operationstype, crctype, active_flag, cfuturereffecttime) values " +
            $"('{tcAccount}', '{tcAgent}', 'CUS{tcAccount}', '{tcSalesman}', {tnFirm}, {tnQuantity}, to_date('{tcSettle}', 'yyyy-mm-dd'), '{tcStatus}', " +
            $"'{tcRefprice}', '{tcOperation}', 'USD', 'Y', to_date('{tcEffect}', 'yyyy-mm-dd'))";

        /// <summary>
        /// A null holding date becomes 2025-01-15 and a null folder becomes Folder; providers count
        /// as not ignored unless 1 is passed.
        /// </summary>
        private DataTable Run(ldclasslibrary loLdcommon, bool tlPriderenfile, out string tcFile, string tcFirmfilter = "", int tnIgnoreProvider = 0, DateTime? tdHoldingupto = null,
                              string tcFolder = null) =>
            Export.InvBoholding(tcFolder ?? Folder, loLdcommon, 1, "", 0, tcFirmfilter, out tcFile, "V1", tlPriderenfile, tdHoldingupto ?? Holdingupto, 7, tnIgnoreProvider);

        [Fact]
        public void PriderenFile_WritesPositionsWithAReferencePrice_AndTheirMaturityLabel_RecordsStatistics()
        {
            // A1 gets ten years to maturity and a mastersec_full row for CUSA1; the line below
            // expects HY as its maturity field.
            Sql("update onesystem.positions set years_to_maturity_yr = 10 where account = 'A1'", "insert into gmft.mastersec_full values ('CUSA1')");
            var loLdcommon = Session();
            DataTable loRows = Run(loLdcommon, true, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            Assert.Equal(Folder + @"\ohAB_" + DateTime.Now.ToString("yyMMdd") + ".txt", lcFile);
            // Only A1 is written, because A2 has no reference price and A3 has quantity 0.
            Assert.Equal(new[] { "A1¬AG1¬D¬1¬7¬D¬A1|AG1|CUSA1|100|20250115|HY|USD|101|101 Wire Group RPO1 Bond  |PX1|RPO1" }, Lines(lcFile));
            DataRow loRow = Assert.Single(loRows.Rows.Cast<DataRow>());
            Assert.Equal("A1", loRow["account"]);
            // report_date carries the holding date passed in.
            Assert.Equal(Holdingupto, loRow["report_date"]);
            Assert.Equal("Number of rows uploaded - 1", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // Statistics are keyed by the file name plus ¬V1.
            AssertStatistics(lcFile + "¬V1", "DAILYCRCINV", 1, 1, lcFile);
        }

        [Fact]
        public void HoldingsFile_KeepsPositionsWithoutReferencePrice_FreezesOnlyD_AndLeavesOutProvidersUnlessIgnored()
        {
            // A4 belongs to firm 3236 and has operation X and no reference price.
            Sql(Position("A4", "AG4", 3236, 10, "", "X"));
            Run(Session(), false, out string lcFile, "101,3236");
            Assert.Equal(Folder + @"\hfAB_" + DateTime.Now.ToString("yyMMdd") + ".txt", lcFile);
            // The plain file keeps A2 despite its missing reference price. Operation D gives
            // ¬1¬7¬D¬ and any other gives ¬0¬7¬A¬, where 7 is Run's fixed value. A3 at quantity 0
            // and A4 of firm 3236 are left out.
            Assert.Equal(new[] { "A1¬AG1¬D¬1¬7¬D¬", "A2¬¬¬0¬7¬A¬" }, Lines(lcFile));
            Assert.Equal("DAILYHOLDINGS", Statistics(lcFile + "¬V1")["filetype"]);
            // Both runs write the same file name.
            Sql("delete from ldclasslibrary.userimportfilesstat");

            Run(Session(), false, out lcFile, "101,3236", 1);
            // With providers ignored, A4 of firm 3236 joins, written with 0 and A like A2.
            Assert.Equal(new[] { "A1¬AG1¬D¬1¬7¬D¬", "A2¬¬¬0¬7¬A¬", "A4¬AG4¬X¬0¬7¬A¬" }, Lines(lcFile));
        }

        [Fact]
        public void PendingTrades_CountUntilTheirSettlement_AndPositionsWithoutSalesmanAreLeftOut()
        {
            // T1 and T2 are pending (status T, quantity 0) and settle on 2025-01-20; T2 also has
            // an effect time of 2025-01-22, and N1 has no salesman.
            Sql("delete from onesystem.positions", Position("T1", "AG1", 101, 0, "RPO1", "", "T", "2025-01-20"),
                Position("T2", "AG2", 101, 0, "RPO1", "", "T", "2025-01-20", "2025-01-22"), Position("N1", "AG3", 101, 5, "RPO1", "", tcSalesman: ""));
            // As of 2025-01-15 only T1 counts: T2 is left out by its later effect time and N1 for
            // lacking a salesman.
            Assert.Equal(new[] { "T1" }, Run(Session(), true, out _).Rows.Cast<DataRow>().Select(r => r["account"]));
            // As of 2025-01-25 both trades have settled, so nothing remains.
            Assert.Empty(Run(Session(), true, out _, tdHoldingupto: new DateTime(2025, 1, 25)).Rows);
        }

        [Fact]
        public void ClosedConnection_ReturnsNullWithMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, true, out string lcFile));
            Assert.Null(lcFile);
            Assert.Equal("The connection is closed! There is a connection initiation error! ", loLdcommon.gcErrormessage);
            Assert.NotNull(loLdcommon.gcConn);
        }

        [Fact]
        public void FolderThatCannotBeCreated_ReturnsNullWithMessage()
        {
            var loLdcommon = Session();
            string lcFolder = FolderUnderAFile();
            Assert.Null(Run(loLdcommon, true, out string lcFile, tcFolder: lcFolder));
            Assert.Null(lcFile);
            Assert.Equal("Error: Check your firewall settings or check the unc name or Drive Letter: - " + lcFolder + " -, and/or the access rights! Please Start a new session and retry. ",
                         loLdcommon.gcErrormessage);
        }

        [Fact]
        public void FailingQuery_ReturnsNull_WritesNoFile_AndDisposesTheConnection()
        {
            var loLdcommon = Session();
            // The firm filter ABC makes the query fail, so no file is written and gcConn is
            // cleared.
            Assert.Null(Run(loLdcommon, true, out string lcFile, "ABC"));
            Assert.Null(lcFile);
            Assert.StartsWith("Error in logic: ", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            Assert.Empty(Directory.GetFiles(Folder));
        }
    }
}
