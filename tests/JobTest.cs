// Shared ground of the job tests: a session on the started database stand-in, a folder for the
// export files, and plain SQL to set up rows and read them back.
using System;
using System.Data;
using System.IO;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace zalvolin.tests
{
    public abstract class JobTest : IDisposable
    {
        // ZALVOLIN_ORACLE overrides the whole connection string, ZALVOLIN_DB_PORT only the port.
        public static readonly string ConnectionString = Environment.GetEnvironmentVariable("ZALVOLIN_ORACLE")
            ?? "User Id=zalvolin;Password=zalvolin;Data Source=127.0.0.1:" + (Environment.GetEnvironmentVariable("ZALVOLIN_DB_PORT") ?? "55432") + "/zalvolin";

        // Ends with a separator, since the jobs append "\Sub\name.txt" to the path they are given.
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "zalvolin-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        protected readonly now_prideren_ctclexport Export = new now_prideren_ctclexport();

        protected static ldclasslibrary Session(string tcFirmnumber = "101")
        {
            var loConnection = new OracleConnection(ConnectionString);
            loConnection.Open();
            return new ldclasslibrary { gcConn = loConnection, gcUserid = "AB", gcFirmnumber = tcFirmnumber };
        }

        protected static ldclasslibrary ClosedSession() => new ldclasslibrary { gcConn = new OracleConnection(ConnectionString), gcUserid = "AB", gcFirmnumber = "101" };

        protected static void Sql(params string[] taStatements)
        {
            using (var loConnection = new OracleConnection(ConnectionString))
            {
                loConnection.Open();
                foreach (string lcStatement in taStatements)
                {
                    new OracleCommand(lcStatement, loConnection).ExecuteNonQuery();
                }
            }
        }

        protected static DataTable Query(string tcSql)
        {
            using (var loConnection = new OracleConnection(ConnectionString))
            {
                loConnection.Open();
                var loTable = new DataTable();
                new OracleDataAdapter(tcSql, loConnection).Fill(loTable);
                return loTable;
            }
        }

        /// <summary>The statistics row recorded for an exported file.</summary>
        protected static DataRow Statistics(string tcFilename)
        {
            var loCommand = new OracleCommand("select * from ldclasslibrary.userimportfilesstat where filename = :filename", null);
            using (var loConnection = new OracleConnection(ConnectionString))
            {
                loConnection.Open();
                loCommand.Connection = loConnection;
                loCommand.Parameters.Add("filename", tcFilename);
                var loTable = new DataTable();
                new OracleDataAdapter(loCommand).Fill(loTable);
                Assert.Single(loTable.Rows);
                return loTable.Rows[0];
            }
        }

        /// <summary>Asserts the statistics row of an exported file: its type, row counts and size.</summary>
        protected static void AssertStatistics(string tcFilename, string tcFiletype, decimal tnTotalrecords, decimal tnExportedrows, string tcFile)
        {
            DataRow loStat = Statistics(tcFilename);
            Assert.Equal(tcFiletype, loStat["filetype"]);
            Assert.Equal(tnTotalrecords, loStat["totalrecords"]);
            Assert.Equal(tnExportedrows, loStat["exportedrows"]);
            Assert.Equal((decimal)new FileInfo(tcFile).Length, loStat["filesize"]);
        }

        protected static string[] Lines(string tcFile) => File.ReadAllLines(tcFile);

        /// <summary>A folder under a plain file, so it can't be created.</summary>
        protected string FolderUnderAFile()
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Folder + "plain", "");
            return Folder + "plain" + Path.DirectorySeparatorChar;
        }

        public void Dispose()
        {
            if (Directory.Exists(Folder)) { Directory.Delete(Folder, true); }
        }
    }
}
