/*
 * Tests Export.RMSlimitscombinedlimits on seeded Labware-style sample tables. The constructor
 * clears the sample, class, client, location and translation tables and adds one board row for
 * board 77. It also adds an owner client linked through a location to a program client, an active
 * protocol code, two translations, and samples 1 and 2. Each test calls Run with a layout number
 * in tnAngleselection, where 1 is the standard header layout and 2 the package layout. It then
 * checks the returned columns, the file lines, the message and the statistics row keyed by the
 * file name plus ".V1".
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class RMSlimitscombinedlimitsTest : JobTest
    {
        public RMSlimitscombinedlimitsTest()
        {
            Sql("delete from ckrmresults", "delete from cksamples_all", "delete from cksampleclass_all", "delete from ckclass_code_tables",
                "delete from ckrmmatrixstrain_all", "delete from ckrmboard", "delete from cksample_custid_extension_all", "delete from ckarprlimcls",
                "delete from ckclients", "delete from ckentitylocations", "delete from ckclasses_all", "delete from nowservices.now_translationdata",
                "insert into ckarprlimcls values ('BOARD', 'ACI', 77, 'STATE')",
                "insert into ckclients values ('OWN1', 'Owner Co', 500, 'OWNER', null)",
                "insert into ckclients values ('PRG1', 'Program', null, 'PROG_', 'PR')",
                "insert into ckentitylocations values (500, 'PROGRAM', 'PRG1')",
                "insert into ckclass_code_tables values ('PR', 'PROTO', 'Proto desc', 'A')",
                "insert into nowservices.now_translationdata values (101, 'RMSLimitCombinedLimits', 'CROP', 'THC', 'CORN', 'MAIZE')",
                "insert into nowservices.now_translationdata values (101, '', 'GROWER', 'THC', 'GRW', 'GROWER ONE')");
            Sample(1, "T", "LEAF");
            // Sample 2 has status RE and never appears in any output, so sample 1 is the only row
            // in the standard run.
            Sample(2, "T", "LEAF", tcStatus: "RE");
        }

        /// <summary>
        /// Adds one row per table for the sample id. The defaults, program PRG and board 77, match
        /// the ckarprlimcls row and the board that Run passes, so a sample is exported unless a
        /// test overrides them.
        /// </summary>
        private static void Sample(int tnSample, string tcHold, string tcMatrix, string tcStatus = "OK", string tcProgram = "PRG", int tnBoard = 77) =>
            Sql($"insert into ckrmresults values ({tnSample}, 'LOT{tnSample}', 'B{tnSample}', 'X', 'CORN', {Text(tcHold)}, 'STR', 'NOTE', 'E', 500, '{tcProgram}', 'UA', " +
                $"to_date('01/15/2025 10:30', 'mm/dd/yyyy hh24:mi'), 1)",
                $"insert into cksamples_all values ({tnSample}, '{tcStatus}')",
                $"insert into ckrmboard values ({tnSample}, 0, {tnBoard})",
                $"insert into ckrmmatrixstrain_all values ({tnSample}, 7480, {Text(tcMatrix)})",
                $"insert into cksample_custid_extension_all values ({tnSample}, 'CUSTID', 'GRW')");

        /// <summary>
        /// Quotes a value for SQL, or gives the literal null so that hold or matrix can be left
        /// empty.
        /// </summary>
        private static string Text(string tcValue) => tcValue == null ? "null" : "'" + tcValue + "'";

        /// <summary>
        /// Passes version V1, today's date for both ends of the range, and board 77. A null
        /// tcFolder falls back to Folder.
        /// </summary>
        private DataTable Run(ldclasslibrary loLdcommon, bool tlPriderenfile, out string tcFile, int tnAngleselection = 1, string tcFolder = null) =>
            Export.RMSlimitscombinedlimits(tcFolder ?? Folder, loLdcommon, out tcFile, "V1", tlPriderenfile, 0, DateTime.Today, DateTime.Today, 0, 77, tnAngleselection);

        [Fact]
        public void StandardLayout_WritesHeaderAndSamples_RecordsStatistics()
        {
            var loLdcommon = Session();
            DataTable loRows = Run(loLdcommon, true, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            // The name is appended straight onto Folder, which ends with a separator.
            Assert.StartsWith(Folder + "RMSLimitCombinedLimitsV1.AB.", lcFile);
            Assert.Equal(new[] { "!%#FOR Header Output", "1,R&M,R&M Lookup| |,|" }, Lines(lcFile));
            DataRow loRow = Assert.Single(loRows.Rows.Cast<DataRow>());
            // The sample date 01/15/2025 comes back as yyyyMMdd text.
            Assert.Equal("20250115", loRow["enddate"]);
            Assert.Equal("STATE", loRow["rl_assayvtl"]);
            Assert.Equal("Active Ingredients", loRow["rl_batch"]);
            // CORN becomes MAIZE through the RMSLimitCombinedLimits translation row. GRW becomes
            // GROWER ONE through the row with an empty name, which the package layout also uses.
            Assert.Equal("MAIZE", loRow["rl_commonname"]);
            Assert.Equal("GROWER ONE", loRow["rl_grower"]);
            // Hold T is shown as "Official Sample", followed by the matrix, the notes and the
            // protocol description.
            Assert.Equal("Hold Status- Official Sample - Matrix- LEAF - Notes- NOTE. Proto desc", loRow["rl_matrixg"]);
            Assert.Equal("Completed export of 1", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            DataRow loStat = Statistics(lcFile + ".V1");
            Assert.Equal("PRIDEREN_Lab_Limit_File", loStat["filetype"]);
            // The delimiter is recorded as a double quote, and filesize must equal the written
            // file's length.
            Assert.Equal("\"", loStat["delimiter"]);
            Assert.Equal(1m, loStat["totalrecords"]);
            Assert.Equal(1m, loStat["exportedrows"]);
            Assert.Equal((decimal)new FileInfo(lcFile).Length, loStat["filesize"]);
        }

        [Fact]
        public void MatrixText_WithoutHoldStatus_AndOtherProtocolCategories()
        {
            // Removes sample 1 and moves the protocol category off STATE.
            Sql("delete from ckrmresults where rl_sampid = 1", "update ckarprlimcls set protocatego = 'HEMP'");
            Sample(3, null, "LEAF");
            Sample(4, null, null);
            DataRow[] laRows = Run(Session(), true, out _).Rows.Cast<DataRow>().ToArray();
            Assert.Equal(new[] { 3m, 4m }, laRows.Select(r => (decimal)r["sampid"]));
            // Without a hold status, the protocol description comes before the notes. When the
            // matrix is also null, only " Matrix- Proto desc" is left and the notes are dropped.
            Assert.Equal(" - Matrix- Proto desc Notes- NOTE", laRows[0]["rl_matrixg"]);
            Assert.Equal(" Matrix- Proto desc", laRows[1]["rl_matrixg"]);
            // The HEMP category leaves rl_assayvtl null, while rl_batch keeps its text.
            Assert.Equal(DBNull.Value, laRows[0]["rl_assayvtl"]);
            Assert.Equal("Active Ingredients", laRows[0]["rl_batch"]);
        }

        [Fact]
        public void RejectedDevOtherBoardAndInactiveProtocolSamples_AreLeftOut()
        {
            Sample(5, "T", "LEAF", tcProgram: "Dev");
            Sample(6, "T", "LEAF", tnBoard: 78);
            // The Dev program sample and the board 78 sample are both left out, so only sample 1's
            // line follows the header.
            Assert.Equal(new[] { "1,R&M,R&M Lookup| |,|" }, Lines(RunFile()).Skip(1));

            Sql("update ckclass_code_tables set ckapsprotocolstatus = 'I'", "insert into ckclasses_all values ('UA', 'I')");
            Assert.Empty(Lines(RunFile()).Skip(1));
        }

        /// <summary>
        /// Runs the standard layout and clears statistics so a later run in the same second can
        /// record again.
        /// </summary>
        private string RunFile()
        {
            Run(Session(), true, out string lcFile);
            // Runs in the same second write the same file name.
            Sql("delete from ldclasslibrary.userimportfilesstat");
            return lcFile;
        }

        [Fact]
        public void OtherLayouts_PackageLayoutWithoutHeader_AndUnknownLayoutEmpty()
        {
            // The plain file has no cultivar translation, so the cultivar stays as it is.
            DataRow loRow = Run(Session(), false, out string lcPackage, 2).Rows[0];
            // Layout 2 has no header and keeps CORN, but still translates the grower.
            Assert.Equal("CORN", loRow["rl_commonname"]);
            Assert.Equal("GROWER ONE", loRow["rl_grower"]);
            Assert.StartsWith(Folder + "priderenLimits.AB.", lcPackage);
            // The package line carries the STATE category and the owner client OWN1, not R&M.
            Assert.Equal(new[] { "1,STATE,OWN1| |,|" }, Lines(lcPackage));
            Assert.Equal("PRIDEREN", Statistics(lcPackage + ".V1")["filetype"]);

            // With tlPriderenfile set, the package layout starts with a "!%#PACKAGE_ID" header
            // line.
            Run(Session(), true, out string lcPackageheader, 2);
            Assert.Equal("!%#PACKAGE_ID", Lines(lcPackageheader)[0]);
            Sql("delete from ldclasslibrary.userimportfilesstat");

            var loLdcommon = Session();
            // A folder given without its trailing separator still holds the file.
            Run(loLdcommon, true, out string lcUnknown, 3, Folder.TrimEnd(Path.DirectorySeparatorChar));
            // Layout 3 still builds the standard file name inside Folder.
            Assert.StartsWith(Folder + "RMSLimitCombinedLimitsV1.AB.", lcUnknown);
            Assert.Empty(Lines(lcUnknown));
            // Layout 3 writes no lines and records no file type, yet still counts one exported
            // row.
            Assert.Equal(DBNull.Value, Statistics(lcUnknown + ".V1")["filetype"]);
            Assert.Equal(1m, Statistics(lcUnknown + ".V1")["exportedrows"]);
        }

        [Fact]
        public void ClosedConnection_ReturnsNullWithMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, true, out string lcFile));
            Assert.Null(lcFile);
            // A closed session is reported as a connection error, with null results and the
            // connection cleared.
            Assert.StartsWith("Error in making connection to Labware", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
