/*
 * Exports investor branch-change records for one firm and date range from an Oracle database to a
 * comma-separated file, and returns the same rows as a DataTable. Investorbranchchange checks the
 * shared connection in loLdcommon and the process bitness, prepares the output folder, runs a
 * three-part UNION over the live and history mapping tables, writes one line per row, and records
 * file statistics through loLdcommon. Counts and errors travel back in loLdcommon.gcErrormessage,
 * and null means failure. Every exit runs the finally block, which disposes and clears
 * loLdcommon.gcConn, so each call needs a freshly opened connection.
 */
namespace zalvolin {
    using BLL;
    using Ldcommon;
    using System;
    using System.Data;
    using System.IO;
    using Oracle.ManagedDataAccess.Client;
    using System.Reflection;
    using System.Text.RegularExpressions;

    public partial class now_prideren_ctclexport:BllDisposable {

        /// <summary>
        /// Returns the filled table and sets tcProductfile to the written file's full name; on any
        /// failure it returns null with tcProductfile null. tnInvestorclient equal to 1 matches on
        /// investor client name instead of investor code.
        /// </summary>
        public DataTable Investorbranchchange(string tcFilepath, ldclasslibrary loLdcommon , string tcFirmfilter, out string tcProductfile,
            string tcVersionnumber, bool tlPriderenfile, int tnTimeselection, DateTime tdStartdate , DateTime tdEnddate,
            int tnInvestorclient) {

            StreamWriter loStreamwriter = null;
            // Declared outside the try so the catch can pass the query built so far to the error
            // log; it stays empty if the failure comes before the query is built.
            string sSql = string.Empty;

            try {

                string sDbtype = "oracle";
                // A closed connection ends the call with a resource message; because the return
                // sits inside the try, the finally block still disposes the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open) {
                    if (sDbtype == "oracle") {
                        loLdcommon.gcErrormessage = Properties.Resources.ResourceManager.GetString("C5");
                    }
                    DataTable loTemp = null;
                    tcProductfile = null;
                    return loTemp;
                }

                if (Environment.Is64BitOperatingSystem == true) {
                    if (Environment.Is64BitProcess == false) {
                        loLdcommon.gcErrormessage = Properties.Resources.ResourceManager.GetString("C205");
                        if (loLdcommon.gcConn.State == ConnectionState.Open) {
                            loLdcommon.gcConn.Close();
                        }

                        DataTable loTemp = null;
                        tcProductfile = null;
                        return loTemp;
                    }
                }

                string sFilepath;

                // A blank path falls back to the user's temp folder. Otherwise trailing separators
                // are trimmed and exactly one is added, so " C:\exp\\ " becomes "C:\exp\" and the
                // file name can be appended directly.
                if (tcFilepath.Trim() == "") {
                    sFilepath = Path.GetTempPath();
                }
                else {
                    sFilepath = tcFilepath.Trim().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }

                if (Directory.Exists(sFilepath) == false) {
                    try {
                        Directory.CreateDirectory(sFilepath);
                    }
                    catch (Exception loEx) {
                        string sErrorline = string.Empty;
                        // The pattern looks for the ":line N" suffix that ends a stack trace
                        // carrying line information.
                        if (Regex.IsMatch(loEx.StackTrace, @":line (\d+)$")) {
                            if (Regex.Match(loEx.StackTrace, @":line (\d+)$").Index > 0) {
                                sErrorline = loEx.StackTrace.Substring(loEx.StackTrace.IndexOf(@":line") + 6);
                            }
                        }
                        loLdcommon.gcErrormessage = "Error in creating Directory : " + sFilepath + " , ";
                        loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loEx.StackTrace, loLdcommon.gcErrormessage, "", "-", sSql);
                        if (loLdcommon.gcConn.State == ConnectionState.Open) {
                            loLdcommon.gcConn.Close();
                        }
                        DataTable loTemp = null;
                        tcProductfile = null;
                        return loTemp;
                    }
                }

