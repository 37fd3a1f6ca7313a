/*
 * Tests Export.Investorbranchchange, which writes investor branch changes to a comma-separated log
 * file. The constructor seeds what every test shares: root branch BR1, three accounts, and five
 * mappings that Mapping builds in the current and history tables. The mappings vary in firm,
 * branch, log time and deletion mark. Run fixes the period 1 to 20 January 2025 and passes
 * tcFirmfilter as text that ends up in the job's query, as the SQLIN and failing-query tests show.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class InvestorbranchchangeTest : JobTest
    {
        public InvestorbranchchangeTest()
        {
            // Of these mappings, BR2 is logged on 25 January after the period, BR3 is in the
            // history table at a branch missing from rootbranch, BR4 belongs to firm 102 and INV5
            // is not marked.
            Sql("delete from md_investor_mapping_branch", "delete from md_investor_mapping_branch_hist", "delete from acno", "delete from rootbranch",
                "insert into rootbranch values ('BR1')",
                "insert into acno values ('AC1', 10, 'NAME', 'INV1')", "insert into acno values ('AC3', 10, 'NAME', 'INV3')", "insert into acno values ('AC4', 10, 'NAME', 'INV4')",
                Mapping("md_investor_mapping_branch", 101, "BR1", "AC1", "INV1", "Name One", "01/12/2025 15:30"),
                Mapping("md_investor_mapping_branch", 101, "BR2", "AC2", "INV2", "Name Two", "01/25/2025 09:00"),
                Mapping("md_investor_mapping_branch_hist", 101, "BR3", "AC3", "INV3", "Name Three", "01/05/2025 00:00"),
                Mapping("md_investor_mapping_branch", 102, "BR4", "AC4", "INV4", "Name Four", "01/15/2025 11:00"),
                Mapping("md_investor_mapping_branch", 101, "BR1", "AC1", "INV5", "Not Marked", "01/10/2025 10:00", 0));
        }

        // A branch change marked for deletion (unless tnMark is 0), of the investor the account still names.
        private static string Mapping(string tcTable, int tnFirm, string tcBranch, string tcAccount, string tcInvestor, string tcName, string tcLogged, int tnMark = 1) =>
            $"insert into {tcTable} (firmnumber, arc1subrcd, acctno, investorcode, investorname, logdatetime, deleted, markfordeletion, investorscreen, investorclientname_u) " +
            $"values ({tnFirm}, '{tcBranch}', '{tcAccount}', '{tcInvestor}', '{tcName}', to_date('{tcLogged}', 'mm/dd/yyyy hh24:mi'), 0, {tnMark}, 'Change Of Branch', 'NAME')";

        /// <summary>
        /// The time selection is 0 and the last argument is 1, the same for every test.
        /// </summary>
        private DataTable Run(ldclasslibrary loLdcommon, bool tlPriderenfile, out string tcFile, string tcFirmfilter = "", string tcFolder = null) =>
            Export.Investorbranchchange(tcFolder ?? Folder, loLdcommon, tcFirmfilter, out tcFile, "V1", tlPriderenfile, 0,
                                        new DateTime(2025, 1, 1), new DateTime(2025, 1, 20), 1);

        [Fact]
        public void PriderenFile_WritesHeaderAndMappingsOfTheFirmAndPeriod_RecordsStatistics()
        {
            var loLdcommon = Session();
            DataTable loRows = Run(loLdcommon, true, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            // The folder and the file name are joined with no separator between them, and the log
            // file is named with a .log extension.
            Assert.StartsWith(Folder + "ctclpriderenexportAB-", lcFile);
            Assert.EndsWith(".log", lcFile);
            // Only the marked branch changes at a root branch, current or past.
            Assert.Equal(new[] { "ROOTBRANCH,INVESTORCODE,INVESTORNAME,USERID", "BR1,INV1,Name One,AC1," }, Lines(lcFile));
            // The log time 15:30 reads 03:30 here, written on a 12-hour clock without AM or PM.
            Assert.Equal(new[] { "12-jan-2025 03:30:00" }, loRows.Rows.Cast<DataRow>().Select(r => (string)r["LOGDATETIME"]));
            // On success the message is the row count with a leading space.
            Assert.Equal(" 1", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // The statistics key is the file name plus "-V1", and its delimiter column reads "-".
            AssertStatistics(lcFile + "-V1", "CTCLEXPORTPRIDEREN", 1, 1, lcFile);
            Assert.Equal("-", Statistics(lcFile + "-V1")["delimiter"]);
        }

        [Fact]
        public void FirmFilter_ReplacesTheSessionFirm_AndBranchLinkFileHasNoHeader()
        {
            // A folder given without its trailing separator still holds the file.
            Run(Session("999"), false, out string lcFile, "SQLIN (101, 102)", Folder.TrimEnd(Path.DirectorySeparatorChar));
            Assert.StartsWith(Folder + "ctclbranchinvestorlinkAB-", lcFile);
            // The branch-link layout writes no header and here holds BR3 and BR4 of firms 101 and
            // 102, but not BR1.
            Assert.Equal(new[] { "BR3,INV3,Name Three,AC3,", "BR4,INV4,Name Four,AC4," }, Lines(lcFile));
            Assert.Equal("CTCLBRANCHINVESTORLINK", Statistics(lcFile + "-V1")["filetype"]);
        }

        [Fact]
        public void ClosedConnection_ReturnsNull_WithTheHiddenMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, true, out string lcFile));
            Assert.Null(lcFile);
            Assert.Null(loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void FailingQuery_ReturnsNull_WritesNoFile()
        {
            var loLdcommon = Session();
            // "= 'X" breaks the job's query, so it returns null, gives no file name, prefixes its
            // message with "Error: ", releases the connection and writes no file.
            Assert.Null(Run(loLdcommon, true, out string lcFile, "= 'X"));
            Assert.Null(lcFile);
            Assert.StartsWith("Error: ", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            Assert.Empty(Directory.GetFiles(Folder));
        }
    }
}
