using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class OmnenowderivativesbannedTest : JobTest
    {
        private const string Market = "2,NIFTY,x,0,00,50,1800,20/12,1,2,3,4,5,6,7,8\n2,BANKNIFTY,x,45000,CE,15,900,01/02,1,2,3,4,5,6,7,8\n2,TCS,x,0,00,1,1,01/02,1,2,3,4,5,6,7,8";

        private static readonly int Year = DateTime.Today.Year;

        public OmnenowderivativesbannedTest()
        {
            Sql("delete from scripenom", "delete from exchangeparameter",
                "insert into exchangeparameter values (1, 1, 'NSE', '[operation]', 'FO', null, 'Operation', 'N', 'MKT1')",
                "insert into exchangeparameter values (1, 0, 'BSE', '[operation]', 'FO', null, 'Operation', 'N', 'MKT9')",
                "insert into exchangeparameter values (1, 1, 'MCX', 'other', 'FO', null, 'Operation', 'N', 'MKT8')");
            Directory.CreateDirectory(Folder);
        }

        // The input files sit in the folder under names that start with the job's "\" separator.
        private void Input(string tcName, string tcBody) => File.WriteAllText(Folder + "\\" + tcName, tcBody + "\n");

        // The job reads its dd/MM dates in the current culture, that of the en-GB machines it was written for.
        private DataTable Run(ldclasslibrary loLdcommon, out string tcBanned, out string tcUnbanned, bool tlPriderenfile = true,
                              string tcOperation = "[operation]", string tcExchange = "NSE")
        {
            CultureInfo loCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("en-GB");
            try
            {
                return Export.Omnenowderivativesbanned(Folder, "market.csv", "banned.csv", loLdcommon, tcOperation, out tcBanned, new DateTime(2025, 1, 10),
                                                       out tcUnbanned, tlPriderenfile, tcExchange, new LdAddon.ldclasslibrary());
            }
            finally
            {
                CultureInfo.CurrentCulture = loCulture;
            }
        }

        private void RunExpectingNull(string tcOperation = "[operation]", string tcExchange = "NSE", ldclasslibrary loLdcommon = null)
        {
            loLdcommon = loLdcommon ?? Session();
            Assert.Null(Run(loLdcommon, out string lcBanned, out string lcUnbanned, tcOperation: tcOperation, tcExchange: tcExchange));
            Assert.Null(lcBanned);
            Assert.Null(lcUnbanned);
        }

        [Fact]
        public void WritesContractsValidAfterTheCutoffOrBanned_ToBothFiles()
        {
            Input("market.csv", "Segment,Symbol,...\n" + Market);
            Input("banned.csv", "Sr,Symbol\n1,BANKNIFTY");
            var loLdcommon = Session();
            DataTable loRows = Run(loLdcommon, out string lcBanned, out string lcUnbanned);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            Assert.StartsWith(Folder + @"\omnelog_", lcBanned);
            Assert.StartsWith(Folder + @"\omcomLog_", lcUnbanned);
            // NIFTY is valid past the cutoff (10/03), BANKNIFTY is banned, TCS is neither and so unbanned.
            Assert.Equal(new[] { $"MKT1|NIFTY|2|||{Year}1220|", $"MKT1|BANKNIFTY|2|CE|45000|01/02/{Year}|" }, Lines(lcBanned));
            Assert.Equal(new[] { $"MKT1|TCS|2|||{Year}0201|" }, Lines(lcUnbanned));
            Assert.Equal(new[] { "NIFTY", "BANKNIFTY", "TCS" }, loRows.Rows.Cast<DataRow>().Select(r => (string)r["ctradingsymbol"]));
            Assert.Equal("20/12", loRows.Rows[0]["lvalidgtt"]);
            Assert.Equal(6m, loRows.Rows[0]["lcom"]);
            Assert.Equal("OK", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            AssertStatistics(lcBanned, "NmDerivBan", 3, 2, lcBanned);
            AssertStatistics(lcUnbanned, "NmDrUnBN", 3, 1, lcUnbanned);
        }

        [Fact]
        public void EquityMode_OneColumnBanLines_AndStoredContractsIgnored()
        {
            Sql("insert into scripenom (lsegmentcode, ctradingsymbol, strikeprice, coptiontype, lvalidgtt) values ('1', 'RELIANCE', '0', '00', '05/01')",
                "insert into scripenom (lsegmentcode, ctradingsymbol, strikeprice, coptiontype, lvalidgtt) values ('1', 'BANKNIFTY', '0', '00', '05/01')");
            Input("market.csv", "header\n" + Market);
            Input("banned.csv", "Symbol\nTCS");
            DataTable loRows = Run(Session(), out string lcBanned, out string lcUnbanned, false);

            Assert.StartsWith(Folder + @"\ommelog_", lcBanned);
            // The stored contracts are neither exported nor on the ban list.
            Assert.Equal(new[] { $"MKT1|NIFTY|2|||{Year}1220|", $"MKT1|TCS|2|||{Year}0201|" }, Lines(lcBanned));
            Assert.Equal(new[] { $"MKT1|BANKNIFTY|2|CE|45000|01/02/{Year}|" }, Lines(lcUnbanned));
            Assert.Equal(3, loRows.Rows.Count);
            Assert.Equal("NmEqDerBan", Statistics(lcBanned)["filetype"]);
            Assert.Equal("NmEqDeUB", Statistics(lcUnbanned)["filetype"]);
        }

        [Fact]
        public void WrongOperation_MissingFiles_OrNoActiveExchangeParameter_ReturnNull()
        {
            var loLdcommon = Session();
            RunExpectingNull("E", loLdcommon: loLdcommon);
            Assert.Equal("Invalid Operation", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            RunExpectingNull(loLdcommon: loLdcommon = Session());
            Assert.Equal("The File to be imported `" + Folder + "\\market.csv` not found.", loLdcommon.gcErrormessage);

            Input("market.csv", "header\n" + Market);
            RunExpectingNull(tcExchange: "BSE", loLdcommon: loLdcommon = Session());
            Assert.Equal("No Operation parameter found for exchange BSE, operation [operation]", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            RunExpectingNull(loLdcommon: loLdcommon = Session());
            Assert.Equal("The Banned File to be imported `" + Folder + "\\banned.csv` not found.", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void MarketFileWithWrongColumnsOrValues_IsRefused()
        {
            Input("banned.csv", "Symbol\nTCS");
            var loLdcommon = Session();
            Input("market.csv", "header\n2,NIFTY,x,0,00,50,1800,20/12,1,2,3,4,5,6,7");
            RunExpectingNull(loLdcommon: loLdcommon);
            Assert.Equal("File Format Has Changed (Column Count Mismatch) Contact Commodity Back Office", loLdcommon.gcErrormessage);

            Input("market.csv", "header\n2,NIFTY,x,0,00,5O,1800,20/12,1,2,3,4,5,6,7,8");
            RunExpectingNull(loLdcommon: loLdcommon = Session());
            Assert.Equal("Import file has non Numeric val '5O'for field lmultiplier for Symbol:  NIFTY ", loLdcommon.gcErrormessage);

            Input("market.csv", "header\n2,NIFTY,x,0,00,50,1800,2012,1,2,3,4,5,6,7,8");
            RunExpectingNull(loLdcommon: loLdcommon = Session());
            Assert.Equal("Import file has non Numeric val '2012'for field lValidGTT for Symbol:  NIFTY ", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void ClosedConnection_ReturnsNull_AndLeavesTheConnection()
        {
            var loLdcommon = ClosedSession();
            RunExpectingNull(loLdcommon: loLdcommon);
            Assert.Equal("Connection ClosE", loLdcommon.gcErrormessage);
            Assert.NotNull(loLdcommon.gcConn);
        }
    }
}