                string sLogFilename = string.Empty;

                // The name joins the run kind, the trimmed user id and a 12-digit yyMMddHHmmss
                // timestamp, so runs by the same user in different seconds get distinct files.
                if (tlPriderenfile == true) {
                    sLogFilename = sFilepath + @"ctclpriderenexport" + loLdcommon.gcUserid.Trim() + "-" + DateTime.Now.ToString(@"yyMMddHHmmss") + @".log";
                }
                else {
                    sLogFilename = sFilepath + @"ctclbranchinvestorlink" + loLdcommon.gcUserid.Trim() + "-" + DateTime.Now.ToString(@"yyMMddHHmmss") + @".log";
                }

                DataTable loDatatable = new DataTable();

                // The first two parts take the same branch-change, investor and root-branch filters
                // that the last part builds below.
                string sPartfilter = " AND ((MD_INVESTOR_MAPPING_BRANCH.DELETED IN (0,1,2) AND  MD_INVESTOR_MAPPING_BRANCH.MARKFORDELETION=1) AND MD_INVESTOR_MAPPING_BRANCH.INVESTORSCREEN='Change Of Branch') "
                    + (tnInvestorclient == 1 ? " AND MD_INVESTOR_MAPPING_BRANCH.INVESTORCLIENTNAME_U=(SELECT INVESTORCLIENTNAME_U FROM acno WHERE ACNO.ACCAT=10 AND ACNO.acctno=MD_INVESTOR_MAPPING_BRANCH.ACCTNO AND ROWNUM=1) "
                    : " AND MD_INVESTOR_MAPPING_BRANCH.INVESTORCODE_U=(SELECT INVESTORCODE_U FROM acno WHERE ACNO.ACCAT=10 AND ACNO.acctno=MD_INVESTOR_MAPPING_BRANCH.ACCTNO AND ROWNUM=1) ")
                    + (tlPriderenfile == true ? " AND MD_INVESTOR_MAPPING_BRANCH.ARC1SUBRCD=ROOTBRANCH.ROOTBRANCH " : " AND MD_INVESTOR_MAPPING_BRANCH.ARC1SUBRCD<> ROOTBRANCH.ROOTBRANCH ");

                // All three parts select the same five columns in the same order, as UNION
                // requires; LOGDATETIME comes back as text on a 12-hour clock.
                sSql = sSql + " SELECT MD_INVESTOR_MAPPING_BRANCH.ARC1SUBRCD,MD_INVESTOR_MAPPING_BRANCH.ACCTNO ";
                sSql = sSql + " ,MD_INVESTOR_MAPPING_BRANCH.INVESTORCODE ,MD_INVESTOR_MAPPING_BRANCH.INVESTORNAME,";
                sSql = sSql + " TO_CHAR(MD_INVESTOR_MAPPING_BRANCH.LOGDATETIME,'dd-mon-yyyy HH12:MI:SS') AS LOGDATETIME ";

                sSql = sSql + " FROM MD_INVESTOR_MAPPING_BRANCH, ROOTBRANCH WHERE";
                // With no firm filter the firm number is bound as :FIRMNUMBER. Otherwise the
                // caller's text is appended after the column with every "SQL" removed, so "SQL IN
                // (1,2)" yields "FIRMNUMBER IN (1,2)".
                if (string.IsNullOrEmpty(tcFirmfilter)) {
                    sSql = sSql + " MD_INVESTOR_MAPPING_BRANCH.FIRMNUMBER = :FIRMNUMBER ";
                }
                else {
                    sSql = sSql + " MD_INVESTOR_MAPPING_BRANCH.FIRMNUMBER " + tcFirmfilter.Replace(@"SQL", @"") + " ";
                }

