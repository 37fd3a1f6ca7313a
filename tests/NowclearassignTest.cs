/*
 * Exercises the Nowclearassign export, which writes semicolon-separated account, mail and key
 * lines from offmasterdata entries and returns the matching rows. The constructor seeds three
 * firms in firmen03 and a mix of entries whose name, parameter and value decide whether they are
 * exported. Run fills in the remaining arguments, so each test varies only the filters it names.
 * The start and end dates are fixed at 2025-01-13 09:00 and 2025-01-14, while the expected file
 * names use the current day.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Ldcommon;
using Xunit;

namespace zalvolin.tests
{
    public class NowclearassignTest : JobTest
    {
        public NowclearassignTest()
        {
            // Firms 101 and 102 differ only in the case of their name, while 103 has another name.
            // Four entries are never written in any test: the one with two @ signs, the one with
            // none, the one named other and the one with the http parameter.
            Sql("delete from offmasterdata", "delete from firmen03",
                "insert into firmen03 values ('101', 'NORTH')", "insert into firmen03 values ('102', 'north')", "insert into firmen03 values ('103', 'SOUTH')",
                Master("prideren1", "ftp", "a@b.com", "101", "K1", 1, "A1", "S1", "m1@x", "H1"),
                Master("prideren1", "ftp", "c@d.com", "101", "K1", 1, "A1", "S2", "m2@x", "H2"),
                Master("prideren2", "ftp", "e@f.com", "101", "K2", 0, "A2", "S1", "m3@x", "H3", "2025-01-13"),
                Master("prideren2", "ftp", "o@p.com", "101", "K2", 0, "A2", "S2", "m3b@x", "H3b"),
                Master("prideren1", "ftp", "two@@x.com", "101", "K3", 1, "A3", "S1", "m4@x", "H4"),
                Master("prideren1", "ftp", "nobody", "101", "K3", 1, "A4", "S1", "m5@x", "H5"),
                Master("other", "ftp", "g@h.com", "101", "K3", 1, "A5", "S1", "m6@x", "H6"),
                Master("prideren1", "http", "g@h.com", "101", "K3", 1, "A6", "S1", "m7@x", "H7"));
        }

        /// <summary>
        /// Every entry gets the same fixed second date; only the update date can be changed,
        /// through the optional last argument.
        /// </summary>
        private static string Master(string tcName, string tcParameter, string tcValue, string tcFirm, string tcClient, int tnActive,
                                     string tcAccount, string tcScode, string tcMail, string tcKey, string tcUpdated = "2025-01-12") =>
            $"insert into offmasterdata values ('{tcName}', '{tcParameter}', '{tcValue}', '{tcFirm}', '{tcClient}', to_date('{tcUpdated}', 'yyyy-mm-dd'), " +
            $"{tnActive}, '{tcAccount}', '{tcScode}', to_date('2025-01-01', 'yyyy-mm-dd'), '{tcMail}', '{tcKey}')";

        /// <summary>
        /// Passing a client code sets the all-clients flag to 0, and a null folder falls back to
        /// the test folder.
        /// </summary>
        private DataTable Run(ldclasslibrary loLdcommon, bool tlPriderenfile, out string tcFile, string tcFilepath = null, int tnIgnorefirm = 0,
                              string tcClientcode = null, int tnActiveclient = 0, int tnEntiredate = 1, int tnAcrossdealer = 1) =>
            Export.Nowclearassign(loLdcommon, tcFilepath ?? Folder, tnIgnorefirm, tcClientcode == null ? 1 : 0, tcClientcode, tnActiveclient, tnEntiredate,
                                  new DateTime(2025, 1, 13, 9, 0, 0), new DateTime(2025, 1, 14), tnAcrossdealer, tlPriderenfile, out tcFile);

        [Fact]
        public void PriderenFile_WritesAccountLines_ForValuesWithOneAt()
        {
            var loLdcommon = Session();
            DataTable loRows = Run(loLdcommon, true, out string lcFile);
            Assert.True(loRows != null, loLdcommon.gcErrormessage);

            Assert.Equal(Folder + "PRIDERENAB_" + DateTime.Now.ToString("yyyyMMdd") + ".txt", lcFile);
            // Accounts A1 and A2 each yield their first entry's line twice, followed by their
            // second entry's mail and key without the account. The returned table still holds only
            // four rows, one pair per account.
            Assert.Equal(new[] { "A1;m1@x;H1;", "A1;m1@x;H1;", "m2@x;H2;", "A2;m3@x;H3;", "A2;m3@x;H3;", "m3b@x;H3b;" }, Lines(lcFile));
            Assert.Equal(new[] { "A1", "A1", "A2", "A2" }, loRows.Rows.Cast<DataRow>().Select(r => (string)r["accnt"]));
            // The count in the message is the number of returned rows, not the number of file
            // lines.
            Assert.Equal("Datei wurde erfolgreich erstellt, Datensätze: 4", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
            // The job records no statistics row.
            Assert.Equal(0L, Query("select count(*) from ldclasslibrary.userimportfilesstat where filename = '" + lcFile + "'").Rows[0][0]);

            // Leaving off the trailing separator produces the same file path.
            Run(Session(), true, out string lcSamefile, Folder.TrimEnd(Path.DirectorySeparatorChar));
            Assert.Equal(lcFile, lcSamefile);
        }

        [Fact]
        public void AcrossDealerActiveClientAndDateFilters()
        {
            Sql(Master("prideren1", "ftp", "i@j.com", "102", "K4", 1, "A7", "S1", "m8@x", "H8"),
                Master("prideren1", "ftp", "k@l.com", "103", "K5", 1, "A8", "S1", "m9@x", "H9"),
                Master("prideren1", "ftp", "m@n.com", "101", "K2", 1, "A9", "S1", "m0@x", "H0", "2025-01-14"));

            Run(Session(), true, out string lcFile, tnIgnorefirm: 1, tnActiveclient: 1, tnAcrossdealer: 0);
            // With the firm ignored and across-dealer set to 0, firm 102 contributes A7 because
            // its name matches 101 apart from case, while firm 103 does not. Inactive A2 is
            // dropped, and A9, updated on the end date, stays.
            Assert.Equal(new[] { "A1;m1@x;H1;", "A1;m1@x;H1;", "m2@x;H2;", "A7;m8@x;H8;", "A9;m0@x;H0;" }, Lines(lcFile));

            Run(Session(), false, out lcFile, tcClientcode: "K2", tnEntiredate: 0);
            Assert.Equal(Folder + "OI_PRIDEREN_AB_" + DateTime.Now.ToString("yyyyMMdd") + ".txt", lcFile);
            // In the other layout, the kept K2 entry is written once rather than twice.
            Assert.Equal(new[] { "A2;m3@x;H3;" }, Lines(lcFile));
        }

        [Fact]
        public void ClosedConnection_ReturnsNullWithMessage()
        {
            var loLdcommon = ClosedSession();
            Assert.Null(Run(loLdcommon, true, out string lcFile));
            Assert.Null(lcFile);
            Assert.Equal("Datenbankverbindung nicht aufgebaut", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void FolderOrPathErrors_ReturnNullWithMessage_AndDisposeTheConnection()
        {
            Directory.CreateDirectory(Folder);
            // A plain file named taken prevents any path below it from existing.
            File.WriteAllText(Folder + "taken", "");
            var loLdcommon = Session();
            Assert.Null(Run(loLdcommon, true, out string lcFile, Folder + "taken/sub/"));
            Assert.Null(lcFile);
            Assert.Equal("Der gewählte Pfad: " + Folder + "taken/sub/ ist nicht auffindbar", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);

            loLdcommon = Session();
            // Calling the export directly with a null path bypasses Run's fallback and ends in the
            // general error message with line number 0.
            Assert.Null(Export.Nowclearassign(loLdcommon, null, 0, 1, null, 0, 1, DateTime.Today, DateTime.Today, 1, true, out lcFile));
            Assert.Null(lcFile);
            Assert.StartsWith("FEHLER:", loLdcommon.gcErrormessage);
            Assert.EndsWith(Environment.NewLine + "Methode: Nowclearassign, Zeilennummer:0", loLdcommon.gcErrormessage);
            Assert.Null(loLdcommon.gcConn);
        }
    }
}
