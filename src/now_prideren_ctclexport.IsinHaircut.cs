/*
 * Exports ISIN haircut percentages for the current firm from an Oracle database to a
 * pipe-separated file and returns the queried rows as a DataTable. IsinHaircut checks the shared
 * connection in loLdcommon and the process bitness, prepares the folder, runs one parameterized
 * query, writes a header and one line per row, then records file statistics through loLdcommon.
 * Failure returns null and leaves a message in gcErrormessage. The finally block disposes and
 * nulls loLdcommon.gcConn on every path, so each call needs a freshly opened connection.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using BLL;
using Oracle.ManagedDataAccess.Client;

namespace zalvolin
{
    public partial class now_prideren_ctclexport: BllDisposable
    {
        /*'**************************************************************************************************
        'Procedure:      IsinHaircut
        '
        'Type:           Function
        '
        'Inputs:         tcFilepath      The location on the local hard drive for the new import
        '                                file to be created
        '                loLdcommon      The application object unique to the desktop window.
        '                                It is global in nature and so is available to all modules
        '                                in this dll
        '                tcVersionnumber Application Version Number
        '                tlPriderenfile   Processing run for selecting prideren file records
        '
        'Outputs:        Returns the extracted data table upon completion of normal processing of this function.
        '                If the processing is halted by a problem in the processing logic,
        '                unexpected data, or unexpected system or operating environment behavior,
        '                then null is returned by this function.
        '                tcProductfile   Fully qualified name of the CTCL Import File
        '
        'Calls:          nothing
        '
        '**************************************************************************************************
        */
        public System.Data.DataTable IsinHaircut(string tcFilepath, Ldcommon.ldclasslibrary loLdcommon,
                            out string tcProductfile, string tcVersionnumber, bool tlPriderenfile, DateTime tdTransactiondate)
        {
            // Declared before the try so the catch block can close a writer left open mid-write
            // and log the query text held in ls_string.
            StreamWriter loStreamwriter = null;
            String ls_string = string.Empty;
            String ls_filepath = string.Empty;
            String ls_productfile;
            System.Data.DataTable dtCtclExport;
            long lnRows;
            long lnSuccess;

            try
            {
                // Returns before any file work when the connection is closed; the finally block
                // still runs and disposes the connection.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Before exporting files, database connection must be valid.";
                    tcProductfile = null;
                    return null;
                }

                // A 32-bit process on a 64-bit system is refused with a message and no file is
                // written.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "Exporting a file from an application that is not 64 bits. If It is running as 32 bits, slower performance result.";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcProductfile = null;
                        return null;
                    }
                }

                // A blank path falls back to the temp folder; otherwise the trimmed path is kept
                // as given, and a separator is added when the file name is built.
                ls_filepath = tcFilepath.Trim();

                if (ls_filepath.Trim() == "")
                {
                    //Set the path to the temporary directory with the proper trailing slash
                    ls_filepath = Path.GetTempPath();
                }
                else
                {
                    ls_filepath = tcFilepath.Trim();
                }

                //does the directory exist?
                if (Directory.Exists(ls_filepath) == false)
                {
                    // A creation failure is logged with the folder name and ends the call with
                    // null.
                    try
                    {
                        Directory.CreateDirectory(ls_filepath);
                    }

                    catch (Exception e)
                    {
                        if (Regex.IsMatch(e.StackTrace, "(Line) ([0-9]+)"))
                        {
                            if (Regex.Match(e.StackTrace, "(Line) ([0-9]+)").Index > 0)
                            {
                                string lcLinenumber;
                                lcLinenumber = e.StackTrace.Substring(e.StackTrace.IndexOf("Line", 0) + 6);
                            }
                        }

                        loLdcommon.gcErrormessage = "The specified directory, " + ls_filepath + ", cannot be created. The Prideren Import file(s) will not be created. Contact the help desk with this Error. (Directory Creation Error(no path))";
                        loLdcommon.WriteToErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, "", "", "");

                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcProductfile = null;
                        return null;
                    }
                }

                // Both branches build the same name, so tlPriderenfile does not change it: folder,
                // separator, "CTCL_", trimmed user id and a yyyyMMdd_HHmmss timestamp with a .csv
                // extension.
                ls_productfile = string.Empty;
                if (tlPriderenfile == true)
                {
                    //Sets the specific file name associated with this process, user id, system date and time
                    ls_productfile = ls_filepath + "\\" + "CTCL_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv";
                }
                else
                {
                    //Sets the specific file name associated with this process, user id, system date and time
                    ls_productfile = ls_filepath + "\\" + "CTCL_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".csv";
                }

                dtCtclExport = new System.Data.DataTable();
                ls_string = "SELECT ISIN_CODE AS SYMBOL, ";
                // NVL turns a missing percentage into 0.
                ls_string = ls_string + "NVL(L1_Haircut_Perc, 0) AS LEVEL_1, ";
                ls_string = ls_string + "\nNVL(L2_Haircut_Perc, 0) AS LEVEL_2,  ";
                ls_string = ls_string + "\nNVL(L3_Haircut_Perc, 0) AS LEVEL_3,  ";
                // NVL wraps the whole sum, so a null in either term gives 0: L1 null with Item310
                // 5 yields LEVEL_4 = 0, while L1 10 with Item310 5 yields 15.
                ls_string = ls_string + "\nNVL((L1_Haircut_Perc + Item310), 0) AS LEVEL_4,  ";
                ls_string = ls_string + "\nNVL((L2_Haircut_Perc + Item310), 0) AS LEVEL_5,  ";
                ls_string = ls_string + "\nNVL((L3_Haircut_Perc + Item310), 0) AS LEVEL_6, ";
                ls_string = ls_string + "\nNVL(Item310, 0) AS IDIC_HAIRCUT  ";
                ls_string = ls_string + "\nFROM stock_exchange_share_market a ";
                ls_string = ls_string + "\nLEFT OUTER JOIN company b ON a.company_code=b.company_code ";
                // Rows are limited to ims_limit N or P, Ofac_Id not '0', the bound firm number and
                // securityStatus A or C, and the file follows countersymbol order.
                ls_string = ls_string + "\nWHERE a.ims_limit IN ('N','P') ";
                ls_string = ls_string + "\nAND Ofac_Id <> '0' ";
                ls_string = ls_string + "\nAND firm_number = :firmnumber ";
                ls_string = ls_string + "\nAND securityStatus IN ('A', 'C') ";
                ls_string = ls_string + "\nORDER BY countersymbol ";
                OracleCommand loCommand = new OracleCommand(ls_string, loLdcommon.gcConn);
                // The query has a single placeholder, so the one parameter fills it whether bound
                // by name or by position.
                loCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);

                loLdcommon.moDataadapter.Fill(dtCtclExport);
                // The file is opened only after the query has filled the table, so a failed query
                // leaves no file; an existing file of the same name is overwritten.
                loStreamwriter = new StreamWriter(ls_productfile);
                // Every run writes the same header; each line then holds the trimmed symbol and
                // the LEVEL_1 value joined by "|", such as "ABC|12.5". The other level columns
                // stay in the returned table only.
                loStreamwriter.WriteLine("SYMBOL|PERC");

                lnRows = dtCtclExport.Rows.Count;
                lnSuccess = 0;
                // Both branches write the same line; lnSuccess counts lines written and equals
                // lnRows when the loop ends.
                for (var r = 0; r <= dtCtclExport.Rows.Count - 1; r++)
                {
                    if (tlPriderenfile == true)
                    {
                        loStreamwriter.WriteLine(Convert.ToString(dtCtclExport.Rows[r]["SYMBOL"]).Trim() + "|" + Convert.ToString(dtCtclExport.Rows[r]["LEVEL_1"]));
                    }
                    else
                    {
                        loStreamwriter.WriteLine(Convert.ToString(dtCtclExport.Rows[r]["SYMBOL"]).Trim() + "|" + Convert.ToString(dtCtclExport.Rows[r]["LEVEL_1"]));
                    }
                    lnSuccess += 1;
                }
                // Closing first flushes the file, so the size and last write time read for the
                // statistics are final.
                if (loStreamwriter != null)
                {
                    loStreamwriter.Close();
                }

                // The statistics record uses the key "ctcl_haircut" in both branches and joins the
                // file path and version with "|".
                if (tlPriderenfile == true)
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "ctcl_haircut", ls_productfile.Trim() + "|" + tcVersionnumber.Trim(), "", "", 0, lnRows, lnSuccess, new FileInfo(ls_productfile).Length, System.IO.File.GetLastWriteTime(ls_productfile), 0, 0);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "ctcl_haircut", ls_productfile.Trim() + "|" + tcVersionnumber.Trim(), "", "", 0, lnRows, lnSuccess, new FileInfo(ls_productfile).Length, System.IO.File.GetLastWriteTime(ls_productfile), 0, 0);
                }


                tcProductfile = ls_productfile;
                // On success the message field carries the row count for the caller.
                loLdcommon.gcErrormessage = "Number of rows extraction: " + dtCtclExport.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                ls_string = null;

                if (loStreamwriter != null)
                {
                    loStreamwriter.Dispose();
                }

                loStreamwriter = null;
                return dtCtclExport;
            }
            catch (Exception e)
            {
                int il_linenbr = 0;
                // The catch tries to read a line number from the stack trace; it stays 0 when the
                // pattern does not match.
                if (Regex.IsMatch(e.StackTrace, "(Line) ([0-9]+)"))
                {
                    if (Regex.Match(e.StackTrace, "(Line) ([0-9]+)").Index > 0)
                    {
                        il_linenbr = Convert.ToInt32(e.StackTrace.Substring(e.StackTrace.IndexOf("Line", 0) + 6));
                    }
                }

                loLdcommon.gcErrormessage = "Error Description: " + e.Message + Environment.NewLine + "Procedure: " + System.Reflection.MethodBase.GetCurrentMethod().Name + ". Error Line No: " + il_linenbr.ToString();

                // The error log receives the stack trace, firm, user and the query text, which is
                // empty if the failure came before the query was built.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodInfo.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, ls_string);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // A writer still open after a failure is closed so the partial file is released.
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
                // Runs after every return, including the early ones; the adapter and connection
                // are disposed and gcConn left null, so the next export needs a new connection set
                // on loLdcommon.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }

}
