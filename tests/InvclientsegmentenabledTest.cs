/*
 * Tests Export.Invclientsegmentenabled, which exports service codes of clients in a Prideren
 * layout or a custom layout. The constructor empties nineteen tables and seeds what every code
 * shares: a feed_prideren row dated 1 February and 1 March 2025, firms 101 and 102, the security,
 * fund, rate and strategy rows, and one publication dated 3 January. Code adds a codetail row with
 * its graph, service and service type, and Prideren builds the line expected for a code. Tests can
 * therefore compare whole files. Run fixes the period 10 to 20 January 2025.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class InvclientsegmentenabledTest : JobTest
    {
        /// <summary>
        /// Header of every written file; its eighteen columns match the eighteen fields of each
        /// line Prideren builds.
        /// </summary>
        private const string Header = "IC_SRV_SERVICE|IC_SRV_CLIENTGROUP|IC_SRV_CLIENT|IC_SRV_FIRMID|IC_SRV_START_DATE|IC_SRV_END_DATE|IC_SRV_SECTYPEUSED|IC_SRV_REVPAYSTATUS|IC_SRV_UNCONFSUMMARY|IC_SRV_STARTAVAILTIME|IC_SRV_ENDAVAILTIME|IC_SRV_TYPE|IC_SRV_FIRM_NAME|IC_SRV_CLIENT_NAME|PRODUCT_CODE_TYPE|IC_SRV_FROM_DATE|IC_SRV_TO_DATE|IC_SRV_CLIENT_CATEGORY";

        public InvclientsegmentenabledTest()
        {
            // firmcode ties ids 1 and 2 to the firm numbers 101 and 102 that sessions and filters
            // name, and PUB's 3 January is the default start date in expected lines.
            Sql(new[] { "codetail", "feed_prideren", "usrlinkclient", "afssrv", "firmcode", "sectype", "secsubtyp", "strtypes", "cgraph", "srvmilesvcdet",
                        "srvtype", "fsrcode", "contsrdetail", "conrates", "sredet", "ssttype", "codetail_ext", "contsrrates", "client" }.Select(t => "delete from " + t)
                .Concat(new[] {
                    "insert into feed_prideren values (DATE '2025-02-01', DATE '2025-03-01')",
                    "insert into afssrv values (1, 1, 2)", "insert into afssrv values (2, 1, 2)",
                    "insert into firmcode values (1, '101', 'FIRM ONE')", "insert into firmcode values (2, '102', 'FIRM TWO')",
                    "insert into sectype values ('ST', 1)", "insert into secsubtyp values ('SS', 'ST', 'T1', 'EQ')", "insert into strtypes values ('T1', 'Return')",
                    "insert into fsrcode values ('F1', '1000-A', 'FS1', 'ABC', 'FMS')", "insert into contsrdetail values ('C1', 'F1')",
                    "insert into conrates values ('C1', 'K1')", "insert into ssttype values ('S1', '10', 'STRAT')",
                    "insert into sredet values ('PUB', 1, DATE '2025-01-03', 0, null, null, null)" }).ToArray());
        }

        // One code with its graph and service; the defaults pass every rule of the job.
        private static void Code(string tcCode, int tnFirm = 1, string tcDbassign = "DATE '2025-01-25'", string tcTstamp = "DATE '2025-01-05'",
                                 string tcCgrdate = "DATE '2025-01-12'", string tcRefcgl = "null")
        {
            Sql($"insert into codetail values ({tnFirm}, {tnFirm}, 'CL{tcCode}', '{tcCode}', 'NAME {tcCode}', 'G{tcCode}', {tcRefcgl}, {tcDbassign}, 'R', 0, 'NOTE', 'ST', 'SS', 'F1', " +
                $"null, null, 'S1', null, 0, 'CTC0000000000001', 'GlTypeFin', {tcTstamp}, 0, DATE '2025-01-15', {tcCgrdate}, 420, 1, DATE '2025-01-12')",
                $"insert into cgraph values ('G{tcCode}', 'I{tcCode}')", $"insert into srvmilesvcdet values ('I{tcCode}', 'V{tcCode}')",
                $"insert into srvtype values ('V{tcCode}', 'SRV{tcCode}')");
        }

        /// <summary>
        /// tdEnd goes through Convert.ToString, so the expected end date uses the current culture's
        /// format; tcClient replaces the client column, as the IPO test needs for its _CGE line.
        /// </summary>
        private static string Prideren(string tcCode, DateTime tdEnd, string tcStart = "03-Jan-2025", string tcClient = null) =>
            $"SRV{tcCode}|CTCL|{tcClient ?? tcCode}|FS1|{tcStart}|{Convert.ToString(tdEnd)}|STRAT|R|NOTE|00:30|23:59|RTA|FIRM ONE|NAME {tcCode}|CODETAIL|||SUCCESS";

        /// <summary>
        /// Sorting both sides lets a test compare a file's lines, header included, without
        /// depending on their order.
        /// </summary>
        private static string[] Sorted(params string[] taLines) => taLines.OrderBy(l => l, StringComparer.Ordinal).ToArray();

        /// <summary>
        /// Start and end are both at midnight, so the end day itself is only whole if the job
        /// widens it, as the period test shows.
        /// </summary>
        private DataTable Run(ldclasslibrary loLdcommon, bool tlPriderenfile, out string tcFile, string tcFirmfilter = "", int tnEntireclient = 1, string tcClientlike = "",
                              int tnOnlyactive = 0, int tnTimeselection = 0, int tnIgnoreprovider = 0, int tnIncludeipo = 0, int tnOnlymodified = 0, string tcFolder = null) =>
            Export.Invclientsegmentenabled(tcFolder ?? Folder, loLdcommon, tnEntireclient, tcClientlike, tnOnlyactive, tcFirmfilter, out tcFile, "V1", tlPriderenfile, tnTimeselection,
                                           new DateTime(2025, 1, 10), new DateTime(2025, 1, 20), tnOnlymodified, tnIgnoreprovider, tnIncludeipo);

        [Fact]
        public void PriderenFile_WritesTheSessionFirmsCodes_WithThePublicationStartDate()
        {
            Code("A1");
            Code("B1", 2);
            // PUB2 on 9 January and PUB3 on 6 January belong to other firms; 9 January is the
            // latest of the three publications.
            Sql("insert into sredet values ('PUB2', 2, DATE '2025-01-09', 0, null, null, null)", "insert into sredet values ('PUB3', 3, DATE '2025-01-06', 0, null, null, null)");
            // Session firm 101 decides without a filter, so B1 of firm 102 is not written.
            var loLdcommon = Session("101");
            DataTable loRows = Run(loLdcommon, true, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            Assert.StartsWith(Folder + @"\PRIDEREN_CODETAIL_CTCL_AB_", lcFile);
            // The start date is the latest publication of all firms.
            Assert.Equal(new[] { Header, Prideren("A1", new DateTime(2025, 1, 25), "09-Jan-2025") }, Lines(lcFile));
            DataRow loRow = Assert.Single(loRows.Rows.Cast<DataRow>());
            Assert.Equal("A1", loRow["ic_srv_client"]);
            Assert.Equal("00:30", loRow["ic_srv_startavailtime"]);
            // On success the message is "Record Count :- " followed by the number of rows.
            Assert.Equal("Record Count :- 1", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // Here the statistics key is the file name and V1 with nothing between them.
            AssertStatistics(lcFile + "V1", "Prideren_CODE_CTCL", 1, 1, lcFile);
        }

        [Fact]
        public void FeedDates_BoundEachLayout_AndTheCustomLayoutHasTheCodesOwnStartDate()
        {
            Code("A1");
            // A2 is stamped between the feed's 1 February and 1 March, and A3 after both.
            Code("A2", tcTstamp: "DATE '2025-02-15'");
            Code("A3", tcTstamp: "DATE '2025-03-15'");
            // The Prideren layout keeps only A1, stamped before 1 February.
            Run(Session(), true, out string lcPrideren);
            Assert.Equal(new[] { Header, Prideren("A1", new DateTime(2025, 1, 25)) }, Lines(lcPrideren));

            DataTable loCustom = Run(Session(), false, out string lcCustom);
            Assert.StartsWith(Folder + @"\CUSTOMGP_CODETAIL_CTCL_AB_", lcCustom);
            // The custom layout's start date is the code's graph date, 12 January, in the same
            // culture format as the end date.
            string lcCgrdate = Convert.ToString(new DateTime(2025, 1, 12));
            Assert.Equal(Sorted(Header, Prideren("A1", new DateTime(2025, 1, 25), lcCgrdate), Prideren("A2", new DateTime(2025, 1, 25), lcCgrdate)), Sorted(Lines(lcCustom)));
            Assert.Equal(2, loCustom.Rows.Count);
            Assert.Equal("CUSTOMGP_CODE", Statistics(lcCustom + "V1")["filetype"]);
            // Cleared so the next runs, whose file names may repeat within the same second, find
            // no earlier statistics row.
            Sql("delete from ldclasslibrary.userimportfilesstat");

            // With tnIgnoreprovider 1 the custom layout also keeps A3, stamped after 1 March, for
            // three rows.
            Assert.Equal(3, Run(Session(), false, out _, tnIgnoreprovider: 1).Rows.Count);
            // Only modified: stamped since the feed's last code export, up to its last client export.
            Assert.Equal("A2", Assert.Single(Run(Session(), false, out _, tnOnlymodified: 1).Rows.Cast<DataRow>())["ic_srv_client"]);
        }

        [Fact]
        public void FirmClientActiveAndPeriodFilters_NarrowTheRows()
        {
            Code("A1");
            Code("B1", 2);
            Code("B2", 2, tcCgrdate: "DATE '2025-01-05'");
            Code("A9");
            Code("B3", 2, tcCgrdate: "to_date('2025-01-20 15:00', 'yyyy-mm-dd hh24:mi')");
            // CLB1's link runs from 1 to 30 January, making B1 active; A9's firmid becomes 2 while
            // the firm column the update leaves still reads 1.
            Sql("insert into usrlinkclient values ('CLB1', 1, DATE '2025-01-01', DATE '2025-01-30')", "update codetail set firmid = 2 where ctc_custcode = 'A9'");
            string Clients(DataTable toRows) => string.Join(",", toRows.Rows.Cast<DataRow>().Select(r => (string)r["ic_srv_client"]).OrderBy(c => c));

            // The filter replaces session firm 999, yet A9 is returned for neither firm.
            Assert.Equal("A1,B1,B2,B3", Clients(Run(Session("999"), true, out _, " 101 , 102")));
            // With tnEntireclient 0, the client text "2" matches only B2 among firm 102's codes.
            Assert.Equal("B2", Clients(Run(Session("102"), true, out _, tnEntireclient: 0, tcClientlike: "2")));
            // Only B1 has an active link, so asking for active clients returns it alone.
            Assert.Equal("B1", Clients(Run(Session("102"), true, out _, tnOnlyactive: 1)));
            // The period's end day counts whole.
            Assert.Equal("B1,B3", Clients(Run(Session("102"), true, out _, tnTimeselection: 1)));
        }

        [Fact]
        public void EndDate_ComesFromTheActiveLink_OrTheAssignDate_OrTheLatestRelatedCode()
        {
            // With no assign date, A1 ends on 17 January, the day before 18 January, its own graph
            // date and the latest among the codes that count as related.
            Code("A1", tcDbassign: "null", tcRefcgl: "'GA1'", tcCgrdate: "DATE '2025-01-18'");
            Code("A2");
            Code("A3");
            Code("A4", tcDbassign: "DATE '2025-01-14'");
            // A code of another firm that refers to itself is no related code of A1.
            Code("B5", 2, tcDbassign: "null", tcRefcgl: "'GB5'", tcCgrdate: "DATE '2025-01-19'");
            // Without a note A3 is written as N.A; A2's client assign date 27 January comes before
            // its link's 28 January, and A3's link has no end.
            Sql("update codetail set ctc_note = null where ctc_custcode = 'A3'", "insert into client (cfcl_primarykey, ctcl_dbassign) values ('CLA2', DATE '2025-01-27')",
                "insert into usrlinkclient values ('CLA2', 1, DATE '2025-01-01', DATE '2025-01-28')",
                "insert into usrlinkclient values ('CLA3', 1, DATE '2025-01-01', null)");
            DataTable loRows = Run(Session(), true, out string lcFile);

            // An active link ends on the client's assign date where there is one; a code without a note reads N.A.
            Assert.Equal(Sorted(Header, Prideren("A1", new DateTime(2025, 1, 17)), Prideren("A2", new DateTime(2025, 1, 27)), Prideren("A3", new DateTime(2039, 1, 1)).Replace("|NOTE|", "|N.A|")),
                         Sorted(Lines(lcFile)));
            // Only A1, A2 and A3 are returned: A4, with assign date 14 January, is absent, and B5
            // belongs to firm 2.
            Assert.Equal(3, loRows.Rows.Count);
        }

        [Fact]
        public void IncludeIpo_AddsACgeLine_ForDomesticAndIntraweekClientsWithAnIpoCode()
        {
            Code("DOMESTIC");
            Code("INTRAWEEK");
            Code("OTHER");
            // F1 is tied to the IPO subtype IPOS, and DOMESTIC and OTHER each get a CGE row;
            // removing every publication makes the start date fall back to 01-JAN-2014.
            Sql("insert into contsrrates values ('F1', 'IPOS')", "insert into secsubtyp values ('IPOS', 'X', 'X', 'IPO')",
                "insert into codetail_ext values ('CLDOMESTIC', 'CGE', 'BR', 'F1', '101', 'ipo1', sysdate - 10, 'X', 0, 'CTC0000000000001', 420)",
                "insert into codetail_ext values ('CLOTHER', 'CGE', 'BR', 'F1', '101', 'ipo1', sysdate - 10, 'X', 0, 'CTC0000000000001', 420)",
                "delete from sredet");
            var loLdcommon = Session();
            Run(loLdcommon, true, out string lcFile, tnIncludeipo: 1);

            DateTime ldEnd = new DateTime(2025, 1, 25);
            // Only DOMESTIC gets an extra _CGE line: OTHER has a CGE row too, and INTRAWEEK has
            // none.
            Assert.Equal(Sorted(Header, Prideren("DOMESTIC", ldEnd, "01-JAN-2014"), Prideren("DOMESTIC", ldEnd, "01-JAN-2014", "DOMESTIC_CGE"),
                                Prideren("INTRAWEEK", ldEnd, "01-JAN-2014"), Prideren("OTHER", ldEnd, "01-JAN-2014")), Sorted(Lines(lcFile)));
            // The count is 3 although the file holds four lines below the header, so the _CGE line
            // is left out of the message and of exportedrows.
            Assert.Equal("Record Count :- 3", loLdcommon.gcErrormessage);
            Assert.Equal(3m, Statistics(lcFile + "V1")["exportedrows"]);
        }

        [Fact]
        public void ClosedConnection_ReturnsNullWithMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, true, out string lcFile));
            Assert.Null(lcFile);
            // The job returns null with this message and gives no file name.
            Assert.Equal("There is no database connection", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void FolderThatCannotBeCreated_ReturnsNullWithMessage()
        {
            var loLdcommon = Session();
            string lcFolder = FolderUnderAFile();
            Assert.Null(Run(loLdcommon, true, out string lcFile, tcFolder: lcFolder));
            Assert.Null(lcFile);
            Assert.Equal("Directory:- " + lcFolder + " does not exist. Please check with the Report Folder under Preference", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void MissingPublicationVersion_ReturnsNull_WritesNoFile_AndDisposesTheConnection()
        {
            Code("A1");
            // With no publication version the job fails before creating a file, so it returns
            // null, releases the connection and leaves the folder empty.
            Sql("update sredet set sro_version = null");
            var loLdcommon = Session();
            Assert.Null(Run(loLdcommon, true, out string lcFile));
            Assert.Null(lcFile);
            Assert.StartsWith("Error : ", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            Assert.Empty(Directory.GetFiles(Folder));
        }
    }
}
