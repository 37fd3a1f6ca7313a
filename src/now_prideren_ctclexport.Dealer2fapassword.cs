using BLL;
using System;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;


namespace  zalvolin
{

    /// <summary>
    /// Summary description for now_prideren_ctclexport.
    /// </summary>

    public partial class now_prideren_ctclexport : BllDisposable
    {

        /// <summary>
        /// Export Dealer2fapassword file from the database
        /// we send dealer code, log date and their 2FA password 
        /// one file with a header line.
        /// </summary>

        public DataTable Dealer2fapassword(
                                            Ldcommon.ldclasslibrary loLdcommon,
                                            string tcFilepath,
                                            DateTime tdStartdate, // start date to argument the date range of client update 
                                            DateTime tdEnddate, // eddate to argument the date range of client update
                                            int tnOnlyactiveclient, // Selection flag, if only we take active client. provided by interface system.
                                            out string tcdealerfile, string tcVersionnumber,
                                            bool tlPriderenfile)
        {
            // declare local variables
            StreamWriter loStreamwriter = null;
            string lcSql = String.Empty;

            /* declaring local variable*/
            string lcfilename;
            string lcfilepath;
            DataTable dataTablePonds = null;
            int lnheaderrecordcnt, lndetailrecordcnt;

            try
            {
                // Without an open connection nothing is attempted. The caller gets null, a null
                // file name and the reason in gcErrormessage.
                if (loLdcommon.gcConn.State != ConnectionState.Open) // validate connection
                {
                    loLdcommon.gcErrormessage = lcMessage(1);
                    tcdealerfile = null;
                    return null;
                }

                // Check if Operating System is 64 bit.
                if (Environment.Is64BitOperatingSystem)
                {
                    // If Operating System is 64 bit, check if application is also 64 bit process.
                    if (!Environment.Is64BitProcess)
                    {
                        // On a 64-bit OS only a 64-bit process may continue. A 32-bit process is
                        // rejected and the connection is closed before returning.
                        loLdcommon.gcErrormessage = lcMessage(205);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcdealerfile = null;
                        return null;
                    }
                } // end of check if operating system is 64 bit checking 205

                // check if file path is null then take default path for export
                if (tcFilepath.Trim() == "")
                {
                    // A blank path falls back to the user's temp folder. Surrounding blanks are
                    // trimmed from a given path.
                    lcfilepath = Path.GetTempPath();
                }
                else
                {
                    lcfilepath = tcFilepath.Trim().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }

                // check if directory is exists
                if (Directory.Exists(lcfilepath) != true)
                {
                    // Any failure to create the folder ends the export with null output. The error
                    // is logged and the message names the path.
                    try
                    {
                        // create the directory, ignore directory if exists
                        Directory.CreateDirectory(lcfilepath);
                    }
                    catch (Exception ex)
                    {
                        String unhandledErrorLineNumber = String.Empty;

                        // Get the error line number
                        if (Regex.IsMatch(ex.StackTrace, lcMessage(326)))
                        {
                            if (Regex.Match(ex.StackTrace, lcMessage(326)).Index > 0)
                            {
                                unhandledErrorLineNumber = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(lcMessage(337), 0) + 6));
                            }
                        }

                        loLdcommon.gcErrormessage = lcMessage(350) + lcfilepath + lcMessage(377);

                        // write exception log.
                        loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", lcMessage(475), lcSql);

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcdealerfile = null;
                        return null;
                    }
                } // exit directory is not exists 

                // Initialize and set export file name in detail &
                // header file attribude
                lcfilename = String.Empty;
                // The name is made by plain concatenation of path, user id and current timestamp.
                // The path always ends with a separator. Each run gets its own file, so earlier
                // exports are not overwritten.
                lcfilename = lcfilepath + lcMessage(271995) + loLdcommon.gcUserid.Trim() + lcMessage(785) +
                                System.DateTime.Now.ToString(lcMessage(140898)) + lcMessage(140911);

                // Select  query to get dealer password information.
                dataTablePonds = new DataTable();
                // The query text is built up in lcSql. The catch block logs it, so a
                // failure records the SQL that was run.
                lcSql = lcMessage(272034);
                lcSql += lcMessage(272113);
                lcSql += lcMessage(272214);
                lcSql += lcMessage(272325);
                lcSql += lcMessage(272368);
                lcSql += lcMessage(272415);
                lcSql += lcMessage(272508);
                lcSql += lcMessage(272607);
                lcSql += lcMessage(272690);
                lcSql += lcMessage(272789);
                lcSql += lcMessage(272898);
                lcSql += lcMessage(273009);
                lcSql += lcMessage(84648);
                lcSql += lcMessage(273122);
                lcSql += lcMessage(273225);
                lcSql += lcMessage(84527);
                lcSql += lcMessage(273340);
                lcSql += lcMessage(273431);
                lcSql += lcMessage(273534);
                // Firm number and both dates go straight into the SQL text. The dates use the same
                // format (581) that is later written for log_dt.
                lcSql += lcMessage(273647) + loLdcommon.gcFirmnumber + lcMessage(3837);
                lcSql += lcMessage(273702) + tdStartdate.ToString(lcMessage(581)) + lcMessage(602);
                lcSql += lcMessage(273811) + tdEnddate.ToString(lcMessage(581)) + lcMessage(602);

