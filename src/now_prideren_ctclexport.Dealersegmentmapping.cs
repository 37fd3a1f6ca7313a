/*
 * Exports dealer segment rows from the Oracle connection held by an ldclasslibrary object into a
 * text file and returns them as a DataTable. Dealersegmentmapping first checks the connection,
 * process bitness and version. It then builds a folder path and a timestamped file name, and
 * assembles one query from Constants fragments with optional firm and dealer-range filters. It
 * fills the table, writes one formatted line per row and records the file through
 * setUserImportFilesstat. Every failure reports through loLdcommon.gcErrormessage and returns null
 * with a null file path, and EscapeSqlLiteral doubles single quotes in caller text before it is
 * spliced into the query.
 */
using System;
using System.Reflection;
using BLL;
using System.Text.RegularExpressions;
using System.IO;
using System.Data;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace zalvolin
{
    public partial class now_prideren_ctclexport : BllDisposable
    {
        /// <summary>
        /// Returns the filled table, with the written file path in tcDealersegfile. Once the try
        /// block is entered, the finally block disposes loLdcommon.moDataadapter and
        /// loLdcommon.gcConn and sets both to null whatever the outcome, so each call uses up the
        /// connection and the caller must supply a new open one before the next call. The three
        /// checks before the try return without reaching that finally.
        /// </summary>
        public DataTable Dealersegmentmapping(ldclasslibrary loLdcommon, string tcFilepath, int tnEntireDealer, string tcStartdealercode, string tcEnddealercode, string tcVersionnumber, bool tlPriderenfile, int tnIgnorefirm, string tcFirmfilter, out string tcDealersegfile, int tnUserDealerfrontcode)
        {
            // A closed connection is reported with Constants.C1, and nothing else is touched.
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = Constants.C1;
                tcDealersegfile = null;
                return null;
            }
            if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
            {
                // if visual studio code compilation is done for AnyCPU then below error appears

                loLdcommon.gcErrormessage = Constants.C205;
                // Of the three early returns, only this one closes the connection; the version
                // check below leaves it open.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                tcDealersegfile = null;

                return null;
            }
            // Only a version equal to Constants.C122648 is accepted, and the rejected value is
            // appended to the message.
            if (!tcVersionnumber.Equals(Constants.C122648))
            {
                loLdcommon.gcErrormessage = Constants.C130636 + tcVersionnumber;
                tcDealersegfile = null;
                return null;
            }
            StreamWriter loStreamWriter = null;
            string lcQuery = string.Empty;
            try
            {
             
                string lcFilepath;
                // A blank or whitespace-only path falls back to the temp folder, whose path
                // already ends in a separator.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath();
                }
                else
                {
                    // All trailing separators are stripped before exactly one is added back, so
                    // for example /data/out// and /data/out both become /data/out/ and the file
                    // name can be appended directly.
                    lcFilepath = tcFilepath.Trim().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }
                if (!Directory.Exists(lcFilepath))
                {
                    try
                    {
                        Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception ex)
                    {
                        if (Regex.IsMatch(ex.StackTrace, Constants.C326))
                        {
                            if (Regex.Match(ex.StackTrace, Constants.C326).Index > 0)
                            {
                                string lcLinenumber = ex.StackTrace.Substring((ex.StackTrace.IndexOf(Constants.C337, 0) + 6));
                            }
                        }
                        // A folder that can't be created ends the export: the error is logged with
                        // the still-empty query, the connection is closed, and null is returned.
                        loLdcommon.gcErrormessage = Constants.C350 + lcFilepath + Constants.C377;
                        loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, String.Empty, Constants.C475, lcQuery);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcDealersegfile = null;

                        return null;
                    }
                }
                string lcDealersegfile = string.Empty;
                if (tlPriderenfile)
                {
                    // The name is built as folder, then a prefix chosen by tlPriderenfile, the
                    // trimmed user id, Constants.C785, the current time formatted with
                    // Constants.C788, and Constants.C805, so runs by the same user differ only by
                    // timestamp.
                    lcDealersegfile = lcFilepath  + Constants.C130721 + loLdcommon.gcUserid.Trim() + Constants.C785 + DateTime.Now.ToString(Constants.C788) + Constants.C805;
                }
                else
                {
                    lcDealersegfile = lcFilepath + Constants.C130776 + loLdcommon.gcUserid.Trim() + Constants.C785 + DateTime.Now.ToString(Constants.C788) + Constants.C805;
                }
                DataTable loDealersegments = new DataTable();
                // The version was already checked above, so this branch always runs and the query
                // is always executed.
                if (tcVersionnumber.Equals(Constants.C122648))
                {
                    lcQuery = Constants.C130823;
                    // tnUserDealerfrontcode picks between two alternative fragments; any value
                    // other than 1 takes Constants.C130907.
                    if(tnUserDealerfrontcode == 1)
                    {
                        lcQuery = lcQuery + Constants.C130842;

                    }
                    else
                    {
                        lcQuery = lcQuery + Constants.C130907;

                    }

                    lcQuery = lcQuery + Constants.C130970;
                    lcQuery = lcQuery + Constants.C131079;
                    lcQuery = lcQuery + Constants.C131213;
                    lcQuery = lcQuery + Constants.C131531;
                    lcQuery = lcQuery + Constants.C131646;
                    lcQuery = lcQuery + Constants.C131782;
                    lcQuery = lcQuery + Constants.C131905;
                    lcQuery = lcQuery + Constants.C132016;
                
                    // A firm filter is applied only when tnIgnorefirm is 0. The text is
                    // quote-escaped first, then Constants.C3931 is replaced by Constants.C132317,
                    // and the result is wrapped in Constants.C132266 and Constants.C4021.
                    if (tnIgnorefirm.Equals(0))
                    {
                        lcQuery = lcQuery + Constants.C132266 + EscapeSqlLiteral(tcFirmfilter).Replace(Constants.C3931, Constants.C132317) + Constants.C4021;

                    }
                    // With tnEntireDealer 0 both range bounds are appended, each escaped and
                    // closed by Constants.C3837; any other value leaves the dealer range
                    // unrestricted.
                    if (tnEntireDealer.Equals(0))
                    {
                        lcQuery = lcQuery + Constants.C122465 + EscapeSqlLiteral(tcStartdealercode) + Constants.C3837;
                        lcQuery = lcQuery + Constants.C122522 + EscapeSqlLiteral(tcEnddealercode) + Constants.C3837;

                    }
                    // The adapter is stored on loLdcommon so the finally block can dispose it.
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.Fill(loDealersegments);
                }

                // An empty result is treated as an error, and no file is created because the
                // writer is only opened after this check.
                if (loDealersegments.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = Constants.C132366;
                    tcDealersegfile = null;
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                int lnDealersegmenttotalcount = loDealersegments.Rows.Count;

                int lnDealersegmentcurrrec = 0;
                // The StreamWriter constructor overwrites any existing file with this name.
                loStreamWriter = new System.IO.StreamWriter(lcDealersegfile);
                string lcOutput = string.Empty;

                for (int row = 0; row <= loDealersegments.Rows.Count - 1; row++)
                {
                    lcOutput = Convert.ToString(loDealersegments.Rows[row][Constants.C132463]).Trim() + Constants.C5305;
                    // Column Constants.C23598 is translated: three known values are replaced by
                    // fixed text, and any other value is written as it is followed by
                    // Constants.C5305. The replacement constants are not followed by
                    // Constants.C5305, so they carry their own trailing text.
                    if ((Convert.ToString(loDealersegments.Rows[row][Constants.C23598]).Trim()).Equals(Constants.C132480))
                    {
                        lcOutput = lcOutput +Constants.C132489;
                    }
                    else if ((Convert.ToString(loDealersegments.Rows[row][Constants.C23598]).Trim()).Equals(Constants.C132502))
                    {
                        lcOutput = lcOutput + Constants.C132511;
                    }
                    else if ((Convert.ToString(loDealersegments.Rows[row][Constants.C23598]).Trim()).Equals(Constants.C132526))
                    {
                        lcOutput = lcOutput + Constants.C132535;
                    }
                    else
                    {
                        lcOutput = lcOutput + Convert.ToString(loDealersegments.Rows[row][Constants.C23598]).Trim() + Constants.C5305;
                    }
                    // Columns Constants.C23652 and Constants.C23617 are joined by
                    // Constants.C132548, then Constants.C23683 follows; every field is trimmed and
                    // ends with Constants.C5305.
                    lcOutput = lcOutput + Convert.ToString(loDealersegments.Rows[row][Constants.C23652]).Trim() + Constants.C132548 + Convert.ToString(loDealersegments.Rows[row][Constants.C23617]).Trim() + Constants.C5305 + Convert.ToString(loDealersegments.Rows[row][Constants.C23683]).Trim() + Constants.C5305;
                    loStreamWriter.WriteLine(lcOutput);
                    // Counts written lines; on success it equals lnDealersegmenttotalcount, and
                    // both are reported to setUserImportFilesstat.
                    lnDealersegmentcurrrec = lnDealersegmentcurrrec + 1;
                } 


                // The writer must be closed before FileInfo and GetLastWriteTime read the file, or
                // buffered text would be missing from the reported size.
                if (loStreamWriter != null) { loStreamWriter.Close(); }

                tcDealersegfile = lcDealersegfile;
                // tlPriderenfile selects the status constant, and the description passed joins the
                // file path and version with Constants.C475.
                if (tlPriderenfile)
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Constants.C132573, lcDealersegfile.Trim() + Constants.C475 + tcVersionnumber.Trim(), Constants.C475, Constants.C475, 0, lnDealersegmenttotalcount, lnDealersegmentcurrrec, new FileInfo(lcDealersegfile).Length, File.GetLastWriteTime(lcDealersegfile), 0, 0);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Constants.C132622, lcDealersegfile.Trim() + Constants.C475 + tcVersionnumber.Trim(), Constants.C475, Constants.C475, 0, lnDealersegmenttotalcount, lnDealersegmentcurrrec, new FileInfo(lcDealersegfile).Length, File.GetLastWriteTime(lcDealersegfile), 0, 0);
                }

                // On success gcErrormessage carries Constants.C5425 and the row count rather than
                // an error.
                loLdcommon.gcErrormessage = Constants.C5425 + loDealersegments.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcQuery = null;
                return loDealersegments;
            }

            catch (Exception ex)
            {
                // lnLinenumber stays 0 unless Constants.C326 matches the stack trace past its
                // start; in that case the first run of digits found from six characters after the
                // Constants.C337 marker is parsed.
                int lnLinenumber = 0;
                if (Regex.IsMatch(ex.StackTrace, Constants.C326))
                {
                    if (Regex.Match(ex.StackTrace, Constants.C326).Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(Regex.Match(ex.StackTrace.Substring((ex.StackTrace.IndexOf(Constants.C337, 0) + 6)), @"\d+").Value);
                    }
                }
                loLdcommon.gcErrormessage = Constants.C5432 + ex.Message + Environment.NewLine + Constants.C5479 + MethodBase.GetCurrentMethod().Name + Constants.C5498 + lnLinenumber.ToString();
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcQuery);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // A partly written file stays on disk; only the writer is closed, and the out path
                // is set to null.
                if (loStreamWriter != null)
                    loStreamWriter.Close();
                loStreamWriter?.Dispose();
                loStreamWriter = null;
                tcDealersegfile = null;
                return null;
            }
            finally
            {
                // Runs on every exit from the try block, including the returns inside it, so
                // loLdcommon never keeps an adapter or connection after this call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        private static string EscapeSqlLiteral(string tcValue)
        {
            // Doubles every single quote, so O'Neil becomes O''Neil and the value stays one
            // literal inside quotes; null is passed through as null.
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }
    }
}
