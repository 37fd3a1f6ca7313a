/*
 * Exports the MAILADDRESS and HYDRAKEY values of offmasterdata rows to a semicolon-separated text
 * file, and returns the queried rows as a DataTable. Nowclearassign checks the shared connection
 * on loLdcommon and the process bitness, then resolves an output folder. It builds an Oracle query
 * whose optional clauses and bound parameters follow the integer switch arguments, fills a table,
 * and walks the rows in account order to write lines. Results are reported through
 * loLdcommon.gcErrormessage and the out path, which is null on every failure. Once the try block
 * is entered, its finally block disposes loLdcommon's adapter and connection and sets both to
 * null, so each call uses up the connection it was given.
 */
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace zalvolin
{
    public partial class now_prideren_ctclexport : BLL.BllDisposable
    {
        /// <summary>
        /// Most switches add a filter when 0: tnIgnorefirm limits rows to gcFirmnumber,
        /// tnEntireclient to tcClientcode, tnEntiredate to the date range, and tnAcrossdealer to
        /// firms in the same firmentrie group. tnActiveclient works the other way, adding its
        /// filter when 1. tlPriderenfile picks between the two file name patterns.
        /// </summary>
        public System.Data.DataTable Nowclearassign(Ldcommon.ldclasslibrary loLdcommon, string tcFilepath, int tnIgnorefirm, int tnEntireclient, string tcClientcode, int tnActiveclient, int tnEntiredate, DateTime tdStartdate, DateTime tdEnddate, int tnAcrossdealer, bool tlPriderenfile, out string tcNowclexchmapp)
        {

            // This returns before the try block, so the finally cleanup does not run and gcConn is
            // left as it is.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Datenbankverbindung nicht aufgebaut";
                tcNowclexchmapp = null; return null;
            }
            // A 32-bit process on a 64-bit OS is refused: the connection is closed but not
            // disposed, and null is returned, again without reaching finally.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Weisen Sie die Datei .allocans der Systemsteuerung 'Now-Easy zuschneiden Work' zu.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tcNowclexchmapp = null; return null;
                }
            }

            StreamWriter writer = null;
            string lcSqlcmd = String.Empty;
            try
            {
                String lcFolder = "";
                // A blank path falls back to the temp folder. A null tcFilepath throws here and
                // ends in the outer catch.
                if (tcFilepath.Trim() == "")
                {
                    lcFolder = Path.GetTempPath();
                }
                else
                {
                    // Trailing platform separators are stripped and exactly one is added back, so
                    // D:\out\\ and D:\out both become D:\out\.
                    lcFolder = tcFilepath.Trim().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }
                if (!Directory.Exists(lcFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(lcFolder);
                    }
                    catch (Exception loError)
                    {
                        if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, @".*:[\w]{0,6}$"))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(loError.StackTrace, @".*:[\w]{0,6}$").Index > 0)
                            {
                                string lcStackTrace = (loError.StackTrace).Substring((loError.StackTrace).IndexOf(":", 0) + 6);
                            }
                        }
                        // A folder that can't be created ends the call with a path message, an
                        // error log entry and a closed connection. Because this return is inside
                        // the try, finally still disposes the adapter and the connection.
                        loLdcommon.gcErrormessage = "Der gewählte Pfad: " + lcFolder + " ist nicht auffindbar";
                        loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage, "", (System.Reflection.MethodInfo.GetCurrentMethod()).Name, lcSqlcmd);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcNowclexchmapp = null; return null;
                    }

                }
                string lcFilename = string.Empty;

                // The date in the name comes from the local clock, so a second run by the same
                // user on the same day targets the same file, which the StreamWriter below
                // overwrites.
                if (tlPriderenfile)
                {
                    // The folder ends with a separator by now, so the name is joined to it directly.
                    lcFilename = lcFolder + "PRIDEREN" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                }
                else
                {
                    lcFilename = lcFolder + "OI_PRIDEREN_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
                }
                DataTable dt = new DataTable();
                /* selecting all DEALER USERS*/
                lcSqlcmd = "SELECT * FROM (SELECT * ";
                lcSqlcmd += "FROM offmasterdata s ";
                // Base rows have a name starting with prideren, parameter ftp, and a value
                // containing exactly one '@'.
                lcSqlcmd += "WHERE s.name like 'prideren%' ";
                lcSqlcmd += "AND s.parameter = 'ftp' ";
                lcSqlcmd += "AND s.value LIKE '%'||'@'||'%' ";
                lcSqlcmd += "AND regexp_count (value, '@') = 1 ";

                // Each optional clause is added only for its switch value, and the parameters
                // added later must match it: :firmnumber appears when tnIgnorefirm or
                // tnAcrossdealer is 0, and :clientcode when tnEntireclient is 0.
                if (tnIgnorefirm.Equals(0))
                {
                    lcSqlcmd = lcSqlcmd + "AND firmachange_v = :firmnumber ";
                }

                if (tnEntireclient.Equals(0))
                {
                    lcSqlcmd = lcSqlcmd + "AND accnt_v = :clientcode ";
                }

                if (tnEntiredate.Equals(0))
                {
                    // Only the day part goes into the literals, so the range runs from midnight of
                    // tdStartdate up to, but not including, midnight of tdEnddate. Dates one day
                    // apart cover exactly that day, and equal dates give no rows.
                    lcSqlcmd = lcSqlcmd + "AND upd_datetime >= TO_DATE('" + tdStartdate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') ";
                    lcSqlcmd = lcSqlcmd + "AND upd_datetime < TO_DATE('" + tdEnddate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') ";
                }
                if (tnActiveclient.Equals(1))
                {
                    lcSqlcmd = lcSqlcmd + "AND active_l = 1 ";
                }

                if (tnAcrossdealer.Equals(0))
                {
                    // This keeps firms whose firmentrie matches that of the current firm, ignoring
                    // case.
                    lcSqlcmd = lcSqlcmd + "AND firmachange_v IN ";
                    lcSqlcmd = lcSqlcmd + "(SELECT firmnumber FROM firmen03  WHERE UPPER(firmentrie) ";
                    lcSqlcmd = lcSqlcmd + "IN(SELECT UPPER(firmentrie) FROM firmen03 WHERE firmnumber = :firmnumber)) ";
                }

                lcSqlcmd = lcSqlcmd + ") ";

                // The second branch uses the same filters. Its firm test nests one more firmen03
                // lookup, which selects the same firm numbers. UNION drops duplicate rows, so each
                // distinct row appears once.
                lcSqlcmd = lcSqlcmd + "UNION SELECT * FROM (SELECT * ";
                lcSqlcmd += "FROM offmasterdata s ";
                lcSqlcmd += "WHERE s.name like 'prideren%' ";
                lcSqlcmd += "AND s.parameter = 'ftp' ";
                lcSqlcmd += "AND s.value LIKE '%'||'@'||'%' ";
                lcSqlcmd += "AND regexp_count (value, '@') = 1 ";

                if (tnIgnorefirm.Equals(0))
                {
                    lcSqlcmd = lcSqlcmd + "AND firmachange_v = :firmnumber ";
                }

                if (tnEntireclient.Equals(0))
                {
                    lcSqlcmd = lcSqlcmd + "AND accnt_v = :clientcode ";
                }

                if (tnEntiredate.Equals(0))
                {
                    lcSqlcmd = lcSqlcmd + "AND upd_datetime >= TO_DATE('" + tdStartdate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') ";
                    lcSqlcmd = lcSqlcmd + "AND upd_datetime < TO_DATE('" + tdEnddate.ToString("yyyy-MM-dd") + "','YYYY-MM-DD') ";
                }
                if (tnActiveclient.Equals(1))
                {
                    lcSqlcmd = lcSqlcmd + "AND active_l = 1 ";
                }

                if (tnAcrossdealer.Equals(0))
                {
                    lcSqlcmd = lcSqlcmd + "AND firmachange_v IN ";
                    lcSqlcmd = lcSqlcmd + "(SELECT firmnumber FROM firmen03 WHERE firmnumber IN ";
                    lcSqlcmd = lcSqlcmd + "(SELECT firmnumber FROM firmen03  WHERE UPPER(firmentrie) ";
                    lcSqlcmd = lcSqlcmd + "IN(SELECT UPPER(firmentrie) FROM firmen03 WHERE firmnumber = :firmnumber))) ";
                }

                lcSqlcmd = lcSqlcmd + ") ";
                // Sorting by accnt first lets the loop below treat consecutive rows with the same
                // ACCNT as one group.
                lcSqlcmd = lcSqlcmd + "order by accnt, scode, maildate asc ";

                OracleCommand loCommand = new OracleCommand(lcSqlcmd, loLdcommon.gcConn);
                // BindByName lets the single firmnumber parameter serve every :firmnumber in both
                // branches.
                loCommand.BindByName = true;
                if (tnIgnorefirm.Equals(0) || tnAcrossdealer.Equals(0))
                {
                    loCommand.Parameters.Add("firmnumber", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber;
                }
                if (tnEntireclient.Equals(0))
                {
                    loCommand.Parameters.Add("clientcode", OracleDbType.Varchar2).Value = tcClientcode;
                }

                // The adapter is stored on loLdcommon so that the finally block can dispose it.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                /* filling an own DataSet*/
                loLdcommon.moDataadapter.Fill(dt);

                // The file is opened only after the query has filled the table, so a failing query
                // creates no file.
                writer = new StreamWriter(lcFilename);

                string lcSID = string.Empty;
                string lcCurrentHV = string.Empty;
                string lcCurrentMIG = string.Empty;
                string lcLine = string.Empty;
                /* fill EDI-based DataTable loTable ( New)*/
                for (int r = 0; r <= dt.Rows.Count - 1; r++)
                {

                    // lcSID holds the trimmed ACCNT of the previous row. When the account repeats,
                    // the lists collected so far are first written as account;HV;MIG; and then
                    // reset.
                    if (!string.IsNullOrWhiteSpace(lcSID))
                    {
                        if (lcSID.Equals((Convert.ToString(dt.Rows[r]["ACCNT"])).Trim()))
                        {
                            writer.WriteLine(lcSID + ";" + lcCurrentHV + ";" + lcCurrentMIG + ";");
                            lcCurrentHV = string.Empty;
                            lcCurrentMIG = string.Empty;
                            lcLine = string.Empty;
                        }
                    }
                    // For rows A(m1,h1), A(m2,h2), B(m3,h3): row 1 takes the else branch and
                    // writes A;m1;h1;. Row 2 writes the summary A;m1;h1; and then m2;h2;. Row 3
                    // writes B;m3;h3;. A blank ACCNT on the first row also matches the empty start
                    // value and takes this branch.
                    if (lcSID.Equals((Convert.ToString(dt.Rows[r]["ACCNT"])).Trim()))
                    {
                        if (!string.IsNullOrWhiteSpace(Convert.ToString(dt.Rows[r]["MAILADDRESS"])))
                        {
                            if (!string.IsNullOrWhiteSpace(lcCurrentHV))
                            {
                                lcCurrentHV = lcCurrentHV + "," + Convert.ToString(dt.Rows[r]["MAILADDRESS"]);
                            }
                            else lcCurrentHV = Convert.ToString(dt.Rows[r]["MAILADDRESS"]);
                        }
                        if (!string.IsNullOrWhiteSpace(Convert.ToString(dt.Rows[r]["HYDRAKEY"])))
                        {
                            if (!string.IsNullOrWhiteSpace(lcCurrentMIG))
                            {
                                lcCurrentMIG = lcCurrentMIG + "," + Convert.ToString(dt.Rows[r]["HYDRAKEY"]);
                            }
                            else lcCurrentMIG = Convert.ToString(dt.Rows[r]["HYDRAKEY"]);
                        }
                        // A nonblank repeated account has cleared lcLine just above, so lcLine
                        // holds only this row's pair. Consecutive rows with a blank account keep
                        // appending to the same line.
                        lcLine = lcLine + Convert.ToString(dt.Rows[r]["MAILADDRESS"]).Trim() + ";" + Convert.ToString(dt.Rows[r]["HYDRAKEY"]).Trim() + ";";

                    }
                    else
                    {
                        // This starts a new account line, and the HV and MIG lists start over. Trim is
                        // applied here, but the HV and MIG lists append values without trimming.
                        lcCurrentHV = string.Empty; lcCurrentMIG = string.Empty;
                        lcLine = Convert.ToString(dt.Rows[r]["ACCNT"]).Trim() + ";" + Convert.ToString(dt.Rows[r]["MAILADDRESS"]).Trim() + ";" + Convert.ToString(dt.Rows[r]["HYDRAKEY"]).Trim() + ";";

                        if (!string.IsNullOrWhiteSpace(Convert.ToString(dt.Rows[r]["MAILADDRESS"])))
                        {
                            if (!string.IsNullOrWhiteSpace(lcCurrentHV)) lcCurrentHV = lcCurrentHV + ",";
                            lcCurrentHV = lcCurrentHV + Convert.ToString(dt.Rows[r]["MAILADDRESS"]);
                        }
                        if (!string.IsNullOrWhiteSpace(Convert.ToString(dt.Rows[r]["HYDRAKEY"])))
                        {
                            if (!string.IsNullOrWhiteSpace(lcCurrentMIG))
                            {
                                lcCurrentMIG = lcCurrentMIG + "," + Convert.ToString(dt.Rows[r]["HYDRAKEY"]);
                            }
                            else lcCurrentMIG = Convert.ToString(dt.Rows[r]["HYDRAKEY"]);
                        }
                    }


                    // Every row's line contains ';', so each row writes one line here. The file
                    // therefore has one line per row plus one summary line per repeated account.
                    if (!string.IsNullOrWhiteSpace(lcLine))
                    {

                        writer.WriteLine(lcLine);
                    }

                    // Summaries are written only when a later row repeats the account, so the HV
                    // and MIG lists left after the last row are never written.
                    lcSID = (Convert.ToString(dt.Rows[r]["ACCNT"])).Trim();
                }


                if (writer != null) writer.Close();

                tcNowclexchmapp = lcFilename;
                // The count is the number of query rows, not the number of file lines.
                loLdcommon.gcErrormessage = "Datei wurde erfolgreich erstellt, Datensätze: " + dt.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcSqlcmd = null;
                if (writer != null) writer.Dispose();
                writer = null;
                return dt;
            }
            catch (Exception loError)
            {
                // ln_line stays 0 unless the stack trace ends with ':' and up to six word
                // characters. In that case it is parsed from the text that starts six characters
                // after the first ':'.
                int ln_line = 0;


                if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, @".*:[\w]{0,6}$"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loError.StackTrace, @".*:[\w]{0,6}$").Index > 0)
                    {
                        ln_line = Convert.ToInt32((loError.StackTrace).Substring((loError.StackTrace).IndexOf(":", 0) + 6));
                    }
                }
                loLdcommon.gcErrormessage = "FEHLER:" + loError.Message + Environment.NewLine + "Methode: " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Zeilennummer:" + ln_line.ToString();
                // The log gets the firm, the user and the SQL text built so far, which is empty if
                // the failure happened before the query was built.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlcmd);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // A file that was partly written before the failure stays on disk. Only the writer
                // is closed.
                if (writer != null) writer.Close();
                if (writer != null) writer.Dispose();
                writer = null;
                tcNowclexchmapp = null; return null;
            }
            finally
            {
                // This runs on every exit from the try block. gcConn is disposed and set to null
                // each time, so the caller must assign a new connection first. A call with gcConn
                // still null throws at the first State check, outside any try.
                if (loLdcommon.moDataadapter != null) loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        }
        
}
