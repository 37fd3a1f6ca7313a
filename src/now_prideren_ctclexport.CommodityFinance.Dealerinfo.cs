/*
 * Exports two kinds of rows from an Oracle database to text files, one line per row, in a given
 * folder or the temp folder: product rows with a prefix value and weight flag, and dealer rows
 * with liaison details. Both methods take the same path: check the connection and process bitness,
 * resolve or create the folder, build a file name from the user id and a timestamp, add filters to
 * SQL assembled from resource fragments, fill a DataTable through the adapter field of the
 * ldclasslibrary object, write the file, then record file statistics. That object holds the shared
 * state: gcErrormessage gets the error or the row-count message, and once the try is entered the
 * finally block disposes gcConn and moDataadapter and sets both to null. Each export therefore
 * uses up the connection, and gcConn must be set to a new open connection before the next call.
 */
#region

using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using Ldcommon;
using zalvolin.Properties;
using Oracle.ManagedDataAccess.Client;

#endregion

namespace zalvolin
{
    public partial class now_prideren_ctclexport : BllDisposable
    {
        /// <summary>
        /// Returns the filled table and sets tcProductfile to the written path. On failure it
        /// returns null, sets tcProductfile to null and puts the reason in gcErrormessage.
        /// tlPriderenfile picks the file prefix, the provider clause and the statistics file code
        /// together.
        /// </summary>
        public DataTable CommodityFinance(string tcFilepath, ldclasslibrary loLdcommon, int tnEntireclient,
            string tcClientlike, int tnOnlyactiveclient, string tcFirmfilter, out string tcProductfile,
            string tcVersionnumber, bool tlPriderenfile, int tnIgnoreProvider)
        {
            // These returns come before the try, so the finally block does not run and gcConn
            // stays assigned. Only exits from inside the try dispose and clear it.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = Resources.ctclexp_007;
                tcProductfile = null;
                return null;

            }
            //CHECK FOR 64 BIT PLATFORM
            if (Environment.Is64BitOperatingSystem)
            {
                // A 32-bit process on a 64-bit OS is refused. The connection is closed here but,
                // being outside the try, not disposed or set to null.
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = Resources.ctclexp_119;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tcProductfile = null;
                    return null;
                }
            }

            StreamWriter loStreamwriter = null;

            string lcSQL = string.Empty;
            string lcFilepath;
            try
            {
                //SET DEFAULT DIRECTORY
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath(); // WINDOWS TEMP DIRECTORY
                }
                else
                {
                    // Trailing separators are collapsed to exactly one, so " C:\out\\ " becomes
                    // "C:\out\". The file name below can then be joined by plain concatenation.
                    lcFilepath = tcFilepath.Trim().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }

                // A return inside this catch still passes through the finally block, so the
                // connection is disposed on this path too.
                if (Directory.Exists(lcFilepath) == false)
                {
                    try
                    {
                        //IF DIRECTORY DOESN'T EXIST CREATE IT
                        Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception loException)
                    {
                        string lcTriggerlinenum = string.Empty;
                        if (Regex.IsMatch(loException.StackTrace, Resources.Common_020))
                        {
                            if (Regex.Match(loException.StackTrace, Resources.Common_020).Index > 0)
                            {
                                lcTriggerlinenum =
                                    Convert.ToString(loException.StackTrace.Substring(
                                        loException.StackTrace.IndexOf(Resources.Common_021, 0) + 6));
                            }
                        }

                        // The message names the folder that could not be created. The log entry
                        // uses an empty firm and Resources.User_ID02 instead of the session firm
                        // and user.
                        loLdcommon.gcErrormessage = Resources.MsgOrderFile09 + lcFilepath + Resources.Files_09;

                        loLdcommon.WriteToErrorLog(Resources.Common_175, loException.StackTrace, loLdcommon.gcErrormessage,
                            "", Resources.User_ID02, lcSQL);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcProductfile = null;
                        return null;
                    }
                }

