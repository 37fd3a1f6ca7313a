/*
 * Exercises the Nowinactiveclient export, which splits zalvolin_active_inactive_client rows into
 * two files: an active file of client names and an inactive file of client pairs. It also returns
 * the exported rows and records statistics for each file. The constructor seeds a duplicated
 * active C1, an inactive C2 and an active C3 updated after the range. Run fixes the range at
 * 2025-01-10 09:00 to 2025-01-20 09:00 and lets tests choose the layout, firm filter, folder and
 * whole-date switch.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class NowinactiveclientTest : JobTest
    {
        public NowinactiveclientTest()
        {
            // The two identical C1 rows produce one line. C3's update on 2025-01-25 keeps it out
            // unless the whole-date switch is on.
            Sql("delete from zalvolin_active_inactive_client",
                Client(101, "C1", "ACTIVE", "2025-01-12 10:30"), Client(101, "C1", "ACTIVE", "2025-01-12 10:30"),
                Client(101, "C2", "INACTIVE", "2025-01-15 08:00"), Client(101, "C3", "ACTIVE", "2025-01-25 08:00"));
        }

        /// <summary>
        /// The mail value is fixed, and a null flag is stored as a database NULL.
        /// </summary>
        private static string Client(int tnFirm, string tcClient, string tcFlag, string tcUpdated) =>
            $"insert into zalvolin_active_inactive_client values ({tnFirm}, '{tcClient}', 'x@y', {(tcFlag == null ? "null" : "'" + tcFlag + "'")}, to_date('{tcUpdated}', 'yyyy-mm-dd hh24:mi'))";

        private DataTable Run(ldclasslibrary loLdcommon, bool tlPriderenfile, out string tcActive, out string tcInactive, int tnIgnorefirm = 0, string tcFolder = null, int tnEntiredate = 0) =>
            Export.Nowinactiveclient(loLdcommon, tcFolder ?? Folder, tnIgnorefirm, tnEntiredate, new DateTime(2025, 1, 10, 9, 0, 0), new DateTime(2025, 1, 20, 9, 0, 0),
                                     tlPriderenfile, out tcActive, out tcInactive);

        [Fact]
        public void PriderenFiles_SplitActiveAndInactive_RecordStatisticsForBoth()
        {
            var loLdcommon = Session();
            DataTable loRows = Run(loLdcommon, true, out string lcActive, out string lcInactive);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            Assert.StartsWith(Folder + @"\ACTIVE_AB_", lcActive);
            Assert.StartsWith(Folder + @"\vbciAB_", lcInactive);
            Assert.Equal(new[] { "C1" }, Lines(lcActive));
            // Inactive lines repeat the client code as two comma-separated fields.
            Assert.Equal(new[] { "C2,C2" }, Lines(lcInactive));
            Assert.Equal(new[] { "C1", "C2" }, loRows.Rows.Cast<DataRow>().Select(r => (string)r["ldclient_info"]).OrderBy(c => c));
            Assert.Equal("No. of records exported: 2", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            DataRow loStat = Statistics(lcActive);
            Assert.Equal("ACTIVE", loStat["filetype"]);
            // Each file's statistics count both returned clients as the total, but only its own
            // single client as exported.
            Assert.Equal(2m, loStat["totalrecords"]);
            Assert.Equal(1m, loStat["exportedrows"]);
            Assert.Equal((decimal)new FileInfo(lcActive).Length, loStat["filesize"]);
            loStat = Statistics(lcInactive);
            Assert.Equal("OMNENOWACT", loStat["filetype"]);
            Assert.Equal(2m, loStat["totalrecords"]);
            Assert.Equal(1m, loStat["exportedrows"]);

            // With the whole-date switch on, C3, updated after the range, is written as well.
            Run(Session(), true, out lcActive, out lcInactive, tnEntiredate: 1);
            Assert.Equal(new[] { "C1", "C3" }, Lines(lcActive).OrderBy(l => l));
        }

        [Fact]
        public void OtherLayout_AllFirms_ExactTrimmedActiveOnly_WholeEndDay()
        {
            // C4 is firm 102 and C5's flag has spaces around ACTIVE. C6 is lower case, C7's flag
            // is null, C8 is updated at 10:30 on the end day, and C9 is updated late on the day
            // before the start.
            Sql(Client(102, "C4", "ACTIVE", "2025-01-11 08:00"), Client(101, "C5", " ACTIVE ", "2025-01-20 00:00"),
                Client(101, "C6", "active", "2025-01-13 08:00"), Client(101, "C7", null, "2025-01-14 08:00"),
                Client(101, "C8", "ACTIVE", "2025-01-20 10:30"), Client(101, "C9", "ACTIVE", "2025-01-09 23:59"));

            Run(Session(), false, out string lcActive, out string lcInactive, 1);
            Assert.StartsWith(Folder + @"\nowactive_AB_", lcActive);
            Assert.StartsWith(Folder + @"\nowactAB_", lcInactive);
            // Only a flag that reads ACTIVE after trimming counts as active, so C6 and C7 land in
            // the inactive file. C8 is kept although its time passes the 09:00 end, while C9
            // appears in neither file.
            Assert.Equal(new[] { "C1", "C4", "C5", "C8" }, Lines(lcActive).OrderBy(l => l));
            Assert.Equal(new[] { "C2,C2", "C6,C6", "C7,C7" }, Lines(lcInactive).OrderBy(l => l));
            // The active file's statistics type depends on the layout, EXCEL here and ACTIVE in
            // the other, while the inactive file is OMNENOWACT in both.
            Assert.Equal("EXCEL", Statistics(lcActive)["filetype"]);
            Assert.Equal("OMNENOWACT", Statistics(lcInactive)["filetype"]);
        }

        [Fact]
        public void ClosedConnection_ReturnsNullWithMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, true, out string lcActive, out string lcInactive));
            Assert.Null(lcActive);
            Assert.Null(lcInactive);
            Assert.Equal("No valid connection established.", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void FolderThatCannotBeCreated_ReturnsNullWithMessage()
        {
            var loLdcommon = Session();
            string lcFolder = FolderUnderAFile();
            Assert.Null(Run(loLdcommon, true, out string lcActive, out string lcInactive, tcFolder: lcFolder));
            Assert.Null(lcActive);
            Assert.Null(lcInactive);
            Assert.Equal("Error occurred while create the directory " + lcFolder + ", file(s) cannot be created.", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void FailingQuery_ReturnsNullWithMethodAndLine_WritesNoFile()
        {
            var loLdcommon = Session("ABC");
            Assert.Null(Run(loLdcommon, true, out string lcActive, out string lcInactive));
            Assert.Null(lcActive);
            Assert.Null(lcInactive);
            Assert.StartsWith("Error occurred while export information, ", loLdcommon.gcErrormessage);
            Assert.Matches(@"Method Name: Nowinactiveclient, Line Number: [1-9][0-9]*$", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            // No file is left in the folder after the failure.
            Assert.Empty(Directory.GetFiles(Folder));
        }
    }
}