                // TRUNC drops the time of logged rows and only the date part of tdStartdate and
                // tdEnddate is used, so the range is inclusive by whole days: an end date at any
                // hour still includes every row logged that day.
                sSql = sSql + " AND TRUNC(MD_INVESTOR_MAPPING_BRANCH.LOGDATETIME) >= TO_DATE('" + tdStartdate.ToString(@"MM/dd/yyyy") + "','mm/dd/yyyy') ";
                sSql = sSql + " AND TRUNC(MD_INVESTOR_MAPPING_BRANCH.LOGDATETIME) <=  TO_DATE('" + tdEnddate.ToString(@"MM/dd/yyyy") + "','mm/dd/yyyy') ";
                sSql = sSql + sPartfilter;

                // UNION, unlike UNION ALL, removes duplicate rows, so a change found in both the
                // live and history tables, or repeated across several ROOTBRANCH rows, is returned
                // once.
                sSql = sSql + " UNION";


                sSql = sSql + " SELECT MD_INVESTOR_MAPPING_BRANCH.ARC1SUBRCD,MD_INVESTOR_MAPPING_BRANCH.ACCTNO ";
                sSql = sSql + " ,MD_INVESTOR_MAPPING_BRANCH.INVESTORCODE ,MD_INVESTOR_MAPPING_BRANCH.INVESTORNAME,";
                sSql = sSql + " TO_CHAR(MD_INVESTOR_MAPPING_BRANCH.LOGDATETIME,'dd-mon-yyyy HH12:MI:SS') AS LOGDATETIME ";

                // The history table takes the live table's name as its alias so the shared
                // sPartfilter column references resolve unchanged.
                sSql = sSql + " FROM MD_INVESTOR_MAPPING_BRANCH_HIST MD_INVESTOR_MAPPING_BRANCH, ROOTBRANCH WHERE";
                if (string.IsNullOrEmpty(tcFirmfilter)) {
                    sSql = sSql + " MD_INVESTOR_MAPPING_BRANCH.FIRMNUMBER = :FIRMNUMBER ";
                }
                else {
                    sSql = sSql + " MD_INVESTOR_MAPPING_BRANCH.FIRMNUMBER " + tcFirmfilter.Replace(@"SQL", @"") + " ";
                }

                sSql = sSql + " AND TRUNC(MD_INVESTOR_MAPPING_BRANCH.LOGDATETIME) >= TO_DATE('" + tdStartdate.ToString(@"MM/dd/yyyy") + "','mm/dd/yyyy') ";
                sSql = sSql + " AND TRUNC(MD_INVESTOR_MAPPING_BRANCH.LOGDATETIME) <=  TO_DATE('" + tdEnddate.ToString(@"MM/dd/yyyy") + "','mm/dd/yyyy') ";
                sSql = sSql + sPartfilter;


                // The third part reads the live table again with its filters written inline; its
                // GROUP BY applies to it alone, while the ORDER BY below sorts the whole union.
                sSql = sSql + " UNION";

                sSql = sSql + " SELECT MD_INVESTOR_MAPPING_BRANCH.ARC1SUBRCD,MD_INVESTOR_MAPPING_BRANCH.ACCTNO ";
                sSql = sSql + " ,MD_INVESTOR_MAPPING_BRANCH.INVESTORCODE ,MD_INVESTOR_MAPPING_BRANCH.INVESTORNAME,";
                sSql = sSql + " TO_CHAR(MD_INVESTOR_MAPPING_BRANCH.LOGDATETIME,'dd-mon-yyyy HH12:MI:SS') AS LOGDATETIME ";

                sSql = sSql + " FROM MD_INVESTOR_MAPPING_BRANCH, ROOTBRANCH WHERE";
                if (string.IsNullOrEmpty(tcFirmfilter)) {
                    sSql = sSql + " MD_INVESTOR_MAPPING_BRANCH.FIRMNUMBER = :FIRMNUMBER ";
                }
                else {
                    sSql = sSql + " MD_INVESTOR_MAPPING_BRANCH.FIRMNUMBER " + tcFirmfilter.Replace(@"SQL", @"") + " ";
                }