                string lcFilename = string.Empty;
                if (tlPriderenfile)
                {
                    // The file name is built by plain concatenation; lcFilepath always ends
                    // with a separator, as given folders get one and Path.GetTempPath has one.
                    lcFilename = lcFilepath + Resources.Files_51 + loLdcommon.gcUserid.Trim() + Resources.Files_01 +
                                DateTime.Now.ToString(Resources.Common_225) + Resources.Files_05;
                }
                else
                {
                    // Two calls by the same user within one step of the Common_225 timestamp
                    // format get the same name. new StreamWriter(path) then overwrites the earlier
                    // file.
                    lcFilename = lcFilepath + Resources.Files_50 + loLdcommon.gcUserid.Trim() + Resources.Files_01 +
                                DateTime.Now.ToString(Resources.Common_225) + Resources.Files_05;
                }
                DataTable loDataTable = new DataTable();


                // The fragments are concatenated in a fixed order with no separators added here,
                // so any spacing between clauses must already be in the resource text. Moving or
                // dropping one changes the statement's structure.
                lcSQL = lcSQL + Resources.CommodityExport05;
                lcSQL = lcSQL + Resources.CommodityExport06;
                lcSQL = lcSQL + Resources.CommodityExport01;
                lcSQL = lcSQL + Resources.CommodityExport07;
                lcSQL = lcSQL + Resources.CommodityExport08;
                lcSQL = lcSQL + Resources.CommodityExport09;
                lcSQL = lcSQL + Resources.CommodityExport10;
                lcSQL = lcSQL + Resources.CommodityExport11;
                lcSQL = lcSQL + Resources.CommodityExport12;
                lcSQL = lcSQL + Resources.CommodityExport13;
                lcSQL = lcSQL + Resources.CommodityExport14;
                lcSQL = lcSQL + Resources.CommodityExport15;
                lcSQL = lcSQL + Resources.CommodityExport16;
                lcSQL = lcSQL + Resources.CommodityExport17;
                // The financial year goes into the SQL as its plain number text, between
                // CommodityExport19 and ctrlexporttransfile_04.
                lcSQL = lcSQL + Resources.CommodityExport19 + Convert.ToString(loLdcommon.gnFinancialyear) + Resources.ctrlexporttransfile_04;
                lcSQL = lcSQL + Resources.CommodityExport20;
                lcSQL = lcSQL + Resources.CommodityExport21;
                lcSQL = lcSQL + Resources.CommodityExport22;
                lcSQL = lcSQL + Resources.CommodityExport23;
                lcSQL = lcSQL + Resources.CommodityExport24;
                // The provider clause is added only for non Prideren files and only when
                // tnIgnoreProvider is 0; an Prideren file always gets clause 25 regardless of
                // tnIgnoreProvider.
                if (tlPriderenfile)
                {
                    lcSQL = lcSQL + Resources.CommodityExport25;
                }
                else
                {
                    if (tnIgnoreProvider == 0)
                    {
                        lcSQL = lcSQL + Resources.CommodityExport26;
                    }
                }

                //FIRM FILTER CHECK

                if (tcFirmfilter == string.Empty)
                {
                    // Only an exact empty string falls back to the session firm number. A null
                    // filter takes the else branch, where Replace throws, and the method ends in
                    // the catch and returns null.
                    lcSQL = lcSQL + Resources.CommodityExport27 + loLdcommon.gcFirmnumber + Resources.CommodityExport28;
                }
                else
                {
                    // Single quotes are doubled before the resource substitution, so O'Neil
                    // becomes O''Neil inside the SQL literal.
                    lcSQL = lcSQL + Resources.CommodityExport29 +
                            tcFirmfilter.Replace("'", "''").Replace(Resources.ctrlexporttransfile_09, Resources.ctrlexporttransfile_10) +
                            Resources.ctrlexporttransfile_11;
                }

                //CLIENT FILTER
                if (tnOnlyactiveclient == 1)
                {
                    // Only the value 1 adds the active-client clause. Any other value leaves
                    // clients unfiltered by status.
                    lcSQL = lcSQL + Resources.CommodityExport30;
                }

