/*
 * Reads customer rows joined to their firm records from Oracle and writes them as a
 * comma-separated text export. Each row becomes one line in a text file named with a timestamp.
 * Import statistics for the file are then recorded, and the rows are returned as a DataTable. All
 * database work goes through the caller's ldclasslibrary object. Its open connection gcConn is
 * used, the adapter is stored in moDataadapter, and gcErrormessage carries the outcome. Once the
 * try block is reached, the connection and the adapter are always disposed and set to null. The
 * caller must therefore assign a new open connection before each call.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;



namespace zalvolin {
    public partial class now_prideren_ctclexport : BllDisposable
    {
        public now_prideren_ctclexport()
        {

        }

        /// <summary>
        /// Turns a firm list such as "(12, '34')" into the values 12 and 34. One pair of outer
        /// parentheses is removed, the text is split on commas, and spaces and quote marks are
        /// trimmed from each value. An entry of only spaces, as in "1, ,2", is kept and becomes an
        /// empty string.
        /// </summary>
        private static string[] SplitFirmfilter(string tcFirmfilter)
        {
            string lcList = tcFirmfilter.Trim();
            if (lcList.StartsWith("(") && lcList.EndsWith(")"))
            {
                lcList = lcList.Substring(1, lcList.Length - 2);
            }
            string[] laValues = lcList.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int lnValue = 0; lnValue < laValues.Length; lnValue++)
            {
                laValues[lnValue] = laValues[lnValue].Trim().Trim('"', '\'');
            }
            return laValues;
        }

        /// <summary>
        /// Returns the filled DataTable and sets tcProductfile to the written file path. On any
        /// failure it returns null, sets tcProductfile to null and puts the reason in
        /// loLdcommon.gcErrormessage. The date range is applied only when tnTimeselection is 1, and
        /// tlPriderenfile chooses both the row filter and the line layout.
        /// </summary>
        public DataTable Productenabled(string tcFilepath, ldclasslibrary loLdcommon,
                          int tnEntireclient, string tcClientlike, int tnOnlyactiveclient, string tcFirmfilter,
                          out string tcProductfile, string tcVersionnumber, bool tlPriderenfile, int tnTimeselection,
                          DateTime tdStartdate, DateTime tdEnddate, int tnIgnoreprovider, int tnUserdefined1)
        {

            // This return happens before the try block, so the finally cleanup does not run and
            // the connection is neither closed nor disposed.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Database connection is not open";
                tcProductfile = null;
                return null;
            }

            // A 32-bit process on a 64-bit system is refused. The connection is closed here but
            // not disposed, because this return is also outside the try block.
            if (Environment.Is64BitOperatingSystem)
            {//Checks if the current Operating System is an x64 version
                if (!Environment.Is64BitProcess)
                { //Checks if the current .exe is running on an x64 version(Any CPU or x64)

                    loLdcommon.gcErrormessage = "App must be built in Any CPU configuration or x64 configuration when running on 64 bit operating system";

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    { loLdcommon.gcConn.Close(); }

                    tcProductfile = null;
                    return null;
                }
            }


            StreamWriter loTxtwriter = null;
            string lcQuery = string.Empty;
            string lcFilepath;
            string lcTimefilter;
            string lcFilename;
            DataTable loDatatable;
            long lnTotalrows, lnTotalrecords;
            string[] laFirmfilter = null;

            try
            {
                // A blank path, including one of only spaces, falls back to the user's temp
                // folder.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }

                // This return is inside the try block, so the finally block still disposes the
                // adapter and the connection.
                if (!System.IO.Directory.Exists(lcFilepath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception loFileError)
                    {
                        string lcErrorlinenumber = string.Empty;
                        if (Regex.IsMatch(loFileError.StackTrace.ToString(), @":line\s([0-9]+)$"))
                        {
                            if (Regex.Match(loFileError.StackTrace.ToString(), @":line\s([0-9]+)$").Index > 0)
                            {
                                lcErrorlinenumber = Convert.ToString((loFileError.StackTrace.Substring(loFileError.StackTrace.IndexOf(":line", 0) + 6)));
                            }
                        }
                        loLdcommon.gcErrormessage = "File path " + lcFilepath + " does not exist and is not allowed to be created at the sender's machine ";
                        loLdcommon.WriteToErrorLog("Errors", loFileError.StackTrace.ToString(), loLdcommon.gcErrormessage, "", "_", string.Empty);

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        { loLdcommon.gcConn.Close(); }

                        tcProductfile = null;
                        return null;
                    }
                }


                lcTimefilter = string.Empty;
                if (tnTimeselection == 1)
                {
                    // The start date is inclusive. Adding 1 to the end date makes the whole end
                    // day count: an end date of the 7th admits check dates up to, but not
                    // including, midnight starting the 8th.
                    lcTimefilter = " and lccdscheckdate >= " + "to_date('" + tdStartdate.ToString("MM/dd/yyyy") + "','mm/dd/yyyy')";
                    lcTimefilter = lcTimefilter + " and lccdscheckdate < " + "to_date('" + tdEnddate.ToString("MM/dd/yyyy") + "','mm/dd/yyyy') + 1 ";
                }


                lcFilename = string.Empty;

                if (tlPriderenfile)
                {
                    // The file name carries the user id and a second-resolution stamp, e.g. user
                    // AB at 14:05:09 on 3 Feb 2025 gives AB_250203140509.txt. The Prideren or
                    // Oecs_export subfolder is created just before the file is opened.
                    lcFilename = lcFilepath + @"\Prideren\" + loLdcommon.gcUserid.Trim() + "_" + System.DateTime.Now.ToString("yyMMddHHmmss") + ".txt";
                }
                else
                {
                    lcFilename = lcFilepath + @"\Oecs_export\" + loLdcommon.gcUserid.Trim() + "_" + System.DateTime.Now.ToString("yyMMddHHmmss") + ".txt";
                }

                loDatatable = new DataTable();

                // DISTINCT applies to every selected column, so two rows count as duplicates only
                // if all of them match. Of these columns, only tid and exporttradeid are read when
                // writing the file.
                lcQuery += @"Select distinct lffirm.llactive          as firmactive, "; //0
                lcQuery += "lccdscheckdate as dscheckdate, ";//1
                lcQuery += "lccdsclient1 as dsclient, "; //2
                lcQuery += "lccdsstatus as dsstatus, "; //3
                lcQuery += "lccustomerid  as exporttradeid, "; //4
                lcQuery += "'Y' as igroup, "; //5
                lcQuery += "lccdsclient1  as introducingbroker, "; //6
                lcQuery += "lccdslocation as localid, "; //7
                lcQuery += "lccdslocation as localcurrency, "; //8
                lcQuery += "lccdslocation as localfedid, ";//9  
                lcQuery += "lccdslocation as localrefid, "; //10
                lcQuery += "lccdslocation as localtid, "; //11

                // A nonzero tnUserdefined1 puts a constant quoted value into localuser for every
                // row, for example 5 gives '5'. Otherwise the CASE below classifies each row.
                if (tnUserdefined1 != 0)
                {
                    lcQuery += "'" + tnUserdefined1.ToString() + "' as localuser, ";
                }
                else
                {
                    // The first matching WHEN wins. A type '02' subtype 'sv' row for client '185'
                    // therefore gets STCM, and every other type '02' 'sv' row gets SPCM.
                    lcQuery += "Case ";
                    lcQuery += "when lccdstype = '01' and  lccdssubtype = 'sb' Then 'STUDENT' ";
                    lcQuery += "when lccdstype = '02' and  lccdssubtype = 'sv' and lccdsclient1 = '185' Then 'STCM' ";
                    lcQuery += "when lccdstype = '02' and  lccdssubtype = 'sv'  Then 'SPCM' ";
                    lcQuery += "when lccdstype = '03' and  lccdssubtype = '1' Then 'FCM' ";
                    lcQuery += "when lccdstype = '03' and  lffirm.ldsectypeid in (6) Then 'GIVE-UP' ";
                    lcQuery += "when lccdstype = '04' And lccusalaccount ='Y' Then 'INSTITUTIONAL' ";
                    lcQuery += "else 'RETAIL' ";
                    lcQuery += "END ";
                    lcQuery += " as localuser, ";
                }

                lcQuery += "lccdsclient1 as omsaccountid, "; //13
                lcQuery += "'NOW' as omssenderid, "; //14
                lcQuery += "'NOW_CTCL_TRD' as producttype, "; //15
                lcQuery += "lccdsclient1 as tid "; //16
                lcQuery += "from apcustomerinformation, lffirm ";
                lcQuery += "Where lccdsdqdata = 9 ";
                lcQuery += "AND lccdscustomerno = lffirm.llfirmid ";
                lcQuery += "AND lffirm.llaccountgrp in ( ";
                lcQuery += "'RETAIL', 'INSTITUTIONAL', 'STUDENT','GIVE-UP', ";
                lcQuery += "'SPCM', 'STCM', 'FCM', 'SPONSORSHIP') ";
                lcQuery += "AND lccdsstatus = '1' ";
                lcQuery += "AND lccustomerid > '0000' ";

                // With no firm filter, only the caller's own gcFirmnumber is selected. Otherwise
                // each listed firm gets its own bind variable, so "(12,34)" produces "in (:firm0,
                // :firm1)".
                if (tcFirmfilter == string.Empty)
                {
                    lcQuery += " AND lffirm.llfirmid = " + loLdcommon.gcFirmnumber + " ";
                }
                else
                {
                    laFirmfilter = SplitFirmfilter(tcFirmfilter);
                    string lcFirmparams = string.Empty;
                    for (int lnFirm = 0; lnFirm < laFirmfilter.Length; lnFirm++)
                    {
                        lcFirmparams += (lnFirm > 0 ? ", " : "") + ":firm" + lnFirm.ToString();
                    }
                    lcQuery += " AND lffirm.llfirmid in (" + lcFirmparams + ") ";
                }

                if (tnOnlyactiveclient == 1)
                {
                    lcQuery += " AND lffirm.llactive = 'Y' ";
                };

                // This drops rows whose group and type, joined together, equal
                // '0100RETAILSTUDENT'.
                lcQuery += @"AND lffirm.llaccountgrp || lffirm.llaccounttype <> '0100RETAILSTUDENT' ";
                lcQuery += @" AND lffirm.llaccountgrp <> 'STCM' ";
                lcQuery += @" AND lccusalaccount <> 'Y' ";
                // Like the test above, this holds only when tnOnlyactiveclient is 1.
                lcQuery += tnOnlyactiveclient == 1 ? "AND lffirm.llactive = 'Y' " : "";

                lcQuery += lcTimefilter;
                lcQuery += "and upper(lccdscountrycode) = 'US' ";

                // When tnEntireclient is 0, clients are matched with LIKE against tcClientlike.
                // Any wildcards, as in "12%", must come from the caller.
                if (tnEntireclient == 0)
                {
                    lcQuery += " AND lccdsclient1 like :clientlike ";
                }

                // An Prideren file takes only firms flagged llprideren. Otherwise firms with a
                // provider set are left out unless tnIgnoreprovider is nonzero.
                if (tlPriderenfile)
                {
                    lcQuery += " AND lffirm.llprideren = 'Y' ";
                }
                else if (tnIgnoreprovider == 0)
                {
                    lcQuery += " AND lffirm.llprovider is null ";
                }

                // The Oracle managed provider binds parameters by position by default. The :firm
                // parameters are therefore added before :clientlike, matching the order in which
                // the placeholders appear in the query text.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                if (laFirmfilter != null)
                {
                    for (int lnFirm = 0; lnFirm < laFirmfilter.Length; lnFirm++)
                    {
                        loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firm" + lnFirm.ToString(), laFirmfilter[lnFirm]));
                    }
                }
                if (tnEntireclient == 0)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("clientlike", tcClientlike));
                }
                loLdcommon.moDataadapter.Fill(loDatatable);

                // This creates the Prideren or Oecs_export subfolder and does nothing if the
                // folder already exists.
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(lcFilename));
                // An existing file with the same name is overwritten.
                loTxtwriter = new StreamWriter(lcFilename);


                // Both counts are reported to the statistics call. They are equal once the loop
                // has finished.
                lnTotalrecords = loDatatable.Rows.Count;
                lnTotalrows = 0;

                for (int lnLoop = 0; lnLoop <= loDatatable.Rows.Count - 1; lnLoop++)
                {

                    if (tlPriderenfile)
                    {
                        // The Prideren layout is "tid,exporttradeid"; the other layout repeats tid,
                        // as "tid,tid,exporttradeid".
                        loTxtwriter.WriteLine(Convert.ToString(loDatatable.Rows[lnLoop]["tid"]).Trim() + @"," +
                                               Convert.ToString(loDatatable.Rows[lnLoop]["exporttradeid"])); ;
                    }
                    else
                    {
                        loTxtwriter.WriteLine(Convert.ToString(loDatatable.Rows[lnLoop]["tid"]).Trim() + @"," +
                                               Convert.ToString(loDatatable.Rows[lnLoop]["tid"]).Trim() + @"," +
                                               Convert.ToString(loDatatable.Rows[lnLoop]["exporttradeid"])); ;

                    }

                    lnTotalrows++;


                }

                // The writer is closed before FileInfo reads the length, so buffered text is
                // flushed and the recorded size matches the file on disk.
                if (loTxtwriter != null) { loTxtwriter.Close(); }

                if (tlPriderenfile)
                {
                    // The file is recorded under the name "finalPrideren", with the version number
                    // appended to the path after an underscore. The row counts, byte size and last
                    // write time are passed along with it.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "finalPrideren",
                                       lcFilename.Trim() + "_" + tcVersionnumber.Trim(),
                                       "_", "_", 0, lnTotalrecords, lnTotalrows,
                                       new System.IO.FileInfo(lcFilename).Length, System.IO.File.GetLastWriteTime(lcFilename), 0, 0);
                }
                else
                {
                    // The other layout is recorded under the name "changeOnlyPrideren" but
                    // otherwise passes the same arguments.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "changeOnlyPrideren",
                                       lcFilename.Trim() + "_" + tcVersionnumber.Trim(),
                                       "_", "_", 0, lnTotalrecords, lnTotalrows,
                                       new System.IO.FileInfo(lcFilename).Length, System.IO.File.GetLastWriteTime(lcFilename), 0, 0);
                }

                tcProductfile = lcFilename;
                // On success gcErrormessage holds the row count rather than an error, so callers
                // cannot treat a non-empty message as a failure.
                loLdcommon.gcErrormessage = " Number of rows =" + loDatatable.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                { loLdcommon.gcConn.Close(); }

                lcQuery = null;


                if (loTxtwriter != null)
                {
                    loTxtwriter.Dispose();
                }

                loTxtwriter = null;
                return loDatatable;
            }
            catch (Exception loError)
            {
                int lnErrorlinenumber = 0;
                // The pattern is anchored with $, so a line number is extracted only when the
                // stack trace ends with a frame that carries line information.
                if (Regex.IsMatch(loError.StackTrace.ToString(), @":line\s([0-9]+)$"))
                {
                    // Index > 0 requires the match to start after the first character. If no line
                    // number is found, the message reports ErrorLine 0.
                    if (Regex.Match(loError.StackTrace.ToString(), @":line\s([0-9]+)$").Index > 0)
                    {
                        // Only the digits after the first ":line " are parsed, so a trace with
                        // several frames still gives the innermost line.
                        lnErrorlinenumber = Convert.ToInt32(Regex.Match(loError.StackTrace.ToString(), @":line\s([0-9]+)").Groups[1].Value);
                    }
                }
                loLdcommon.gcErrormessage = "Error: " + loError.Message + Environment.NewLine +
                                            "In: " + MethodInfo.GetCurrentMethod().Name + " ErrorLine: " + lnErrorlinenumber;

                // The error log receives the firm, the user and the query text built so far. This
                // helps when the failure came from the generated SQL.
                loLdcommon.WriteToErrorLog("Errors", loError.StackTrace.ToString(), loLdcommon.gcErrormessage,
                                            loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcQuery);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                { loLdcommon.gcConn.Close(); }

                // Closing here releases the file handle of a partly written export. The partial
                // file stays on disk.
                if (loTxtwriter != null) { loTxtwriter.Close(); }

                if (loTxtwriter != null)
                {
                    loTxtwriter.Dispose();
                }

                loTxtwriter = null;
                tcProductfile = null;
                return null;
            }
            finally
            {
                // This runs after the success path, after the catch and after the early return for
                // directory creation. On each of these paths it disposes the adapter and the
                // connection and sets both to null. A later call with the same loLdcommon would
                // fail at the gcConn.State check at the top unless a new connection is assigned
                // first.
                if (loLdcommon.moDataadapter != null)
                { loLdcommon.moDataadapter.Dispose(); }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            };

        }
    }

}