                // add text to append omnecys 
                if (tlPriderenfile == true)
                {
                    // The file-type flag picks one of two query clauses. It also picks which
                    // statistics entry is written after export.
                    lcSql += lcMessage(135814);
                }
                else
                {
                    lcSql += lcMessage(142896);
                }

                // Only export active client or selection 1 means only active client.
                if (tnOnlyactiveclient == 1)
                {
                    // Only the value 1 restricts to active dealers. Any other value exports all
                    // dealers in the date range.
                    lcSql += lcMessage(273920);
                }

                // sort order of client code.
                lcSql += lcMessage(273977);

                // The adapter is kept on loLdcommon so the finally block can dispose it.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(dataTablePonds);

                // The header count stays 0 although a header line is written. The statistics
                // receive that 0.
                lnheaderrecordcnt = 0;
                lndetailrecordcnt = 0;


                // create file pointer (file in disk).
                loStreamwriter = new StreamWriter(lcfilename);
                // The header line is written before any rows, so an empty result still gives a
                // file with just the header.
                loStreamwriter.WriteLine(lcMessage(274030));

                for (int i = 0; i <= dataTablePonds.Rows.Count - 1; i++)
                {
                    // One line per row: dealer code, log date and password, joined by the 5305
                    // separator. A null or empty log date is written as the lcMessage(475) text
                    // instead of a formatted date.
                    loStreamwriter.WriteLine(
                        Convert.ToString(dataTablePonds.Rows[i][lcMessage(91454)]).Trim() + lcMessage(5305) +            // dealer_code
                        (String.IsNullOrEmpty(Convert.ToString(dataTablePonds.Rows[i][lcMessage(92634)])) ? lcMessage(475) : (Convert.ToDateTime(dataTablePonds.Rows[i][lcMessage(92634)])).ToString(lcMessage(581))) + lcMessage(5305) + // log_dt
                        Convert.ToString(dataTablePonds.Rows[i][lcMessage(274069)]).Trim());  // password                


                    // The detail count ends equal to the number of rows read.
                    lndetailrecordcnt++;

                } /* for loop for creating text file */


                // flush file to save in disk
                if (loStreamwriter != null) loStreamwriter.Close();

                // The out file name is set only after the file is closed. Every failure path
                // leaves it null.
                tcdealerfile = lcfilename;

                if (tlPriderenfile == true)
                {
                    // Size and write time are read after closing, so all buffered text is counted.
                    // Both branches pass the same figures and differ only in the file type text.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, lcMessage(274090), lcfilename.Trim() + lcMessage(475), lcMessage(475), lcMessage(475), 0,
                                                                                 lnheaderrecordcnt,
                                                                                 lndetailrecordcnt,
                                                                                 new FileInfo(lcfilename).Length,
                                                                                 File.GetLastWriteTime(lcfilename), 0, 0);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, lcMessage(274131), lcfilename.Trim() + lcMessage(475), lcMessage(475), lcMessage(475), 0,
                                                                                 lnheaderrecordcnt,
                                                                                 lndetailrecordcnt,
                                                                                 new FileInfo(lcfilename).Length,
                                                                                 File.GetLastWriteTime(lcfilename), 0, 0);
                }

                // On success the status message carries the number of exported rows.
                loLdcommon.gcErrormessage = lcMessage(5425) + dataTablePonds.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcSql = null;

                // Close databuffer/filestream
                if (loStreamwriter != null) loStreamwriter.Close();
                loStreamwriter = null;

                return dataTablePonds;
            }
            catch (Exception ex)
            {
                // The line number is read from the digits right after the 337 marker in the stack
                // trace. It stays 0 if the trace has no match.
                Int32 unhandledErrorLineNumber = 0;

                // Get the error line number
                if (Regex.IsMatch(ex.StackTrace, lcMessage(326)))
                {
                    if (Regex.Match(ex.StackTrace, lcMessage(326)).Index > 0)
                    {
                        unhandledErrorLineNumber = Convert.ToInt32(Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(lcMessage(337), 0) + 6), @"\d+").Value);
                    }
                }

                // Pass the error line number to the error file.
                loLdcommon.gcErrormessage = lcMessage(5432) + ex.Message + Environment.NewLine +
                                            lcMessage(5479) +
                                            System.Reflection.MethodBase.GetCurrentMethod().Name + lcMessage(5498) + unhandledErrorLineNumber.ToString();


                // write exception log.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name,
                                            ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber,
                                             loLdcommon.gcUserid, lcSql);

                // The connection is closed and the writer closed and disposed here. A partly
                // written file stays on disk, but no file name is returned.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Close Streamwrite if catch exception.
                if (loStreamwriter != null) loStreamwriter.Close();
                // dispose the streamwrite
                if (loStreamwriter != null) loStreamwriter.Dispose();
                loStreamwriter = null;

                tcdealerfile = null;
                return null;
            }//end catch

            finally
            {
                // release resources hold by the database buffer
                loLdcommon.moDataadapter?.Dispose();
                // This runs after every return, including the early ones. Both adapter and
                // connection are disposed and set to null, so the caller must supply a new
                // connection for each call.
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }//end function Dealer2fapassword


    }//end class now_prideren_ctclexport



}//end namespace zalvolin
