/*
 * Exports the rows of an Oracle query to a text file in a chosen or temporary directory and
 * returns the rows it fetched. Haircut checks the connection and process bitness, resolves the
 * output folder, picks the file name, SQL text, header and line layout by whether the exchange
 * operation matches one resource value, then writes the file and records its statistics. All of
 * its state lives on the passed ldclasslibrary: it reads gcConn, gcUserid and gcFirmnumber, keeps
 * the data adapter in moDataadapter, and reports results through gcErrormessage. The connection is
 * disposed and set to null on every exit, so each call needs a newly opened connection.
 */
using System;
using BLL;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;

using Ldcommon;

namespace zalvolin
{
    public partial class now_prideren_ctclexport : BllDisposable
    {

        /// <summary>
        /// Returns the filled table and sets tcProductfile to the written path on success; on any
        /// failure it returns null with tcProductfile null and leaves the reason in
        /// loLdcommon.gcErrormessage.
        /// </summary>
        public DataTable Haircut(
            string tcFilepath, 
            ldclasslibrary loLdcommon,
            string tcExchangeOperation,
            out string tcProductfile,
            string tcVersionnumber,
            Boolean tlPriderenfile,
            DateTime tdTransactiondate)
        {
            // Declared outside the try so the catch block can close a writer left open by a
            // failure partway through writing.
            StreamWriter srProduct = null;
            // Kept outside the try so both error handlers can pass the SQL built so far to the
            // error log; it is still empty if the failure comes before the query is built.
            string lcSql = string.Empty;

            try
            {
                // The early returns here and below still run the finally block, so the connection
                // is disposed even when no work is done.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = GetResourceValue(1);

                    tcProductfile = null;
                    return null;
                }
                // Check OS version, it should use 64-bit version
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = GetResourceValue(205);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    tcProductfile = null;
                    return null;
                }
                string lcFilepath;
                // A blank or whitespace-only path falls back to the system temp folder, which
                // Path.GetTempPath returns with a trailing separator already.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath();
                }
                else
                {
                    // The path is concatenated directly with the file name below, so it is given
                    // its own trailing separator.
                    lcFilepath = tcFilepath.Trim().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }
                // Create directory, if not exist
                if (!Directory.Exists(lcFilepath))
                {
                    try
                    {
                        Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception error)
                    {
                        if (Regex.IsMatch(error.StackTrace, GetResourceValue(326)))
                        {
                            if (Regex.Match(error.StackTrace, GetResourceValue(326)).Index > 0)
                            {
                                string lcErrorline = error.StackTrace.Substring(error.StackTrace.IndexOf(GetResourceValue(337), 0) + 6);
                            }
                        }

                        // A folder that cannot be created ends the export. The log entry passes
                        // empty firm and user fields, unlike the outer handler, which passes the
                        // current firm and user.
                        loLdcommon.gcErrormessage = GetResourceValue(350) + lcFilepath + GetResourceValue(377);
                        loLdcommon.WriteToErrorLog(GetResourceValue(408), error.StackTrace, loLdcommon.gcErrormessage, string.Empty,
                            GetResourceValue(475), lcSql);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcProductfile = null;
                        return null;
                    }
                }

                // Both branches of the flag build the same names, so the file name depends only on
                // whether the operation matches the resource value. It also contains the trimmed
                // user id and the current time formatted by a resource pattern.
                string lcFilename = string.Empty;

                if (tlPriderenfile)
                {
                    if (tcExchangeOperation.Trim() == GetResourceValue(134047))
                        lcFilename = lcFilepath + GetResourceValue(280858) + loLdcommon.gcUserid.Trim() + GetResourceValue(785) + DateTime.Now.ToString(GetResourceValue(788)) + GetResourceValue(280903);
                    else
                        lcFilename = lcFilepath + GetResourceValue(280912) + loLdcommon.gcUserid.Trim() + GetResourceValue(785) + DateTime.Now.ToString(GetResourceValue(788)) + GetResourceValue(280903);
                }
                else
                {
                    if (tcExchangeOperation.Trim() == GetResourceValue(134047))
                        lcFilename = lcFilepath + GetResourceValue(280858) + loLdcommon.gcUserid.Trim() + GetResourceValue(785) + DateTime.Now.ToString(GetResourceValue(788)) + GetResourceValue(280903);
                    else
                        lcFilename = lcFilepath + GetResourceValue(280912) + loLdcommon.gcUserid.Trim() + GetResourceValue(785) + DateTime.Now.ToString(GetResourceValue(788)) + GetResourceValue(280903);
                }

                DataTable loDatatable = new DataTable();

                // The firm number and the transaction date, formatted by a resource pattern, are
                // concatenated straight into the query text, so both must form valid SQL literals
                // when joined with the surrounding fragments.
                if (tcExchangeOperation.Trim() == GetResourceValue(134047))
                {
                    lcSql = lcSql + GetResourceValue(280957);
                    lcSql = lcSql + GetResourceValue(281056);
                    lcSql = lcSql + GetResourceValue(281155);
                    lcSql = lcSql + GetResourceValue(281260);
                    lcSql = lcSql + GetResourceValue(281361) + loLdcommon.gcFirmnumber + GetResourceValue(3837);
                    lcSql = lcSql + GetResourceValue(281456) + tdTransactiondate.ToString(GetResourceValue(581)) + GetResourceValue(170775);
                    lcSql = lcSql + GetResourceValue(281577);
                    lcSql = lcSql + GetResourceValue(281600);                    
                }
                else
                {
                    lcSql = lcSql + GetResourceValue(281675);
                    lcSql = lcSql + GetResourceValue(281768);
                    lcSql = lcSql + GetResourceValue(281825);
                    lcSql = lcSql + GetResourceValue(281898);
                    lcSql = lcSql + GetResourceValue(282005);
                    lcSql = lcSql + GetResourceValue(282096) + loLdcommon.gcFirmnumber + GetResourceValue(3837);
                    lcSql = lcSql + GetResourceValue(282167);
                    lcSql = lcSql + GetResourceValue(282252);
                    lcSql = lcSql + GetResourceValue(281577);
                    lcSql = lcSql + GetResourceValue(282353);
                }

