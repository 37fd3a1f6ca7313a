/*
 * Tests Export.InvclientParticipantcode, which writes clients' participant codes in a CTCL layout
 * or another layout. The constructor empties the job's tables and seeds branch rows for firms 101,
 * 102 and 1030. Client adds one client across four tables, and its optional arguments each break
 * one rule. Run fixes the period from 09:00 on 10 January to 09:00 on 20 January 2025. Clients
 * reduces a returned table to a sorted, comma-joined list of client ids for the filter checks.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class InvclientParticipantcodeTest : JobTest
    {
        public InvclientParticipantcodeTest()
        {
            // The two numbers of each branch row reappear in the written lines: firm 101's 4 and 7
            // and firm 102's 9 and 8 show up in the expected CTCL lines, and the other layout
            // keeps only the first.
            Sql("delete from nci.cimconnectinfo", "delete from bond.sfbnclientparticipantcode", "delete from nd8x010t", "delete from bond.sfbnfirmbranch",
                "delete from bond.client", "delete from bond.scfnautosweep",
                "insert into bond.sfbnfirmbranch values ('101', 4, 7)", "insert into bond.sfbnfirmbranch values ('102', 9, 8)",
                "insert into bond.sfbnfirmbranch values ('1030', 9, 9)");
        }

        // A connected client of a firm with its participant code; the defaults pass every rule of the job.
        private static void Client(string tcClient, string tcFirm, int tnStatus = 2, string tcCreated = "2025-01-15 10:00", string tcMainuse = "20", string tcAgreement = "Y")
        {
            // The cimconnectinfo key is the client id plus X; tcMainuse, tcAgreement, tcCreated
            // and tnStatus are the values the filter test changes to leave a client out.
            Sql($"insert into nci.cimconnectinfo values ('{tcClient}X', '{tcMainuse}', '{tcAgreement}', to_date('{tcCreated}', 'yyyy-mm-dd hh24:mi'))",
                $"insert into bond.sfbnclientparticipantcode values ('{tcClient}', 'P{tcClient}', '{tcFirm}')",
                $"insert into bond.client values ('{tcClient}', {tnStatus})", $"insert into bond.scfnautosweep values ('{tcClient}')");
        }

        private DataTable Run(ldclasslibrary loLdcommon, bool tlPriderenfile, out string tcFile, string tcFirmfilter = "", int tnEntireclient = 1, string tcClientlike = "",
                              int tnOnlyactive = 0, int tnTimeselection = 0, int tnIgnoreprovider = 0, string tcFolder = null) =>
            Export.InvclientParticipantcode(tcFolder ?? Folder, loLdcommon, tnEntireclient, tcClientlike, tnOnlyactive, tcFirmfilter, out tcFile, "V1", tlPriderenfile, tnTimeselection,
                                            new DateTime(2025, 1, 10, 9, 0, 0), new DateTime(2025, 1, 20, 9, 0, 0), tnIgnoreprovider);

        /// <summary>
        /// Ordinal sorting makes the list independent of the order in which the job returns its
        /// rows.
        /// </summary>
        private static string Clients(DataTable toRows) => string.Join(",", toRows.Rows.Cast<DataRow>().Select(r => (string)r["client_id"]).OrderBy(c => c, StringComparer.Ordinal));

        [Fact]
        public void CtclFile_WritesTheSessionFirmsCodes_UnderAnEmptyHeader()
        {
            Client("C000001", "101");
            Client("C000002", "102");
            // With no firm filter the session's firm 101 decides, so C000002 of firm 102 is not
            // written.
            var loLdcommon = Session("101");
            DataTable loRows = Run(loLdcommon, true, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            Assert.StartsWith(Folder + @"\CTCL_PARTCD_AB_", lcFile);
            // The header and the message's text are hidden strings, which are null here.
            Assert.Equal(new[] { "", "C000001|PC000001|101|00030||7||4|" }, Lines(lcFile));
            Assert.Equal("C000001", Clients(loRows));
            Assert.Equal("TF", Assert.Single(loRows.Rows.Cast<DataRow>())["client_type"]);
            // On success gcErrormessage holds the number of rows written.
            Assert.Equal("1", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // The CTCL statistics key is the file name plus "-V1", and its delimiter column reads
            // "-".
            AssertStatistics(lcFile + "-V1", "ctclpartcd", 1, 1, lcFile);
            Assert.Equal("-", Statistics(lcFile + "-V1")["delimiter"]);
        }

        [Fact]
        public void OtherLayout_WritesTheClientType_AndKeepsProvidersOnlyWhenIgnored()
        {
            Client("C000002", "102");
            Client("C000003", "102");
            // PC000003 in nd8x010t makes C000003 a provider's client, which the other layout keeps
            // only when tnIgnoreprovider is 1.
            Sql("insert into nd8x010t (idx, primary_blm_no) values (1, 'PC000003')");

            Run(Session("102"), true, out string lcCtcl, tnIgnoreprovider: 1);
            Assert.Equal(new[] { "", "C000002|PC000002|102|00030||8||9|" }, Lines(lcCtcl));

            Run(Session("102"), false, out string lcOther);
            Assert.StartsWith(Folder + @"\partcd_ctcl_AB_", lcOther);
            // The other layout writes client type CF and only the branch row's first number, 9,
            // for firm 102.
            Assert.Equal(new[] { "", "C000002|PC000002|CF|00030||9|" }, Lines(lcOther));
            Assert.Equal("pctcl", Statistics(lcOther + "-V1")["filetype"]);

            Assert.Equal("C000002,C000003", Clients(Run(Session("102"), false, out _, tnIgnoreprovider: 1)));
        }

        [Fact]
        public void FirmClientActiveAndPeriodFilters_NarrowTheRows()
        {
            Client("C000001", "101");
            Client("C000002", "102", 1, "2025-01-20 09:00");
            Client("C000004", "1030");
            Client("C000005", "101", tcMainuse: "10");
            Client("C000006", "101", tcAgreement: "N");

            // The filter replaces session firm 999, and spaces and quotes around the firms do not
            // stop 101 and 102 matching; C000004 of firm 1030 is still not returned, and C000005
            // and C000006 are dropped by their main use and agreement values.
            Assert.Equal("C000001,C000002", Clients(Run(Session("999"), true, out _, " 101 ,'102',1030")));
            // tnEntireclient 0 with the client text C000002 narrows the two firms to that one
            // client.
            Assert.Equal("C000002", Clients(Run(Session(), true, out _, "101,102", 0, "C000002")));
            // C000002's status 1 leaves it out once only active clients are asked for.
            Assert.Equal("C000001", Clients(Run(Session(), true, out _, "101,102", tnOnlyactive: 1)));
            // The period takes its start and leaves out its end.
            Assert.Equal("C000001", Clients(Run(Session(), true, out _, "101,102", tnTimeselection: 1)));
        }

        [Fact]
        public void ClosedConnection_ReturnsNull_WithTheHiddenMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, true, out string lcFile));
            Assert.Null(lcFile);
            // The message stays null, and no file name is given.
            Assert.Null(loLdcommon.gcErrormessage);
        }

        [Fact]
        public void FolderThatCannotBeCreated_StillDisposesTheConnection()
        {
            // The handlers' line pattern is a hidden string, null here, so the job throws from its handler instead of returning null.
            var loLdcommon = Session();
            Assert.ThrowsAny<ArgumentNullException>(() => Run(loLdcommon, true, out _, tcFolder: FolderUnderAFile()));
            // gcConn is null even though the job threw from its handler.
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