                // Any non-zero tnEntireclient exports all clients and ignores tcClientlike. With
                // 0, a null pattern is treated as an empty string.
                if (tnEntireclient == 0)
                {
                    lcSQL = lcSQL + Resources.CommodityExport31 + (tcClientlike ?? string.Empty).Replace("'", "''") + Resources.CommodityExport28;
                }


                lcSQL = lcSQL + Resources.CommodityExport04;
                lcSQL = lcSQL + Resources.CommodityExport32;
                lcSQL = lcSQL + Resources.CommodityExport33;
                lcSQL = lcSQL + Resources.CommodityExport34;
                lcSQL = lcSQL + Resources.CommodityExport35;
                lcSQL = lcSQL + Resources.CommodityExport36;
                lcSQL = lcSQL + Resources.CommodityExport03;
                lcSQL = lcSQL + Resources.CommodityExport33;
                lcSQL = lcSQL + Resources.CommodityExport37;

                // The adapter is kept on the shared object rather than in a local, so the finally
                // block can dispose it whether Fill succeeds or throws.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDataTable);

                // The writer is opened only after Fill succeeds, so a failed query leaves no new
                // file behind.
                loStreamwriter = new StreamWriter(lcFilename);

                //INITIALIZE PROGRESS VALUES
                long lnTotalrows = loDataTable.Rows.Count;
                long lnRowcount = 0;

                // Every row is written, so on success lnRowcount ends equal to lnTotalrows. Both
                // counts are passed to the statistics call.
                for (int lnRow = 0; lnRow <= loDataTable.Rows.Count - 1; lnRow++)
                {
                    // A DBNull in PRODUCT_PREFIX or PRODUCT_WEIGHT makes Convert throw
                    // InvalidCastException. The catch then returns null while the lines written so
                    // far stay in the file.
                    double lnProduct = Convert.ToDouble(loDataTable.Rows[lnRow]["PRODUCT_PREFIX"]);
                    // A fractional weight is rounded by Convert.ToInt32 before the zero test, so
                    // 0.4 counts as zero and 0.6 as weighted.
                    var lnWeighted = Convert.ToInt32(loDataTable.Rows[lnRow]["PRODUCT_WEIGHT"]);
                    string lcProduct = string.Empty;
                    // Open ranges on both sides. 0.5 gets the ctrlexporttransfile_33 prefix. -0.25
                    // gets the ctrlexporttransfile_35 prefix plus the formatted 0.25. 0, 1, 1.5
                    // and -3 are formatted as they are, sign included.
                    if ((lnProduct > 0) & (lnProduct < 1))
                    {
                        lcProduct = Resources.ctrlexporttransfile_33 + string.Format(Resources.ctrlexporttransfile_34, lnProduct);
                    }
                    else
                    {
                        if ((lnProduct < 0) & (lnProduct > -1))
                        {
                            lcProduct = Resources.ctrlexporttransfile_35 + string.Format(Resources.ctrlexporttransfile_34, Math.Abs(lnProduct));
                        }
                        else
                        {
                            lcProduct = string.Format(Resources.ctrlexporttransfile_34, lnProduct);
                        }
                    }


                    string lcWeighted = string.Empty;
                    // Any non-zero weight, negative ones included, appends CommodityExport38. A
                    // zero weight ends the line right after CommodityExport39.
                    if (lnWeighted != 0)
                    {
                        lcWeighted = Resources.CommodityExport38;
                    }

                    // Each line is the trimmed PRODUCT_ID, the Files_03 separator, the product
                    // text, CommodityExport39 and the optional weight marker.
                    loStreamwriter.WriteLine(Convert.ToString(loDataTable.Rows[lnRow]["PRODUCT_ID"]).Trim() + Resources.Files_03 +
                                        lcProduct.Trim() + Resources.CommodityExport39 + lcWeighted.Trim());


                    lnRowcount++;
                }

                // Closing flushes the buffered text. This must happen before FileInfo.Length and
                // File.GetLastWriteTime are read below, or the recorded size would miss unflushed
                // lines.
                if (loStreamwriter != null) { loStreamwriter.Close(); }

