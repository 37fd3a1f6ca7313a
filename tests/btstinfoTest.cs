/*
 * Tests Export.btstinfo on client tables seeded with six clients across firms 101 and 102, with
 * different blocked flags and issue times. C01 also gets extra rows in min4429, mbm_client and
 * mbm_client_etc. Run fixes the window from 2025-01-10 09:00 to 2025-01-20 09:00 and turns the
 * optional client pattern into a flag. The tests check the §-joined file lines, the returned
 * table, the messages and the connection.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class btstinfoTest : JobTest
    {
        public btstinfoTest()
        {
            // C01's J and R values are padded with spaces, and the expected line shows J1 trimmed
            // while " R1 " keeps its spaces.
            Sql("delete from mfdata.mcm_client", "delete from mfdata.min4429", "delete from mfdata.mbm_client", "delete from mfdata.mbm_client_etc",
                Client("101", "C01", "' J1 '", "' R1 '", "'T1'", "'e1@x'", "'N'", "2025-01-12 10:00"),
                Client("101", "C02", "null", "null", "null", "null", "'N'", "2025-01-20 10:30"),
                Client("101", "C03", "'J3'", "'R3'", "'T3'", "'e3@x'", "'Y'", "2025-01-12 10:00"),
                Client("101", "C04", "'J4'", "'R4'", "'T4'", "'e4@x'", "null", "2025-01-12 10:00"),
                Client("102", "C05", "'J5'", "'R5'", "'T5'", "'e5@x'", "'N'", "2025-01-15 10:00"),
                Client("102", "C06", "'J6'", "'R6'", "'T6'", "'e6@x'", "'N'", "2025-01-21 00:00"),
                "insert into mfdata.min4429 (tc_userid, tc_clientid, tc_taxbizt, td_date) values ('101', 'C01', '3', to_date('2025-01-01', 'yyyy-mm-dd'))",
                "insert into mfdata.mbm_client (tc_userid, tc_clientid, tc_taxbizsttax) values ('101', 'C01', 'S1')",
                "insert into mfdata.mbm_client_etc (tc_userid, tc_clientid, tn_regel3not52in22) values ('101', 'C01', 2)");
        }

        /// <summary>
        /// The fields after the client id are passed as ready-made SQL literals, so a test can pass
        /// bare null. The issue time is parsed by to_date to the minute.
        /// </summary>
        private static string Client(string tcFirm, string tcClient, string tcTaxbizj, string tcTaxbizr, string tcTaxbizctt, string tcEmail, string tcBlocked, string tcIssue) =>
            "insert into mfdata.mcm_client (tc_userid, tc_clientid, tc_taxbizj, tc_taxbizr, tc_taxbizctt, tc_taxbizctt_eml, tc_blockyn, tc_stddt_issueimpossible) " +
            $"values ('{tcFirm}', '{tcClient}', {tcTaxbizj}, {tcTaxbizr}, {tcTaxbizctt}, {tcEmail}, {tcBlocked}, to_date('{tcIssue}', 'yyyy-mm-dd hh24:mi'))";

        /// <summary>
        /// The second argument is 1 when no client pattern is given and 0 when one is.
        /// </summary>
        private DataTable Run(ldclasslibrary loLdcommon, bool tlPriderenfile, out string tcFile, string tcFilepath = null, string tcClientlike = null,
                              int tnTimeselection = 0, int tnIgnorefirm = 0, int tnIgnoreProvider = 0) =>
            Export.btstinfo(loLdcommon, tcClientlike == null ? 1 : 0, tcClientlike, tcFilepath ?? Folder, tnTimeselection, new DateTime(2025, 1, 10, 9, 0, 0),
                            new DateTime(2025, 1, 20, 9, 0, 0), "V1", 0, tnIgnorefirm, "", out tcFile, tlPriderenfile, tnIgnoreProvider);

        [Fact]
        public void PriderenFile_WritesSectionSignFields_ForUnblockedClientsOfTheFirm()
        {
            var loLdcommon = Session();
            DataTable loRows = Run(loLdcommon, true, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            Assert.StartsWith(Folder + @"\btst_AB_", lcFile);
            Assert.EndsWith(".json", lcFile);
            // Only C01 and C02 are written: C03 is blocked 'Y', C04's blocked flag is null, and
            // C05 and C06 belong to firm 102. C02's null fields leave the separators empty.
            Assert.Equal(new[] { "C01§J1§ R1 §T1§e1@x", "C02§§§§" }, Lines(lcFile).OrderBy(l => l));
            var loC01 = loRows.Rows.Cast<DataRow>().Single(r => (string)r["tc_clientid"] == "C01");
            Assert.Equal(2, loRows.Rows.Count);
            // tc_taxbizt comes from C01's min4429 row.
            Assert.Equal("3", loC01["tc_taxbizt"]);
            Assert.Equal("정상 조회되었습니다.2", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            AssertStatistics(lcFile, "prideren", 0, 2, lcFile);
        }

        [Fact]
        public void OtherLayoutWithoutProvider_AllFirms_IssueDateThroughTheEndDay_ClientPattern()
        {
            // With time selection 1, the window runs through the whole end day. C02, issued
            // 2025-01-20 10:30, is included although that is after 09:00, while C06 at 2025-01-21
            // 00:00 falls outside. Ignoring the firm brings in C05.
            Run(Session(), false, out string lcFile, tnTimeselection: 1, tnIgnorefirm: 1, tnIgnoreProvider: 1);
            Assert.EndsWith(".js", lcFile);
            Assert.Equal(new[] { "C01§J1§ R1 §T1§e1@x", "C02§§§§", "C05§J5§R5§T5§e5@x" }, Lines(lcFile).OrderBy(l => l));
            Assert.Equal("다산", Statistics(lcFile)["filetype"]);

            // C_2 works as a LIKE pattern in which _ matches any one character, so only C02
            // matches.
            Run(Session(), true, out lcFile, tcClientlike: "C_2");
            Assert.Equal(new[] { "C02§§§§" }, Lines(lcFile));
        }

        [Fact]
        public void ClosedConnectionOrNullPath_ReturnsNullWithMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, true, out string lcFile));
            Assert.Null(lcFile);
            Assert.Equal("구글과 연결되어 있지 않습니다.", loLdcommon.gcErrormessage);

            loLdcommon = Session();
            // A null file path gives the error-prefixed message ending with the method-name line,
            // and the connection is disposed.
            Assert.Null(Export.btstinfo(loLdcommon, 1, null, null, 0, DateTime.Today, DateTime.Today, "V1", 0, 0, "", out lcFile, true, 0));
            Assert.Null(lcFile);
            Assert.StartsWith("데이타 조회 오류:", loLdcommon.gcErrormessage);
            Assert.EndsWith(Environment.NewLine + "오류가 발생한 메소드:btstinfo 원도우(x64:1/x86:0) 비트:0", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