                sSql = sSql + " AND TRUNC(MD_INVESTOR_MAPPING_BRANCH.LOGDATETIME) >= TO_DATE('" + tdStartdate.ToString(@"MM/dd/yyyy") + "','mm/dd/yyyy') ";
                sSql = sSql + " AND TRUNC(MD_INVESTOR_MAPPING_BRANCH.LOGDATETIME) <=  TO_DATE('" + tdEnddate.ToString(@"MM/dd/yyyy") + "','mm/dd/yyyy') ";

                sSql = sSql + " AND ";
                sSql = sSql + " ((MD_INVESTOR_MAPPING_BRANCH.DELETED IN (0,1,2) AND  MD_INVESTOR_MAPPING_BRANCH.MARKFORDELETION=1)";

                sSql = sSql + " AND ";

                sSql = sSql + " MD_INVESTOR_MAPPING_BRANCH.INVESTORSCREEN='Change Of Branch') ";

                // Only the value 1 selects the client-name comparison; any other value compares
                // investor codes, each against the first ACNO row with ACCAT 10 for the same
                // account.
                if (tnInvestorclient == 1) {
                    sSql = sSql + " AND MD_INVESTOR_MAPPING_BRANCH.INVESTORCLIENTNAME_U=(SELECT INVESTORCLIENTNAME_U FROM acno WHERE ACNO.ACCAT=10 AND ACNO.acctno=MD_INVESTOR_MAPPING_BRANCH.ACCTNO AND ROWNUM=1) ";

                }
                else {
                    sSql = sSql + " AND MD_INVESTOR_MAPPING_BRANCH.INVESTORCODE_U=(SELECT INVESTORCODE_U FROM acno WHERE ACNO.ACCAT=10 AND ACNO.acctno=MD_INVESTOR_MAPPING_BRANCH.ACCTNO AND ROWNUM=1) ";
                }


                // ROOTBRANCH is joined with no other condition, so in the false case a row passes
                // once for every root branch it differs from; the UNION collapses these copies.
                if (tlPriderenfile == true) {
                    sSql = sSql + " AND MD_INVESTOR_MAPPING_BRANCH.ARC1SUBRCD=ROOTBRANCH.ROOTBRANCH";
                }
                else {
                    sSql = sSql + " AND MD_INVESTOR_MAPPING_BRANCH.ARC1SUBRCD<> ROOTBRANCH.ROOTBRANCH";
                }

                sSql = sSql + " GROUP BY MD_INVESTOR_MAPPING_BRANCH.ARC1SUBRCD,MD_INVESTOR_MAPPING_BRANCH.ACCTNO ";
                sSql = sSql + " ,MD_INVESTOR_MAPPING_BRANCH.INVESTORCODE ,MD_INVESTOR_MAPPING_BRANCH.INVESTORNAME,MD_INVESTOR_MAPPING_BRANCH.LOGDATETIME  ";
                sSql = sSql + " ORDER BY LOGDATETIME,ARC1SUBRCD,ACCTNO ";

                OracleCommand loCommand = new OracleCommand(sSql, loLdcommon.gcConn);
                // Binding by name lets the single parameter added below fill all three :FIRMNUMBER
                // placeholders, and it is added only when those placeholders exist.
                loCommand.BindByName = true;
                if (string.IsNullOrEmpty(tcFirmfilter)) {
                    loCommand.Parameters.Add(new OracleParameter(@"FIRMNUMBER", loLdcommon.gcFirmnumber));
                }
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDatatable);

                // The file is created, or overwritten if the name exists, only after the query
                // succeeds, so a failed query leaves no file.
                loStreamwriter = new System.IO.StreamWriter(sLogFilename);
                // Only the tlPriderenfile run gets a header line; each data line holds branch
                // code, investor code, investor name and account number, trimmed, with a trailing
                // comma.
                if (tlPriderenfile == true) {
                    loStreamwriter.WriteLine(@"ROOTBRANCH,INVESTORCODE,INVESTORNAME,USERID");
                }

