/*
 * Exercises the Nowclexchmapping export, which writes comma-separated mapping lines from
 * zalvolin_clexchmapping rows and returns the rows it exported. The constructor seeds three ukkid2
 * users and seven mappings. These cover a missing user, a null client, a null exchange and
 * provider, another firm, and update dates inside, after and at the end of the range 2025-01-10 to
 * 2025-01-20. Run passes the layout flag and the user-defined choice, whose value from 1 to 4
 * picks the first field of each line, and defaults the other filters.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace zalvolin.tests
{
    public class NowclexchmappingTest : JobTest
    {
        public NowclexchmappingTest()
        {
            Sql("delete from zalvolin_clexchmapping", "delete from ukkid2",
                "insert into ukkid2 values ('U1', 'APP1', 'GRP1')", "insert into ukkid2 values ('U2', null, 'GRP2')",
                "insert into ukkid2 values ('U3', 'PRO', null)",
                Mapping(101, "C1", "E1", "NSE,BSE", "P1", "U1", "2025-01-12"), Mapping(101, "C2", "E2", null, null, "U2", "2025-01-12"),
                Mapping(101, "C3", "E3", "NSE", "P3", "UX", "2025-01-12"), Mapping(101, null, "E4", "NSE", "P4", "U1", "2025-01-12"),
                Mapping(102, "C5", "E5", "NSE", "P5", "U3", "2025-01-12"), Mapping(101, "C6", "E6", "NSE", "P6", "U3", "2025-02-01"),
                Mapping(101, "C7", "E7", "NSE", "P7", "UX", "2025-01-20 10:30"));
        }

        /// <summary>
        /// Returns the SQL word null for a null value, otherwise the value in single quotes.
        /// </summary>
        private static string Text(string tcValue) => tcValue == null ? "null" : "'" + tcValue + "'";

        /// <summary>
        /// The date format includes hours and minutes, so an update time such as 10:30 on the end
        /// day can be seeded.
        /// </summary>
        private static string Mapping(int tnFirm, string tcClient, string tcEclient, string tcExchange, string tcProvider, string tcUserdefined, string tcUpdated) =>
            $"insert into zalvolin_clexchmapping values ({tnFirm}, {Text(tcClient)}, '{tcEclient}', {Text(tcExchange)}, {Text(tcProvider)}, '{tcUserdefined}', to_date('{tcUpdated}', 'yyyy-mm-dd hh24:mi'))";

        private DataTable Run(ldclasslibrary loLdcommon, bool tlPriderenfile, int tnUserdefined, out string tcFile, int tnIgnorefirm = 0,
                              string tcClientcode = null, int tnEntiredate = 1, int tnIgnoreprovider = 0, string tcFolder = null) =>
            Export.Nowclexchmapping(loLdcommon, tcFolder ?? Folder, tnIgnorefirm, tcClientcode == null ? 1 : 0, tcClientcode, 0, tnEntiredate,
                                    new DateTime(2025, 1, 10), new DateTime(2025, 1, 20), tnUserdefined, tlPriderenfile, out tcFile, tnIgnoreprovider);

        [Fact]
        public void PriderenFile_WritesAppcodeAndClient_ForJoinedRowsOfTheFirm()
        {
            var loLdcommon = Session();
            DataTable loRows = Run(loLdcommon, true, 1, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            Assert.StartsWith(Folder + @"\CLEXCH_AB_", lcFile);
            // C3 and C7 point at user UX, which has no ukkid2 row, so they drop out. C2's user has
            // no appcode, which gives an empty first field.
            Assert.Equal(new[] { ",C2", "APP1,C1", "PRO,C6" }, Lines(lcFile).OrderBy(l => l, StringComparer.Ordinal));
            var loByClient = loRows.Rows.Cast<DataRow>().ToDictionary(r => (string)r["ldclient_info"]);
            Assert.Equal(new[] { "C1", "C2", "C6" }, loByClient.Keys.OrderBy(c => c));
            // The comma in C1's exchange list comes back as $.
            Assert.Equal("NSE$BSE", loByClient["C1"]["exchangecode"]);
            // C2 and C6 report RTL in the table, although the file shows an empty field and PRO
            // for them.
            Assert.Equal(new object[] { "APP1", "RTL", "RTL" }, new[] { "C1", "C2", "C6" }.Select(c => loByClient[c]["appcode"]));
            Assert.Equal("No. of records exported: 3", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            // Here the statistics key is the bare file name, with no version suffix.
            AssertStatistics(lcFile, "CLEXCH", 3, 3, lcFile);
        }

        [Fact]
        public void UserdefinedChoice_PicksGroupcodeClientOrUserdefined()
        {
            Run(Session(), true, 2, out string lcGroup);
            // Choice 2 writes the group code, which is empty for U3 because its group is null.
            Assert.Equal(new[] { ",C6", "GRP1,C1", "GRP2,C2" }, Lines(lcGroup).OrderBy(l => l, StringComparer.Ordinal));
            // Ignoring the firm brings in C5 of firm 102.
            Run(Session(), true, 3, out string lcClient, tnIgnorefirm: 1);
            Assert.Equal(new[] { "C1,C1", "C2,C2", "C5,C5", "C6,C6" }, Lines(lcClient).OrderBy(l => l));
            Run(Session(), true, 4, out string lcUserdefined);
            Assert.Equal(new[] { "U1,C1", "U2,C2", "U3,C6" }, Lines(lcUserdefined).OrderBy(l => l));
        }

        [Fact]
        public void OtherLayout_NeedsProviderUnlessIgnored_FiltersDatesAndEclient()
        {
            Run(Session(), false, 1, out string lcFile, tnEntiredate: 0);
            Assert.StartsWith(Folder + @"\nowclexch_AB_", lcFile);
            // This layout keeps C3 and C7 despite their unknown user. It drops C2 for its null
            // provider and C6 for its February date, and keeps C7's 10:30 update on the end day.
            Assert.Equal(new[] { "C1,C1", "C3,C3", "C7,C7" }, Lines(lcFile).OrderBy(l => l));
            Assert.Equal("EXCEL", Statistics(lcFile)["filetype"]);

            // Ignoring the provider lets C2 back in, and the code E2 filters on the exchange
            // client column rather than the client.
            Run(Session(), false, 1, out string lcClient, tcClientcode: "E2", tnIgnoreprovider: 1);
            Assert.Equal(new[] { "C2,C2" }, Lines(lcClient));
        }

        [Fact]
        public void ClosedConnectionOrNoUserdefinedChoice_ReturnsNullWithMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, true, 1, out string lcFile));
            Assert.Null(lcFile);
            Assert.Equal("No valid connection established.", loLdcommon.gcErrormessage);

            loLdcommon = Session();
            Assert.Null(Run(loLdcommon, true, 0, out lcFile));
            Assert.Null(lcFile);
            Assert.StartsWith("Prideren provider field(s) are not defined", loLdcommon.gcErrormessage);
            // Without a user-defined choice the connection stays open and must be disposed here,
            // and no folder is created.
            Assert.Equal(ConnectionState.Open, loLdcommon.gcConn.State);
            loLdcommon.gcConn.Dispose();
            Assert.False(Directory.Exists(Folder));
        }

        [Fact]
        public void FolderThatCannotBeCreated_ReturnsNullWithMessage()
        {
            var loLdcommon = Session();
            string lcFolder = FolderUnderAFile();
            Assert.Null(Run(loLdcommon, true, 1, out string lcFile, tcFolder: lcFolder));
            Assert.Null(lcFile);
            Assert.Equal("Error occurred while create the directory " + lcFolder + ", file(s) cannot be created.", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void FailingQuery_ReturnsNullWithMethodAndLine_WritesNoFile()
        {
            var loLdcommon = Session("ABC");
            Assert.Null(Run(loLdcommon, true, 1, out string lcFile));
            Assert.Null(lcFile);
            Assert.StartsWith("Error occurred while export information, ", loLdcommon.gcErrormessage);
            // This message carries the method name and a positive line number rather than zero.
            Assert.Matches(@"Method Name: Nowclexchmapping, Line Number: [1-9][0-9]*$", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            Assert.Empty(Directory.GetFiles(Folder));
        }
    }
}