                // The adapter is stored on the shared object rather than in a local variable so
                // the finally block can dispose it on every path.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDatatable);

                
                // Opening the writer creates the file, or overwrites it if a file with the same
                // name exists.
                srProduct = new StreamWriter(lcFilename);
                
                // The header line is chosen by the same operation test as the SQL, so it always
                // matches the columns the query returns.
                if (tcExchangeOperation.Trim() == GetResourceValue(134047))
                    srProduct.WriteLine(GetResourceValue(282406));
                else
                    srProduct.WriteLine(GetResourceValue(282439));

                // lnRowread counts the fetched rows, and lnRowwrite counts the data lines written,
                // not including the header. With 3 rows both end at 3 and the file holds 4 lines.
                long lnRowread = loDatatable.Rows.Count;
                long lnRowwrite = 0;

                // The first segment writes two trimmed columns per line and the other writes one;
                // the Prideren flag does not change the line format.
                for (int i = 0; i <= loDatatable.Rows.Count - 1; i++)
                {
                    if (tcExchangeOperation.Trim() == GetResourceValue(134047))
                    {
                        if (tlPriderenfile)
                            srProduct.WriteLine(Convert.ToString(loDatatable.Rows[i][GetResourceValue(143381)]).Trim() + GetResourceValue(5305) + Convert.ToString(loDatatable.Rows[i][GetResourceValue(143396)]).Trim() + GetResourceValue(282472));
                        else
                            srProduct.WriteLine(Convert.ToString(loDatatable.Rows[i][GetResourceValue(143381)]).Trim() + GetResourceValue(5305) + Convert.ToString(loDatatable.Rows[i][GetResourceValue(143396)]).Trim() + GetResourceValue(282472));
                    }
                    else
                    {
                        if (tlPriderenfile)
                            srProduct.WriteLine(Convert.ToString(loDatatable.Rows[i][GetResourceValue(143381)]).Trim() + GetResourceValue(282472));
                        else
                            srProduct.WriteLine(Convert.ToString(loDatatable.Rows[i][GetResourceValue(143381)]).Trim() + GetResourceValue(282472));
                    }

                    lnRowwrite++;
                }
                // The writer is closed before the statistics call so buffered text is flushed and
                // the size and last-write time read from disk reflect the complete file.
                if (srProduct != null)
                    srProduct.Close();

                // The flag only selects the resource prefix of the description passed to the
                // statistics record; the file name with the version appended, the row counts, the
                // size and the timestamp are the same in both branches.
                if (tlPriderenfile)
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now,
                        GetResourceValue(282481) + tcExchangeOperation.Trim(),
                        lcFilename.Trim() + GetResourceValue(475) + tcVersionnumber.Trim(),
                        GetResourceValue(475), GetResourceValue(475), 0, lnRowread,
                        lnRowwrite, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now,
                        GetResourceValue(282532) + tcExchangeOperation.Trim(),
                        lcFilename.Trim() + GetResourceValue(475) + tcVersionnumber.Trim(),
                        GetResourceValue(475), GetResourceValue(475), 0, lnRowread,
                        lnRowwrite, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);
                }

                tcProductfile = lcFilename;

                // gcErrormessage also carries the success message, which ends with the number of
                // rows exported.
                loLdcommon.gcErrormessage = GetResourceValue(5425) + loDatatable.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                lcSql = null;
                // The writer was already closed after the loop; disposing it again and clearing
                // the reference leaves nothing for the finally block to release.
                if (srProduct != null)
                    srProduct.Dispose();
                srProduct = null;

                return loDatatable;
            }
            catch (Exception error)
            {
                // Stays 0 when the resource pattern is not found in the stack trace or matches
                // only at its very start.
                int lnErrorline = 0;
                if (Regex.IsMatch(error.StackTrace, GetResourceValue(326)))
                {
                    if (Regex.Match(error.StackTrace, GetResourceValue(326)).Index > 0)
                    {
                        // Only the digits right after the marker are parsed, so further frames of
                        // the trace do not make the conversion throw.
                        lnErrorline = Convert.ToInt32(Regex.Match(error.StackTrace.Substring(error.StackTrace.IndexOf(GetResourceValue(337), 0) + 6), @"\d+").Value);
                    }
                }                

                // The message is built from the exception text, a newline, the current method's
                // name and the parsed line number, and the same text is sent to the error log with
                // the firm, user and SQL.
                loLdcommon.gcErrormessage = GetResourceValue(5432) + error.Message + Environment.NewLine + GetResourceValue(5479) + System.Reflection.MethodBase.GetCurrentMethod().Name + GetResourceValue(5498) + lnErrorline.ToString();
                loLdcommon.WriteToErrorLog(GetResourceValue(408), error.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber,
                    loLdcommon.gcUserid, lcSql);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // The writer may be open here if the failure happened while rows were being
                // written. Closing it keeps a partial file on disk, and tcProductfile is still
                // returned as null.
                if (srProduct != null)
                    srProduct.Close();

                if (srProduct != null)
                    srProduct.Dispose();
                srProduct = null;

                tcProductfile = null;
                return null;
            }
            finally
            {
                // Runs after every return above, including the early ones, so the adapter and
                // connection are released on every path. Setting gcConn to null means the shared
                // object has no connection until the caller assigns a new one.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
