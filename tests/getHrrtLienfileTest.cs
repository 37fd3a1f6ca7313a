using System;
using System.IO;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    // The job's SQL text is not in its source (its literals are empty), so it cannot query: only the
    // paths before and around the query are tested.
    public class getHrrtLienfileTest : JobTest
    {
        private System.Data.DataTable Run(ldclasslibrary loLdcommon, out string tcFile) =>
            Export.getHrrtLienfile(loLdcommon, new DateTime(2025, 1, 15), new DateTime(2025, 1, 10), Folder, out tcFile, "HRR_PARTI", 0);

        [Fact]
        public void ClosedConnection_ReturnsNullWithMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, out string lcFile));
            Assert.Null(lcFile);
            Assert.Equal("Error ocurred while opening database connection!", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void QueryWithoutItsSqlText_ReturnsNullWithMessage_AndWritesNoFile()
        {
            var loLdcommon = Session();
            loLdcommon.gcBranchid = "PTY";
            Assert.Null(Run(loLdcommon, out string lcFile));
            Assert.Null(lcFile);
            Assert.StartsWith("EXCEPTION OCCURRED WHILE GETTING FILE W.R.T CML DETAILS!", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            Assert.False(Directory.Exists(Folder));
        }
    }
}