                // The out path is set only after the file is complete and closed. Every failure
                // exit sets it to null instead.
                tcProductfile = lcFilename;

                //COMMON
                if (tlPriderenfile)
                {
                    // The Prideren and plain variants differ only in the file type code recorded
                    // with the statistics.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Resources.Files_057, lcFilename.Trim() + Resources.Common_093 + tcVersionnumber.Trim(),
                        Resources.Common_093, Resources.Common_093, 0, lnTotalrows, lnRowcount, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);
                }
                else
                {
                    // Records the file type code, the file name joined to the trimmed version by
                    // Common_093, the total and written row counts, the file size and the last
                    // write time.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Resources.Files_06, lcFilename.Trim() + Resources.Common_093 + tcVersionnumber.Trim(),
                        Resources.Common_093, Resources.Common_093, 0, lnTotalrows, lnRowcount, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);
                }


                // On success gcErrormessage also holds text, a status line ending in the row
                // count. Callers must tell success from failure by the null return, not by this
                // field.
                loLdcommon.gcErrormessage = Resources.Common_202 + loDataTable.Rows.Count;
                //COMMON

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                if (loStreamwriter != null)
                {
                    loStreamwriter.Dispose();
                }
                loStreamwriter = null;

                lcSQL = null;
                return loDataTable;
            }

            catch (Exception loErr)
            {
                // lnTrigger stays 0 when the Common_020 pattern is absent or found only at the
                // very start of the trace.
                int lnTrigger = 0;
                // The line number is parsed from the digits right after the marker, so further
                // frames of the trace do not make Convert.ToInt32 throw inside this catch.
                if (Regex.IsMatch(loErr.StackTrace, Resources.Common_020))
                {
                    if (Regex.Match(loErr.StackTrace, Resources.Common_020).Index > 0)
                    {
                        lnTrigger =
                            Convert.ToInt32(Regex.Match(loErr.StackTrace.Substring(
                                loErr.StackTrace.IndexOf(Resources.Common_021, 0) + 6), @"\d+").Value);
                    }
                }

                // The message joins the exception text, the running method's name and the parsed
                // line number, taken from the exception's stack trace.
                loLdcommon.gcErrormessage = Resources.Common_151 + loErr.Message + Environment.NewLine +
                                           Resources.Common_043 + MethodInfo.GetCurrentMethod().Name + Resources.Common_066 + lnTrigger.ToString();

                //COMMON
                loLdcommon.WriteToErrorLog(Resources.Common_175, loErr.StackTrace, loLdcommon.gcErrormessage,
                    loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSQL);
                //COMMON

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Closing releases the file handle, but the partly written file stays on disk even
                // though tcProductfile is returned as null.
                if (loStreamwriter != null)
                {
                    loStreamwriter.Close();
                }

                if (loStreamwriter != null)
                {
                    loStreamwriter.Dispose();
                }

                loStreamwriter = null;
                tcProductfile = null;
                return null;

            }

            finally
            {
                // This runs after success, after the catch and after the folder-creation return.
                // In each case the caller's connection is disposed and gcConn left null.
                if (loLdcommon.moDataadapter != null) loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null) loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Writes one line per dealer row and returns the table, with tcDealerfile set to the path.
        /// Failure returns null and a null tcDealerfile. tcVersionnumber is matched against
        /// Files_170 and Files_122 to shape each line's ending.
        /// </summary>
        public DataTable Dealerinfo(ldclasslibrary loLdcommon, string tcFilepath, int tnEntireDealer,
            string tcStartdealercode, string tcEnddealercode, string tcVersionnumber, bool tlPriderenfile, int tnIgnorefirm, out string tcDealerfile, int tnUserDealerfrontcode)
        {
            // As in CommodityFinance, these exits are outside the try and leave gcConn assigned
            // and undisposed.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = Resources.ctclexp_007;
                tcDealerfile = null;
                return null;

            }

            //CHECK FOR 64 BIT PLATFORM
            if (Environment.Is64BitOperatingSystem)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = Resources.ctclexp_119;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tcDealerfile = null;
                    return null;
                }
            }

            StreamWriter loStreamwriter = null;


            string lcSQL = string.Empty;
            string lcFilepath;
            try
            {
                //SET DEFAULT DIRECTORY
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath(); // WINDOWS TEMP DIRECTORY
                }
                else
                {
                    lcFilepath = tcFilepath.Trim().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }

                if (Directory.Exists(lcFilepath) == false)
                {
                    try
                    {
                        //IF DIRECTORY DOESN'T EXIST CREATE IT
                        Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception loException)
                    {
                        string lcTriggerlinenum = string.Empty;
                        if (Regex.IsMatch(loException.StackTrace, Resources.Common_020))
                        {
                            if (Regex.Match(loException.StackTrace, Resources.Common_020).Index > 0)
                            {
                                lcTriggerlinenum =
                                    Convert.ToString(loException.StackTrace.Substring(
                                        loException.StackTrace.IndexOf(Resources.Common_021, 0) + 6));
                            }
                        }

                        loLdcommon.gcErrormessage = Resources.MsgOrderFile09 + lcFilepath + Resources.Files_09;

                        // The method's own name is passed as the first log argument here, where
                        // CommodityFinance passes Resources.Common_175.
                        loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loException.StackTrace, loLdcommon.gcErrormessage,
                            "", Resources.User_ID02, lcSQL);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcDealerfile = null;
                        return null;
                    }
                }

                string lcFilename = string.Empty;
                if (tlPriderenfile)
                {
                    // The Prideren flag only picks the file name prefix here, Files_52 or
                    // Files_53, and below the statistics code, Files_172 or Files_171.
                    lcFilename = lcFilepath + Resources.Files_52 + loLdcommon.gcUserid.Trim() + Resources.Files_01 +
                                 DateTime.Now.ToString(Resources.Common_225)
                                 + Resources.Files_05;
                }
                else
                {
                    lcFilename = lcFilepath + Resources.Files_53 + loLdcommon.gcUserid.Trim() + Resources.Files_01 +
                                 DateTime.Now.ToString(Resources.Common_225)
                                 + Resources.Files_05;
                }

                DataTable loDataTable = new DataTable();

                lcSQL = Resources.Dealerinfo01;
                // Only 1 selects the Dealerinfo02 fragment. Every other value, 0 included, gets
                // Dealerinfo03 in the same position.
                if (tnUserDealerfrontcode == 1)
                {
                    lcSQL = lcSQL + Resources.Dealerinfo02;
                }
                else
                {
                    lcSQL = lcSQL + Resources.Dealerinfo03;
                }
                lcSQL = lcSQL + Resources.Dealerinfo04;
                lcSQL = lcSQL + Resources.Dealerinfo05;
                lcSQL = lcSQL + Resources.Dealerinfo06;
                lcSQL = lcSQL + Resources.Dealerinfo07;
                // With 0 the rows are limited to the session firm. Any non-zero value exports
                // dealers of all firms.
                if (tnIgnorefirm.Equals(0) == true)
                {
                    lcSQL = lcSQL + Resources.Dealerinfo08 + loLdcommon.gcFirmnumber + Resources.CommodityExport28;
                }
                // With 0 both bounds are added, each quote-doubled and with null read as empty.
                // Any non-zero value skips both codes.
                if (tnEntireDealer.Equals(0) == true)
                {
                    lcSQL = lcSQL + Resources.dealerexport07 + (tcStartdealercode ?? string.Empty).Replace("'", "''") + Resources.CommodityExport28;
                    lcSQL = lcSQL + Resources.dealerexport08 + (tcEnddealercode ?? string.Empty).Replace("'", "''") + Resources.CommodityExport28;
                }
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQL, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDataTable);

                //INITIALIZE PROGRESS VALUES
                long lnTotalrows = loDataTable.Rows.Count;
                long lnRowcount = 0;
                // As in the product export, the file is created only after the query has filled
                // the table.
                loStreamwriter = new StreamWriter(lcFilename);

                string lcDataString = string.Empty;

                for (int lnRow = 0; lnRow <= loDataTable.Rows.Count - 1; lnRow++)
                {

                    // Convert.ToString turns DBNull into an empty string, so null columns give
                    // empty fields rather than an exception. The liaison name is written
                    // untrimmed, unlike the two fields before it.
                    lcDataString = Convert.ToString(loDataTable.Rows[lnRow]["DEALERNAME"]).Trim() + Resources.Files_03 + Convert.ToString(loDataTable.Rows[lnRow]["DEALER_LIAISON_NUMBER"]).Trim() + Resources.Files_03 + Convert.ToString(loDataTable.Rows[lnRow]["DEALER_LIAISON_NAME"]) + Resources.Files_04;
                    // Traced endings after Files_04. A version equal to Files_170 gives Files_17
                    // then Files_18. One equal to Files_122 gives Files_03 then Files_18. Any
                    // other gives Files_03, Files_18 and Files_04. The untrimmed version is
                    // compared, so surrounding spaces break a match.
                    if (tcVersionnumber.Equals(Resources.Files_170) == false)
                    {
                        lcDataString = lcDataString + Resources.Files_03;
                    }
                    else
                    {
                        lcDataString = lcDataString + Resources.Files_17;
                    }
                    lcDataString = lcDataString + Resources.Files_18;
                    if (tcVersionnumber.Equals(Resources.Files_170) == false)
                    {
                        if (tcVersionnumber.Equals(Resources.Files_122) == false)
                        {
                            lcDataString = lcDataString + Resources.Files_04;
                        }
                    }
                    loStreamwriter.WriteLine(lcDataString);

                    lnRowcount++;

                }
                // The writer is closed first so the size and write time recorded below cover the
                // whole file.
                if (loStreamwriter != null) { loStreamwriter.Close(); }



                tcDealerfile = lcFilename;

                //COMMON
                if (tlPriderenfile)
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Resources.Files_172, lcFilename.Trim() + Resources.Common_093 + tcVersionnumber.Trim(),
                        Resources.Common_093, Resources.Common_093, 0, lnTotalrows, lnRowcount, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, Resources.Files_171, lcFilename.Trim() + Resources.Common_093 + tcVersionnumber.Trim(),
                        Resources.Common_093, Resources.Common_093, 0, lnTotalrows, lnRowcount, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);
                }

                loLdcommon.gcErrormessage = Resources.Common_202 + loDataTable.Rows.Count;
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                if (loStreamwriter != null)
                {
                    loStreamwriter.Dispose();
                }
                loStreamwriter = null;
                lcSQL = null;
                return loDataTable;
            }

            catch (Exception loErr)
            {
                // The line number is parsed the same way as in CommodityFinance, with 0 kept when
                // the pattern does not match past index 0.
                int lnTrigger = 0;
                if (Regex.IsMatch(loErr.StackTrace, Resources.Common_020))
                {
                    if (Regex.Match(loErr.StackTrace, Resources.Common_020).Index > 0)
                    {
                        lnTrigger =
                            Convert.ToInt32(Regex.Match(loErr.StackTrace.Substring(
                                loErr.StackTrace.IndexOf(Resources.Common_021, 0) + 6), @"\d+").Value);
                    }
                }
                loLdcommon.gcErrormessage = Resources.Common_151 + loErr.Message + Environment.NewLine +
                                            Resources.Common_043 + MethodInfo.GetCurrentMethod().Name + Resources.Common_066 + lnTrigger.ToString();

                //COMMON
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loErr.StackTrace, loLdcommon.gcErrormessage,
                    loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSQL);
                //COMMON

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                if (loStreamwriter != null)
                {
                    loStreamwriter.Close();
                }

                if (loStreamwriter != null)
                {
                    loStreamwriter.Dispose();
                }

                loStreamwriter = null;
                tcDealerfile = null;
                return null;

            }

            finally
            {
                // This runs on every exit from the try, including success. The connection passed
                // in through loLdcommon is disposed, and gcConn needs a new open connection before
                // the next export.
                if (loLdcommon.moDataadapter != null) loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null) loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;

            }
        }
    }
}
