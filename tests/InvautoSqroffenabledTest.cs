/*
 * Exercises Export.InvautoSqroffenabled on tables the constructor empties. xUnit makes a new
 * instance for each test, so that clearing runs before every test. Order seeds one user's linked
 * rows, and each optional argument breaks a single rule. Run fixes the other job arguments,
 * including the period 10 to 20 January 2025. Found turns a run into whether any order was
 * selected. The remaining tests check the empty file and statistics of a firm without orders, and
 * the messages for a closed connection and for a folder that cannot be created.
 */
using System;
using System.Data;
using System.IO;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    // The job's query gives no ids or CsvFormat column, which its file loop reads: a row found makes the
    // job fail in that loop, so these tests tell a row found from none by that failure.
    public class InvautoSqroffenabledTest : JobTest
    {
        /// <summary>
        /// Text that appears inside gcErrormessage when a selected row reaches the file loop; Found
        /// and the first test look for it within the longer message.
        /// </summary>
        private const string NoIds = "Column 'ids' does not belong to table";

        public InvautoSqroffenabledTest()
        {
            Sql("delete from login_m", "delete from phy_order_upload", "delete from instrument_type_master", "delete from order_book", "delete from order_master",
                "delete from stk_allocation");
        }

        // One square-off order of a user, each row joined to the next; the defaults pass every rule of the job.
        private static void Order(string tcUser, int tnFirm, string tcLoginstatus = "DE", string tcOrderstatus = "CA", string tcTransfer = "TM",
                                  string tcUploadexchange = "NX", string tcBsflag = "0", string tcSent = "2025-01-15", string tcModified = "2025-01-15")
        {
            // Every row of one user gets this same modified date, so tcModified moves the whole
            // chain into or out of the period at once.
            string lcModified = $"to_date('{tcModified}', 'yyyy-mm-dd')";
            Sql($"insert into login_m values ('{tcUser}', {tnFirm}, 'S{tcUser}', {tnFirm}, 'MT', 'IB', 'R{tcUser}', 'B', '{tcLoginstatus}', 'X{tcUser}', {lcModified})",
                $"insert into phy_order_upload values ('{tcUser}', {tnFirm}, 'K{tcUser}', to_date('2025-01-14', 'yyyy-mm-dd'), 'ST1', 'EQ', 100, 40, 'D', '{tcBsflag}', " +
                $"'{tcTransfer}', 'I{tcUser}', '{tcUploadexchange}', 'SCRIP', {lcModified})",
                $"insert into instrument_type_master values ('I{tcUser}', 'T1', '{tcUser}', {tnFirm}, {lcModified})",
                $"insert into order_book values ('O{tcUser}', 'K{tcUser}', to_date('2025-01-14', 'yyyy-mm-dd'), 'S{tcUser}', '{tcUser}', '{tcOrderstatus}', 'CO1', " +
                $"to_date('{tcSent} 10:00', 'yyyy-mm-dd hh24:mi'), '1234.5678', {tnFirm}, {lcModified})",
                $"insert into order_master values ('X{tcUser}', 'NSE', 'NX', '{tcUser}', {tnFirm}, {lcModified})",
                $"insert into stk_allocation values ('O{tcUser}', '{tcUser}', {tnFirm}, {lcModified})");
        }

        /// <summary>
        /// tcFolder falls back to the shared test folder, so only the folder test points the job
        /// elsewhere; V1 is the text the statistics keys below end with.
        /// </summary>
        private DataTable Run(ldclasslibrary loLdcommon, out string tcFile, string tcFirmfilter = "", bool tlPriderenfile = true, int tnTimeselection = 0,
                              int tnOnlymodified = 0, int tnIgnoreprovider = 0, string tcFolder = null) =>
            Export.InvautoSqroffenabled(tcFolder ?? Folder, loLdcommon, 1, "", 0, tcFirmfilter, out tcFile, "V1", tlPriderenfile, tnTimeselection,
                                        new DateTime(2025, 1, 10), new DateTime(2025, 1, 20), tnOnlymodified, tnIgnoreprovider);

        /// <summary>
        /// A returned table must be empty and means no order was selected; null must carry the
        /// NoIds text and means one was, so any other failure breaks an assert instead of passing
        /// as a found order.
        /// </summary>
        private bool Found(string tcFirmfilter, bool tlPriderenfile = true, int tnTimeselection = 0, int tnOnlymodified = 0, int tnIgnoreprovider = 0)
        {
            // No order is seeded for firm 999, so what Found reports comes from the firms in
            // tcFirmfilter.
            var loLdcommon = Session("(999)");
            DataTable loRows = Run(loLdcommon, out _, tcFirmfilter, tlPriderenfile, tnTimeselection, tnOnlymodified, tnIgnoreprovider);
            if (loRows != null)
            {
                Assert.Empty(loRows.Rows);
                return false;
            }
            Assert.Contains(NoIds, loLdcommon.gcErrormessage);
            return true;
        }

        [Fact]
        public void SessionFirmList_FindsItsOrder_WhichTheFileLoopCannotWrite_AndAnotherFirmGetsAnEmptyFile()
        {
            Order("U1", 101);
            Order("U2", 102);
            var loLdcommon = Session("(101)");
            // Firm 101 holds U1's order, so the job fails in its file loop: it returns null, gives
            // no file name and puts its export failure text before the NoIds text.
            Assert.Null(Run(loLdcommon, out string lcFailed));
            Assert.Null(lcFailed);
            Assert.StartsWith("Unable to export prideren file..." + NoIds, loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // Firm 103 has no order, so the same call succeeds with an empty table, an empty file
            // and the count 0 as its message.
            loLdcommon = Session("(103)");
            DataTable loRows = Run(loLdcommon, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);
            Assert.Empty(loRows.Rows);
            Assert.StartsWith(Folder + @"\Prideren_AB_", lcFile);
            Assert.Empty(Lines(lcFile));
            Assert.Equal("0", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // The statistics row is found by the file name plus " - V1", and for the empty file it
            // records zero totals, rows and size.
            DataRow loStat = Statistics(lcFile + " - V1");
            Assert.Equal("PRISM_PRIDEREN", loStat["filetype"]);
            Assert.Equal(0m, loStat["totalrecords"]);
            Assert.Equal(0m, loStat["exportedrows"]);
            Assert.Equal(0m, loStat["filesize"]);
        }

        [Fact]
        public void FirmFilter_BindsEachListedFirm_AndStatusAndPeriodRulesLeaveOrdersOut()
        {
            Order("U1", 101);
            Order("U2", 102, tcLoginstatus: "XX");
            Order("U3", 103, tcOrderstatus: "OP");
            Order("U4", 104, tcTransfer: "XX");
            Order("U5", 105, tcSent: "2025-01-25");
            Order("U6", 106, tcSent: "2025-01-20");

            // 101 is still found inside its quotes, spaces, brackets and ! marks; 109 has no
            // order.
            Assert.True(Found("( '!101'! , '109')"));
            // U2's login status, U3's order status and U4's transfer value each keep one order
            // out, so listing all three firms finds nothing.
            Assert.False(Found("102,103,104"));
            // Without a time selection the send date is not checked, so U5's order, sent on 25
            // January after the period, is found; with time selection 1 it is not.
            Assert.True(Found("105"));
            Assert.False(Found("105", tnTimeselection: 1));
            // The period's end day counts in full: U6's order went at 10:00 on it.
            Assert.True(Found("106", tnTimeselection: 1));
        }

        [Fact]
        public void Layouts_MatchTheUploadExchangeForPrideren_AndTheBsFlagForCtclUnlessIgnored()
        {
            Order("U1", 101, tcUploadexchange: "OTHER");
            Order("U2", 102, tcBsflag: "1");

            // U1's upload exchange OTHER fails the Prideren layout but passes the other one; U2's
            // bs flag 1 passes Prideren, fails the other layout, and passes it once
            // tnIgnoreprovider is 1.
            Assert.False(Found("101"));
            Assert.True(Found("101", false));
            Assert.True(Found("102"));
            Assert.False(Found("102", false));
            Assert.True(Found("102", false, tnIgnoreprovider: 1));

            // The runs above may fall in the same second and so write the same file name.
            Sql("delete from ldclasslibrary.userimportfilesstat");
            Run(Session("(103)"), out string lcFile, tlPriderenfile: false);
            Assert.StartsWith(Folder + @"\CTCL_AB_", lcFile);
            Assert.Equal("PRISM_CTCL", Statistics(lcFile + " - V1")["filetype"]);
        }

        [Fact]
        public void OnlyModified_BindsTheFirmListInEverySubquery_AndNeedsAChangeInThePeriod()
        {
            Order("U1", 101);
            Order("U2", 102, tcModified: "2025-01-25");
            Order("U3", 103, tcModified: "2025-01-25");
            // U2 and U3 were modified on 25 January, after the period; moving only U3's login_m
            // date to 10:00 on the period's last day brings U3 back, so one changed table of the
            // chain is enough.
            Sql("update login_m set modified_date = to_date('2025-01-20 10:00', 'yyyy-mm-dd hh24:mi') where now_userid = 'U3'");

            Assert.True(Found("101", tnOnlymodified: 1));
            Assert.False(Found("102", tnOnlymodified: 1));
            Assert.True(Found("103", tnOnlymodified: 1));
        }

        [Fact]
        public void ClosedConnection_ReturnsNullWithMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, out string lcFile));
            Assert.Null(lcFile);
            Assert.Equal("Unable to connect to the server,Please try again", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void FolderThatCannotBeCreated_ReturnsNullWithMessage()
        {
            var loLdcommon = Session();
            string lcFolder = FolderUnderAFile();
            // A path below a file cannot become a directory, so the job returns null with this
            // message and no file name.
            Assert.Null(Run(loLdcommon, out string lcFile, tcFolder: lcFolder));
            Assert.Null(lcFile);
            Assert.Equal("Unable to create, as a " + lcFolder + " path does not exists on the server, please contact admin.", loLdcommon.gcErrormessage);
        }
    }
}
