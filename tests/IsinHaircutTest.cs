/*
 * Runs the ISIN haircut export for firm 101 against seeded market and company rows, then checks
 * the pipe-separated file, the returned level columns, the session message and the recorded
 * statistics. The constructor resets both tables before each test, and some tests add extra market
 * rows. Run fixes the folder, the V1 tag, the flag and the date, so each outcome depends only on
 * the seeded data and the session. Every path, whether it succeeds or fails, is expected to leave
 * gcConn null.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class IsinHaircutTest : JobTest
    {
        public IsinHaircutTest()
        {
            // C3 has Y in the third market column and never reaches the file. C2's last company
            // value is null, which the returned table shows as 0.
            Sql("delete from stock_exchange_share_market", "delete from company",
                Market("C1", 101, "N", "1", "A", "B"), Market("C2", 101, "P", "1", "C", "A"), Market("C3", 101, "Y", "1", "A", "C"),
                Company("C1", "ISIN1", "12.5", "20", "30", "5"), Company("C2", "ISIN2", "7", "8", "9", "null"), Company("C3", "ISIN3", "1", "1", "1", "1"));
        }

        private static string Market(string tcCompany, int tnFirm, string tcImslimit, string tcOfac, string tcStatus, string tcCountersymbol) =>
            $"insert into stock_exchange_share_market values ('{tcCompany}', {tnFirm}, '{tcImslimit}', '{tcOfac}', '{tcStatus}', '{tcCountersymbol}')";

        /// <summary>
        /// Numeric values are inserted without quotes, so passing the text null stores a database
        /// NULL.
        /// </summary>
        private static string Company(string tcCompany, string tcIsin, string tcL1, string tcL2, string tcL3, string tcItem310) =>
            $"insert into company values ('{tcCompany}', '{tcIsin}', {tcL1}, {tcL2}, {tcL3}, {tcItem310})";

        private DataTable Run(ldclasslibrary loLdcommon, out string tcFile) =>
            Export.IsinHaircut(Folder, loLdcommon, out tcFile, "V1", true, new DateTime(2025, 1, 15));

        [Fact]
        public void WritesSymbolAndLevelOne_InCounterSymbolOrder_RecordsStatistics()
        {
            var loLdcommon = Session();
            DataTable loRows = Run(loLdcommon, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            Assert.StartsWith(Folder + @"\CTCL_AB_", lcFile);
            Assert.EndsWith(".csv", lcFile);
            // Rows follow the last market column: C2 has A and C1 has B, so ISIN2 comes first.
            Assert.Equal(new[] { "SYMBOL|PERC", "ISIN2|7", "ISIN1|12.5" }, Lines(lcFile));
            DataRow[] laRows = loRows.Rows.Cast<DataRow>().ToArray();
            Assert.Equal(new[] { 7m, 8m, 9m, 0m, 0m, 0m, 0m }, new[] { "LEVEL_1", "LEVEL_2", "LEVEL_3", "LEVEL_4", "LEVEL_5", "LEVEL_6", "IDIC_HAIRCUT" }.Select(c => (decimal)laRows[0][c]));
            // For C1, each of levels 4 to 6 is the matching level 1 to 3 plus the haircut of 5;
            // for example, 12.5 + 5 = 17.5.
            Assert.Equal(new[] { 17.5m, 25m, 35m, 5m }, new[] { "LEVEL_4", "LEVEL_5", "LEVEL_6", "IDIC_HAIRCUT" }.Select(c => (decimal)laRows[1][c]));
            Assert.Equal("Number of rows extraction: 2", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // The statistics are keyed by the file name joined to the V1 tag with a pipe.
            AssertStatistics(lcFile + "|V1", "ctcl_haircut", 2, 2, lcFile);
        }

        [Fact]
        public void OfacOtherFirmAndOtherStatus_AreLeftOut_AndAMissingCompanyGivesZero()
        {
            // C4 has 0 in the fourth column, C5 belongs to firm 102 and C6 has status X, so none
            // of them is written. C7 has no company row but still yields an empty symbol with 0.
            Sql(Market("C4", 101, "N", "0", "A", "D"), Market("C5", 102, "N", "1", "A", "E"), Market("C6", 101, "N", "1", "X", "F"),
                Market("C7", 101, "N", "1", "A", "G"));
            Run(Session(), out string lcFile);
            Assert.Equal(new[] { "SYMBOL|PERC", "ISIN2|7", "ISIN1|12.5", "|0" }, Lines(lcFile));
        }

        [Fact]
        public void ClosedConnection_ReturnsNullWithMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, out string lcFile));
            Assert.Null(lcFile);
            Assert.Equal("Before exporting files, database connection must be valid.", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void FailingQuery_ReturnsNull_WritesNoFile()
        {
            var loLdcommon = Session("X");
            Assert.Null(Run(loLdcommon, out string lcFile));
            Assert.Null(lcFile);
            Assert.StartsWith("Error Description: ", loLdcommon.gcErrormessage);
            Assert.EndsWith("Error Line No: 0", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            // No file appears in the folder when the query fails.
            Assert.Empty(Directory.GetFiles(Folder));
        }
    }
}