                long lRowcount = loDatatable.Rows.Count;
                long lProcessedrows = 0;
                for (int iProductfilecounter = 0; iProductfilecounter <= loDatatable.Rows.Count - 1; iProductfilecounter++) {
                    loStreamwriter.WriteLine(Convert.ToString(loDatatable.Rows[iProductfilecounter][@"ARC1SUBRCD"]).Trim() + @"," + Convert.ToString(loDatatable.Rows[iProductfilecounter][@"INVESTORCODE"]).Trim() + @"," + Convert.ToString(loDatatable.Rows[iProductfilecounter][@"INVESTORNAME"]).Trim() + @"," + Convert.ToString(loDatatable.Rows[iProductfilecounter][@"ACCTNO"]).Trim() + @",");
                    lProcessedrows = lProcessedrows + 1;
                }
                // The writer is closed before the statistics are read so that FileInfo.Length and
                // the last write time reflect the fully flushed file.
                if (loStreamwriter != null) {
                    loStreamwriter.Close();
                }
                if (!(loStreamwriter == null)) {
                    loStreamwriter.Dispose();
                }
                loStreamwriter = null;
                tcProductfile = sLogFilename;

                if (tlPriderenfile == true) {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, @"CTCLEXPORTPRIDEREN", sLogFilename.Trim() + "-" + tcVersionnumber.Trim(), "-", "-", 0, lRowcount, lProcessedrows
                        , new System.IO.FileInfo(sLogFilename).Length, System.IO.File.GetLastWriteTime(sLogFilename), 0, 0);
                }
                else {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, @"CTCLBRANCHINVESTORLINK", sLogFilename.Trim() + "-" + tcVersionnumber.Trim(), "-", "-", 0, lRowcount, lProcessedrows
                        , new System.IO.FileInfo(sLogFilename).Length, System.IO.File.GetLastWriteTime(sLogFilename), 0, 0);
                }

                // On success the message field carries the row count with a leading space, such as
                // " 42", for the caller to show.
                loLdcommon.gcErrormessage = @" " + loDatatable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open) {
                    loLdcommon.gcConn.Close();
                }
                DataTable loReturnTable = loDatatable;
                return loReturnTable;
            }
            catch (Exception loEx) {
                int iErrorLine1 = 0;
                // The number after ":line" is parsed into the message; it stays 0 when the trace
                // has no line information.
                if (Regex.IsMatch(loEx.StackTrace, @":line (\d+)$")) {
                    if (Regex.Match(loEx.StackTrace, @":line (\d+)$").Index > 0) {
                        iErrorLine1 = Convert.ToInt32(Regex.Match(loEx.StackTrace, @":line (\d+)$").Groups[1].Value);
                    }
                }
                loLdcommon.gcErrormessage = @"Error: " + loEx.Message + Environment.NewLine + "Method Name: " + MethodBase.GetCurrentMethod().Name + "  Error Line Number: " + iErrorLine1.ToString();
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, sSql);
                if (loLdcommon.gcConn.State == ConnectionState.Open) {
                    loLdcommon.gcConn.Close();
                }
                if (loStreamwriter != null) {
                    loStreamwriter.Close();
                }
                if (!(loStreamwriter == null)) {
                    loStreamwriter.Dispose();
                }
                loStreamwriter = null;
                DataTable loReturnTable = null;
                tcProductfile = null;
                return loReturnTable;
            }
            finally {
                // Runs after every return, including the early ones, so loLdcommon never keeps
                // this call's adapter or connection; gcConn is left null for the next caller to
                // replace.
                if (!(loLdcommon.moDataadapter == null)) {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                if (!(loLdcommon.gcConn == null)) {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }
        }
    }
}
