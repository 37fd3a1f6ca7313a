/*
 * Reads client participant codes from an Oracle database into a DataTable, writes them to a
 * pipe-delimited text file and returns the table. The one method first checks that the shared
 * connection on loLdcommon is open and that the process is not 32-bit on a 64-bit system. It then
 * picks an output folder and builds a parameterised query with optional time, client, firm and
 * active-account filters. It fills the table, writes one line per row in one of two layouts chosen
 * by tlPriderenfile, and records file statistics. Once the try block is entered, the finally block
 * disposes the adapter and connection held by loLdcommon and sets them to null, so a caller needs
 * a new connection for each later call.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.IO;
using Ldcommon;

namespace zalvolin{
    public partial class now_prideren_ctclexport : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table and puts the written path in tcProductfile, or returns null
        /// with a null path and a message in gcErrormessage. A null tcFilepath or tcFirmfilter
        /// throws inside the try block and so ends in the null result.
        /// </summary>
        public DataTable InvclientParticipantcode(string tcFilepath, ldclasslibrary loLdcommon, int tnEntireclient, string tcClientlike, int tnOnlyactiveclient,
            string tcFirmfilter, out string tcProductfile, string tcVersionnumber, bool tlPriderenfile, int tnTimeselection, DateTime tdStartdate, DateTime tdEnddate, int tnIgnoreProvider)
        {

            //  First check that the database connection is valid
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                // This return comes before the try block, so the finally cleanup does not run and
                // the connection object is left as it is.
                loLdcommon.gcErrormessage = zalvolin.Properties.Resources.Resource1.zalvolin_InvclientParticipantcode_000001;
                tcProductfile = null;
                return null;
            }

            //  Double check that a 32 bit process is not being run on a 64 bit operating system 
            if (Environment.Is64BitOperatingSystem == true)
            {
                if (Environment.Is64BitProcess == false)
                {
                    // Here the connection is closed but not disposed, because this return is also
                    // outside the try block.
                    loLdcommon.gcErrormessage = zalvolin.Properties.Resources.Resource1.zalvolin_InvClientContactClient_000001;
                    //  Close any open connection
                    if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                    tcProductfile = null;
                    return null;
                }
            }

            //  Declare the variables used to save the SQL query result and the stream writer
            System.IO.StreamWriter sw = null;
            // Starts empty so that the folder-creation error log records an empty query, while the
            // outer catch logs however much SQL had been built.
            String lcSql = string.Empty;
            String lcFolder;
            DataTable loCIMClientCode;
            String lcSavefilename;

            // Both counts go to setUserImportFilesstat; the loop writes every fetched row, so they
            // end equal on success.
            long lnTotalrecords = 0;
            long lnWrittenrecords = 0;

            try
            {
                //  We want some folder names, create the directory if it doesn't exist

                if (tcFilepath.Trim() == "")
                {
                    // A blank or whitespace-only path falls back to the user's temp folder.
                    lcFolder = Path.GetTempPath();
                }
                else
                {
                    lcFolder = tcFilepath.Trim();
                }


                if (System.IO.Directory.Exists(lcFolder) == false)
                {
                    try
                    {
                        // CreateDirectory also creates any missing parent folders.
                        System.IO.Directory.CreateDirectory(lcFolder);
                    }
                    catch (Exception ex)
                    {
                        String lcLineMethod = String.Empty;
                        //  Write to the SFCErrorlog table
                        if (Regex.IsMatch(ex.StackTrace, zalvolin.Properties.Resources.Resource1.ldclasslibraryGetLinenumber_000001))
                        {
                            if (Regex.Match(ex.StackTrace, zalvolin.Properties.Resources.Resource1.ldclasslibraryGetLinenumber_000001).Index > 0)
                            {
                                lcLineMethod = Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(zalvolin.Properties.Resources.Resource1.ldclasslibraryGetLinenumber_000002, 0) + 6));
                            }
                        }

                        // The message names the folder that could not be created.
                        loLdcommon.gcErrormessage = zalvolin.Properties.Resources.Resource1.ldclasslibrarycreatedir_000021 + lcFolder + zalvolin.Properties.Resources.Resource1.ldclasslibrarycreatedir_000025;

                        loLdcommon.WriteToErrorLog(zalvolin.Properties.Resources.Resource1.ldclasslibraryGetLinenumber_000004, ex.StackTrace, loLdcommon.gcErrormessage, "",
                                @"-", lcSql);

                        //  Close any open connection
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                        // This return is inside the outer try, so the finally block still disposes
                        // the adapter and connection.
                        tcProductfile = null;
                        return null;

                    }
                }

                String lcTimefilter = string.Empty;
                if (tnTimeselection == 1)
                {
                    // The start bound is inclusive and the end bound is exclusive, giving a
                    // half-open range on create_date_time.
                    lcTimefilter = " and create_date_time >= to_timestamp('" + tdStartdate.ToString("dd/MM/yyyy HH:mm:ss") + "','dd/mm/yyyy hh24:mi:ss.ff')";
                    lcTimefilter += " and create_date_time < to_timestamp('" + tdEnddate.ToString("dd/MM/yyyy HH:mm:ss") + "','dd/mm/yyyy hh24:mi:ss.ff')";
                }

                String lcFilename = String.Empty;
                if (tlPriderenfile == true)
                {
                    // The name holds only the time of day to ten-thousandths of a second, not the
                    // date. The prefix differs between the two layouts.
                    lcFilename = lcFolder + @"\CTCL_PARTCD_" + loLdcommon.gcUserid.Trim() + @"_" + DateTime.Now.ToString("HHmmssffff") + @".txt";
                }
                else
                {
                    lcFilename = lcFolder + @"\partcd_ctcl_" + loLdcommon.gcUserid.Trim() + @"_" + DateTime.Now.ToString("HHmmssffff") + @".txt";
                }

                loCIMClientCode = new DataTable();

                // A left join to nd8x010t on participant code. Combined with the "provider_id is
                // null" condition added later, it keeps only participants that have no matching
                // row there.
                String lcIgnoreprovider = "left outer join ";
                lcIgnoreprovider += "(";
                lcIgnoreprovider += "SELECT                         ";
                lcIgnoreprovider += "	idx,                        ";
                lcIgnoreprovider += "	primary_blm_no AS provider_id,";
                lcIgnoreprovider += "	valid_start_date,               ";
                lcIgnoreprovider += "	valid_end_date,            ";
                lcIgnoreprovider += "	exchange_mkt_code,      ";
                lcIgnoreprovider += "	proddt_mkt_code,      ";
                lcIgnoreprovider += "	new_primary_blm_code,      ";
                lcIgnoreprovider += "	old_primary_blm_code,      ";
                lcIgnoreprovider += "	main_use_acct_gubun,   ";
                lcIgnoreprovider += "	disabled_po_yn,  ";
                lcIgnoreprovider += "	oper_no   ";
                lcIgnoreprovider += "FROM                       ";
                lcIgnoreprovider += "	nd8x010t                ";
                lcIgnoreprovider += ") innerselect ";
                lcIgnoreprovider += "ON c.participant_code = innerselect.provider_id ";

                lcSql = "";
                // DISTINCT removes duplicate rows from the joins to nd8x010t, client and
                // scfnautosweep, because none of their columns are selected.
                lcSql += "SELECT DISTINCT ";
                lcSql += "	e.client_group_code, ";
                // A null client_group_code matches neither WHEN, so client_type comes back null.
                lcSql += "        CASE ";
                lcSql += "          WHEN (client_group_code = 0004) then 'TF' ";
                lcSql += "          WHEN (client_group_code <> 0004) then 'CF' ";
                lcSql += "        END client_type, ";
                lcSql += "	c.participant_code, ";
                // The same constant code is returned for every row.
                lcSql += "       '00030' AS primary_blm_code, ";
                lcSql += "	c.client_id, ";
                lcSql += "	e.idx, ";
                lcSql += "	e.firm_number pb_firm_number ";
                lcSql += "FROM ";
                lcSql += "	nci.cimconnectinfo a ";
                lcSql += "	INNER JOIN bond.sfbnclientparticipantcode c ";
                // Only the first seven characters of the connect-info client id are compared with
                // the participant table's client id.
                lcSql += "	ON SUBSTR (a.client_id,1,7) = c.client_id ";

                lcSql += lcIgnoreprovider;

                lcSql += " INNER JOIN bond.sfbnfirmbranch e ";
                // Only three-character firm numbers are joined to participants.
                lcSql += "	ON LENGTH (e.firm_number) = 3 ";
                lcSql += "	AND c.primary_blm_code = e.firm_number ";
                lcSql += "left outer join bond.client f	 ";
                lcSql += "on SUBSTR(a.client_id,1,7) =f.primary_firm_number ";
                lcSql += "left outer join bond.scfnautosweep g  ";
                lcSql += "on substr(a.client_id,1,7) = g.client_id ";
                lcSql += "where ";
                lcSql += " a.mainuse_gubun = '20' ";
                lcSql += " and a.agreement_status ='Y' ";

                // The provider exclusion always applies to the CTCL_PARTCD layout. For the other
                // layout it applies only when tnIgnoreProvider is 0.
                if (tlPriderenfile == true)
                {
                    lcSql += " and innerselect.provider_id is null ";
                }
                else if (tnIgnoreProvider == 0)
                {
                    lcSql += " and innerselect.provider_id is null ";
                }

                lcSql += lcTimefilter;

                if (tnEntireclient == 0)
                {
                    // tcClientlike must equal the seven-character client prefix exactly.
                    lcSql += " and SUBSTR(a.client_id,1,7) = :pclientlike";
                }

                // This is declared outside the branch so that the binding loop below reuses the
                // same split, and each index matches its placeholder name.
                String[] laFirmfilter = new String[0];
                if (tcFirmfilter == string.Empty)
                {
                    // An empty filter restricts the result to the user's own firm number.
                    lcSql += " AND e.firm_number = :pfirmnumber";
                }
                else
                {
                    laFirmfilter = tcFirmfilter.Split(',');
                    String lcFirmparams = String.Empty;
                    for (int i = 0; i < laFirmfilter.Length; i++)
                    {
                        if (i > 0) { lcFirmparams += ","; }
                        lcFirmparams += ":pfirmfilter" + i.ToString();
                    }
                    lcSql += " AND e.firm_number in (" + lcFirmparams + ")";
                }

                if (tnOnlyactiveclient == 1)
                {
                    // Because client is left-joined, this condition also drops rows with no
                    // matching client record.
                    lcSql += " and f.account_status  = 2  ";
                }

                // The adapter is stored on loLdcommon so that the finally block can dispose it.
                // BindByName makes Oracle match parameters by their names instead of by their
                // order.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                if (tnEntireclient == 0)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pclientlike", tcClientlike));
                }
                if (tcFirmfilter == string.Empty)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pfirmnumber", loLdcommon.gcFirmnumber));
                }
                else
                {
                    for (int i = 0; i < laFirmfilter.Length; i++)
                    {
                        // For the filter "A01, 'B02'" this adds pfirmfilter0 = A01 and
                        // pfirmfilter1 = B02, with spaces and single quotes trimmed, matching "in
                        // (:pfirmfilter0,:pfirmfilter1)".
                        loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("pfirmfilter" + i.ToString(), laFirmfilter[i].Trim().Trim('\'')));
                    }
                }
                loLdcommon.moDataadapter.Fill(loCIMClientCode);

                //  Open the stream writer to create the file
                sw = new StreamWriter(lcFilename);
                // The first line of the file is a fixed header taken from the resources.
                sw.WriteLine(zalvolin.Properties.Resources.Resource1.zalvolin_InvclientParticipantcode_000002);

                lnTotalrecords = loCIMClientCode.Rows.Count;
                lnWrittenrecords = 0;

                // In the CTCL_PARTCD layout, a row gives
                // client_id|participant_code|pb_firm_number|primary_blm_code||idx||client_group_code|,
                // with empty fields between the doubled pipes. The other layout puts client_type
                // in third place and has no idx. Database nulls become empty fields.
                for (int o = 0; o <= loCIMClientCode.Rows.Count - 1; o++)
                {

                    if (tlPriderenfile == true)
                    {
                        sw.WriteLine((Convert.ToString(loCIMClientCode.Rows[o]["client_id"])).Trim() + @"|" + (Convert.ToString(loCIMClientCode.Rows[o]["participant_code"])).Trim() + @"|" + (Convert.ToString(loCIMClientCode.Rows[o]["pb_firm_number"])).Trim() + @"|" + (Convert.ToString(loCIMClientCode.Rows[o]["primary_blm_code"])).Trim() + @"||" + (Convert.ToString(loCIMClientCode.Rows[o]["idx"])).Trim() + @"||" + (Convert.ToString(loCIMClientCode.Rows[o]["client_group_code"])).Trim() + @"|");
                    }
                    else
                    {
                        sw.WriteLine((Convert.ToString(loCIMClientCode.Rows[o]["client_id"])).Trim() + @"|" + (Convert.ToString(loCIMClientCode.Rows[o]["participant_code"])).Trim() + @"|" + (Convert.ToString(loCIMClientCode.Rows[o]["client_type"])).Trim() + @"|" + (Convert.ToString(loCIMClientCode.Rows[o]["primary_blm_code"])).Trim() + @"||" + (Convert.ToString(loCIMClientCode.Rows[o]["client_group_code"])).Trim() + @"|");
                    }

                    lnWrittenrecords++;
                }

                // The writer is closed before FileInfo and GetLastWriteTime read the file, so the
                // recorded size and time include all buffered lines.
                if (sw != null) { sw.Close(); }
                lcSavefilename = lcFilename;

                tcProductfile = lcSavefilename;

                if (tlPriderenfile == true)
                {
                    // The statistics entry is keyed by the layout code and records the path joined
                    // to the version number, plus the row counts, file size and last write time.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "ctclpartcd", lcSavefilename.Trim() + @"-" + tcVersionnumber.Trim(), @"-", @"-", 0,
                            lnTotalrecords, lnWrittenrecords, new System.IO.FileInfo(lcSavefilename).Length, System.IO.File.GetLastWriteTime(lcSavefilename), 0, 0);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "pctcl", lcSavefilename.Trim() + @"-" + tcVersionnumber.Trim(), @"-", @"-", 0,
                            lnTotalrecords, lnWrittenrecords, new System.IO.FileInfo(lcSavefilename).Length, System.IO.File.GetLastWriteTime(lcSavefilename), 0, 0);
                }

                // On success, gcErrormessage carries a completion text followed by the row count.
                loLdcommon.gcErrormessage = zalvolin.Properties.Resources.Resource1.zalvolin_InvclientParticipantcode_000003 + loCIMClientCode.Rows.Count.ToString();

                //  Close any open connection
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                //  Dispose of the Stream writer
                lcSql = null;
                // After Close, Dispose has no further effect, but the writer variable is cleared
                // anyway.
                sw?.Dispose();
                sw = null;

                // The table stays usable even though the connection is closed here and disposed in
                // finally.
                return loCIMClientCode;

            }
            catch (Exception ex)
            {
                // This stays 0 when the stack trace has no marker, or when the marker is at its
                // very start.
                int lnLinenumber = 0;
                //  Write to the SFCErrorlog table
                if (Regex.IsMatch(ex.StackTrace, zalvolin.Properties.Resources.Resource1.ldclasslibraryGetLinenumber_000001))
                {
                    if (Regex.Match(ex.StackTrace, zalvolin.Properties.Resources.Resource1.ldclasslibraryGetLinenumber_000001).Index > 0)
                    {
                        // Only the digits that follow the marker in the stack trace are read, so
                        // further frames after it do not make Convert throw inside this handler.
                        lnLinenumber = Convert.ToInt32(Regex.Match(ex.StackTrace.Substring(ex.StackTrace.IndexOf(zalvolin.Properties.Resources.Resource1.ldclasslibraryGetLinenumber_000002, 0) + 6), @"\d+").Value);
                    }
                }

                // The message joins the exception text, this method's name and the line number
                // that was extracted.
                loLdcommon.gcErrormessage = zalvolin.Properties.Resources.Resource1.zalvolin_InvclientParticipantcode_000004 + ex.Message + System.Environment.NewLine + zalvolin.Properties.Resources.Resource1.zalvolin_InvclientParticipantcode_000005 +
                System.Reflection.MethodBase.GetCurrentMethod().Name + zalvolin.Properties.Resources.Resource1.zalvolin_InvclientParticipantcode_000006 + lnLinenumber.ToString();

                // The log records the firm, the user and whatever SQL text had been built when the
                // failure happened.
                loLdcommon.WriteToErrorLog(zalvolin.Properties.Resources.Resource1.ldclasslibraryGetLinenumber_000004, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber,
                    loLdcommon.gcUserid, lcSql);

                //  Close any open connection
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                //  Dispose of the Stream writer
                if (sw != null) { sw.Close(); }
                // Closing releases the file handle. Any partly written file is left on disk and is
                // not reported through tcProductfile.
                sw?.Dispose();
                sw = null;

                tcProductfile = null;
                return null;

            }
            finally
            {

                //  Clean up
                loLdcommon.moDataadapter?.Dispose();
                // This runs after every return inside the try block, including success and folder
                // failure.
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                // After this, gcConn is null, and a later call that does not assign a new
                // connection fails at the first state check.
                loLdcommon.gcConn = null;

            }


        }


    }
}
