/*
 * Checks the client-to-dealer mapping export against seeded mapping, client and account rows of
 * firm 101. Each test calls Export.ClientDealermapping through Run with one switch changed from
 * its defaults, then checks the written file's lines, the returned rows, the session's message and
 * connection, and the recorded statistics. C002 is inactive and is never expected, while C001 and
 * C003 differ in user field 3, update dates and whether they have a master account.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class ClientDealermappingTest : JobTest
    {
        private const string Header = "Master_Account_Num~Broker_Id~openExchangeId~contractDateFlag~commissionAveragePrice~commissionAveragePriceDescription~primaryCustodianName~Division~special_Custodian_Institution_Num";

        public ClientDealermappingTest()
        {
            // U1$X and U1Y spell the user U1 followed by user field 3 of C001 and C003; the first
            // has role H0, the second no role and entire-dealer flag 0.
            Sql("delete from lddealerxref", "delete from dealerassignment", "delete from client", "delete from firmacct",
                Dealer("D1", "R1", 1), Dealer("U1$X", "H0", 1), Dealer("U1Y", "", 0));
            // C001 has master account $M1 and value V1, C002 has status I, and C003 changed on
            // 2025-01-25, after Run's range, with neither master account nor value.
            Mapping("C001", "$X", "2025-01-12", "A", "2025-01-10", "N1", "$M1", "V1");
            Mapping("C002", "Z", "2025-01-12", "I", "2025-01-10", "N2", "M2", "V2");
            Mapping("C003", "Y", "2025-01-25", "A", "2025-01-30", "N3", "", "");
        }

        /// <summary>
        /// Every assignment runs from 2020-01-01 to 2099-12-31, so any test date falls inside it.
        /// </summary>
        private static string Dealer(string tcDealer, string tcRole, int tnEntiredealer) =>
            $"insert into dealerassignment values ('{tcDealer}', '{tcRole}', {tnEntiredealer}, to_date('2020-01-01', 'yyyy-mm-dd'), to_date('2099-12-31', 'yyyy-mm-dd'))";

        // One customer of firm 101 and user U1 with dealer D1 + tcUserdef3; an empty text is NULL, as in Oracle.
        private static void Mapping(string tcCustno, string tcUserdef3, string tcUpdated, string tcStatus, string tcClientupdated, string tcAcctno, string tcMaster, string tcValue) =>
            Sql($"insert into lddealerxref values ('101', '{tcCustno}', 'U1', 'D1', '{tcUserdef3}', to_date('{tcUpdated}', 'yyyy-mm-dd'))",
                $"insert into client values ('101', '{tcCustno}', 'A{tcCustno}', 'U1', '{tcStatus}', to_date('{tcClientupdated}', 'yyyy-mm-dd'))",
                $"insert into firmacct values ('101', 'A{tcCustno}', '{tcAcctno}', '{tcMaster}', '{tcValue}')");

        /// <summary>
        /// An empty firm filter or client pattern passes flag 1 with the empty text, anything else
        /// flag 0; the range is always 2025-01-10 to 2025-01-20 and V1 is passed in every run.
        /// </summary>
        private DataTable Run(ldclasslibrary loLdcommon, out string tcFile, bool tlPriderenfile = false, int tnEntireDealer = 1, int tnUserDealerfrontcode = 1,
                              int tnDealerHomapping = 0, int tnUserdefinedfield1 = 0, int tnDealerexchangeselection = 0, string tcFirmfilter = "",
                              string tcClientlike = "", int tnEntiredate = 1, int tnOnlymodified = 0) =>
            Export.ClientDealermapping(loLdcommon, Folder, tcFirmfilter == "" ? 1 : 0, tcFirmfilter, tnEntiredate, new DateTime(2025, 1, 10), new DateTime(2025, 1, 20),
                                       tcClientlike == "" ? 1 : 0, tcClientlike, 1, tnEntireDealer, "V1", out tcFile, tlPriderenfile, 0, tnUserdefinedfield1,
                                       tnOnlymodified, tnDealerexchangeselection, tnDealerHomapping, tnUserDealerfrontcode);

        private string[] Customers(DataTable toRows) => toRows.Rows.Cast<DataRow>().Select(r => (string)r["custno"]).ToArray();

        [Fact]
        public void StandardFile_PairsActiveCustomersWithTheirMasterAccount_RecordsStatistics()
        {
            var loLdcommon = Session();
            DataTable loRows = Run(loLdcommon, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            Assert.StartsWith(Folder + @"\ClientDealerStdAB_", lcFile);
            // The standard file drops the $ of C001's master account $M1 and, since C003 has no
            // master account, writes its account number N3 instead.
            Assert.Equal(new[] { Header, "C001~M1", "C003~N3" }, Lines(lcFile));
            Assert.Equal(new[] { "C001", "C003" }, Customers(loRows));
            Assert.Equal("D1$X", loRows.Rows[0]["dealer"]);
            Assert.Equal("Total rows 2", loLdcommon.gcErrormessage);
            // A successful run leaves the session without a connection, unlike the
            // closed-connection run below.
            Assert.Null(loLdcommon.gcConn);

            // Statistics are recorded under the file name followed by $V1.
            AssertStatistics(lcFile + "$V1", "Dealer/CLIENTDEALER STANDARD TABLE CHANGE -NO HEADER", 2, 2, lcFile);
        }

        [Fact]
        public void PriderenFile_NeedsAnAccountNumber_AndWritesTheDealerOnlyWithExchangeSelection()
        {
            // C004 has a master account but no account number, and is expected in neither Prideren
            // file.
            Mapping("C004", "W", "2025-01-12", "A", "2025-01-10", "", "M4", "");
            Run(Session(), out string lcFile, true, tnDealerexchangeselection: 1);
            Assert.StartsWith(Folder + @"\DealerClientAB_", lcFile);
            // With exchange selection the second field is D1 plus user field 3 with its $ removed:
            // D1 and $X give D1X, D1 and Y give D1Y.
            Assert.Equal(new[] { Header, "C001~D1X", "C003~D1Y" }, Lines(lcFile));
            Assert.Equal("Dealer/CLIENT PRIDEREN - NO HEADER", Statistics(lcFile + "$V1")["filetype"]);

            Run(Session(), out lcFile, true);
            // Without it the Prideren file keeps the $ of $M1 that the standard file drops.
            Assert.Equal(new[] { Header, "C001~$M1", "C003~N3" }, Lines(lcFile));
        }

        [Fact]
        public void DealerJoinAndRoles_FollowFrontCodeHeadOfficeAndEntireDealer()
        {
            // Front code off with head-office mapping on finds only C001, whose user plus user
            // field 3 is U1$X, the dealer with role H0; with front code on the same mapping finds
            // nothing.
            Assert.Equal(new[] { "C001" }, Customers(Run(Session(), out _, tnUserDealerfrontcode: 0, tnDealerHomapping: 1)));
            Assert.Empty(Run(Session(), out _, tnDealerHomapping: 1).Rows);
            Assert.Equal(new[] { "C001", "C003" }, Customers(Run(Session(), out _, tnEntireDealer: 0)));
        }

        [Fact]
        public void UserDefinedField_IsReturned_AndRowsWithoutItAreLeftOut()
        {
            DataTable loRows = Run(Session(), out string lcFile, tnUserdefinedfield1: 1);
            // Only C001 has a value in firmacct, so C003 drops out once the field is asked for.
            Assert.Equal(new[] { Header, "C001~M1" }, Lines(lcFile));
            Assert.Equal("V1", Assert.Single(loRows.Rows.Cast<DataRow>())["accountvalue"]);
        }

        [Fact]
        public void FirmClientDateAndModifiedFilters_NarrowTheRows()
        {
            // The filter takes quoted and unquoted firm numbers separated by a comma, and the
            // session's firm 999 does not narrow it.
            Assert.Equal(new[] { "C001", "C003" }, Customers(Run(Session("999"), out _, tcFirmfilter: "102, '101'")));
            Assert.Empty(Run(Session(), out _, tcFirmfilter: "102").Rows);
            Assert.Equal(new[] { "C003" }, Customers(Run(Session(), out _, tcClientlike: "C003")));
            // The range 2025-01-10 to 2025-01-20 keeps C001, changed on 2025-01-12, and leaves out
            // C003, changed on 2025-01-25.
            Assert.Equal(new[] { "C001" }, Customers(Run(Session(), out _, tnEntiredate: 0)));
            // Only mappings changed since their client, of the session's firm, with a current dealer.
            Assert.Equal(new[] { "C001" }, Customers(Run(Session(), out _, tnOnlymodified: 1)));
            // C001's mapping (2025-01-12) is newer than its client (2025-01-10), while C003's
            // (2025-01-25) is older than its client (2025-01-30); under session firm 102 not even
            // C001 qualifies.
            Assert.Empty(Run(Session("102"), out _, tnOnlymodified: 1).Rows);
            // A mapping changed during the end day, after midnight, is in the range.
            Mapping("C004", "V", "2025-01-20", "A", "2025-01-10", "N4", "M4", "");
            // Adding 0.5 moves the change to noon of 2025-01-20, half a day past the range's end
            // date.
            Sql("update lddealerxref set updated_at = updated_at + 0.5 where custno = 'C004'");
            Assert.Equal(new[] { "C001", "C004" }, Customers(Run(Session(), out _, tnEntiredate: 0)));
        }

        [Fact]
        public void ClosedConnection_ReturnsNull_AndKeepsTheConnection()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, out string lcFile));
            Assert.Null(lcFile);
            // The run fails with a fixed message and, unlike the failing-query case below, leaves
            // gcConn set.
            Assert.Equal("ldmysql connection", loLdcommon.gcErrormessage);
            Assert.NotNull(loLdcommon.gcConn);
        }

        [Fact]
        public void MissingUserDefinedField_FailsTheQuery_ReturnsNull_AndDisposesTheConnection()
        {
            var loLdcommon = Session();
            // Field number 9 makes the query fail; the run must then return null, clear gcConn and
            // leave the folder empty.
            Assert.Null(Run(loLdcommon, out string lcFile, tnUserdefinedfield1: 9));
            Assert.Null(lcFile);
            Assert.StartsWith("Occured on ", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            Assert.Empty(Directory.GetFiles(Folder));
        }
    }
}
