/*
 * Exports dealer rows from an Oracle customer table, left-filled with link data, to a
 * comma-separated text file and returns the rows as a DataTable. The method checks the connection
 * and process bitness, picks or creates an output directory, runs one of three filter variants of
 * a single query, writes one line per row, then records file statistics through loLdcommon.
 * Results and errors are reported through loLdcommon.gcErrormessage and the tcDealerfile out
 * value, which is null on every failure path. Once the try block is entered, the finally block
 * disposes and clears gcConn, so each call needs a fresh connection.
 */
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using BLL;
using System.Text.RegularExpressions;

namespace zalvolin
{
    public partial class now_prideren_ctclexport : BllDisposable
    {
        public DataTable ZalvoLindealerinfo(Ldcommon.ldclasslibrary loLdcommon, string tcFilepath,
            string tcVersioncontrol, int tnIgnorefirm, string tcFirmfilter, out string tcDealerfile, Boolean tlPriderenfile, short tnIgnoreProvider)
        {
            // These early returns come before the try, so the finally block does not dispose or
            // clear gcConn here; in this first case the connection is also left as it is.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "No Open Connection";
                tcDealerfile = null;
                return (null);
            }

            // A 32-bit process on a 64-bit OS is refused, and only that case closes the connection
            // before returning.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Please run using version";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tcDealerfile = null;
                    return (null);
                }
            }

            System.IO.StreamWriter loStreamwriter = null;
            String lcSql = String.Empty;
            String lcFilepath;

            String lcFilenametxt;

            try
            {
                // A blank path falls back to the system temp folder, which ends with a separator;
                // a caller path is concatenated directly below, so it needs its own trailing
                // separator for the file to land inside it.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }

                if (!Directory.Exists(lcFilepath))
                {
                    try
                    {
                        Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception loProcessException)
                    {
                        string sError = String.Empty;
                        sError = loProcessException.StackTrace;
                        if (Regex.IsMatch(loProcessException.StackTrace, @":line"))
                        {
                            if (Regex.Match(loProcessException.StackTrace, @":line").Index > 0)
                            {
                                String sErrVal = Convert.ToString(loProcessException.StackTrace.Substring(loProcessException.StackTrace.IndexOf(@":line", 0) + 6));
                            }
                        }
                        // A directory that cannot be created stops the export with a message for
                        // the user, and the stack trace is written to the error log.
                        loLdcommon.gcErrormessage = "Creating file directory " + lcFilepath + " failed. Contact Admin to create this directory manually.";
                        loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loProcessException.StackTrace, loLdcommon.gcErrormessage, String.Empty, "sys", lcSql);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcDealerfile = null;
                        return (null);
                    }
                }

                lcFilenametxt = String.Empty;
                if (tlPriderenfile)
                {
                    // The name carries the user id and a second-resolution timestamp, so two runs
                    // by one user in the same second target the same file, and StreamWriter
                    // overwrites it.
                    lcFilenametxt = lcFilepath + @"netprideren_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyMMddHHmmss") + @".txt";
                }
                else
                {
                    lcFilenametxt = lcFilepath + @"netpriderendealertype_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyMMddHHmmss") + @".txt";
                }

                DataTable loDealertable = null;
                loDealertable = new DataTable();

                lcSql = " select cust.acct108                            dealer_cd ";
                lcSql += " , upper(cust.name)                            dealer_name ";
                lcSql += " , upper(nvl(link.alphasrt,cust.alphasrt))     dealer_shortname ";
                lcSql += " , upper(link.firmname)                        dealer_firmname ";
                // A blank terms name falls back to a readable label for known credit codes, for
                // example 'DMRW' becomes 'Appliance Dealers'; unknown codes pass through
                // unchanged, and everything is upper-cased.
                lcSql += " , upper(nvl(cust.termsname,(CASE cust.acct3189creditb when 'CSA' then 'Consumer Waterheaters' when 'SCS' then 'Service Providers' when 'DMRW' then 'Appliance Dealers' when 'DMRWSVC' then 'Appliance Service Dealers' when 'ACA' then 'Consumer' when 'DMRSP' then 'Appliance Vendors' when 'LL' then 'Local/Non-Mod Dealers' else  cust.acct3189creditb end )    )) dealer_type ";
                // Cities starting with '0' become an empty string, which Oracle treats as null.
                lcSql += " , (CASE substr(cust.a_city,1,1) when '0' then '' else cust.a_city end ) dealer_notes ";
                // Customers with no link row get the caller's firm number from the bound parameter
                // instead.
                lcSql += " , nvl(link.firmnum, :firmnum)                 dealer_firmnum ";
                lcSql += " , cust.mailto108                              dealer_status  ";
                lcSql += " , cust.faxnum                                 dealer_fax ";
                lcSql += " from stxchggs_comx link ";
                // The right join keeps every customer row; link columns are null where no link
                // matches.
                lcSql += " right join glcust_depo cust ";
                lcSql += " on cust.acct108 = link.acctnum ";
                // A null credit code is replaced by 'LL' before the test, so this condition passes
                // every joined row.
                lcSql += " where nvl(cust.acct3189creditb,'LL') is not null  ";
                if (tlPriderenfile)
                {
                    // This export keeps only customers that have a matching link row.
                    lcSql += " and link.acctnum is not null ";
                }
                else if (tnIgnoreProvider == 0)
                {
                    // Under SQL NOT IN rules, rows with a null credit code are also dropped by
                    // this filter.
                    lcSql += " and cust.acct3189creditb not in ('CSA','ACA','DMRSP','SCS','DMRWSVC') ";
                }

                OracleDataAdapter loDataadapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // A null firm number is bound as DBNull, so unlinked rows then get a null
                // dealer_firmnum.
                loDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firmnum", (object)loLdcommon.gcFirmnumber ?? DBNull.Value));
                loLdcommon.moDataadapter = loDataadapter;
                loLdcommon.moDataadapter.Fill(loDealertable);

                int lnTotalcount = loDealertable.Rows.Count;
                int lnExportcount = 0;
                // StreamWriter creates the file or overwrites an existing one.
                loStreamwriter = new StreamWriter(lcFilenametxt);
                for (int lni = 0; lni <= loDealertable.Rows.Count - 1; lni++)
                {
                    // Every branch writes the same "code,type,firmnum" line, for example
                    // "A100,APPLIANCE DEALERS,12"; DBNull values convert to empty strings, so a
                    // missing firm number gives "A100,APPLIANCE DEALERS,".
                    switch (tcVersioncontrol.Trim())
                    {
                        case "ELVOTIA":
                            loStreamwriter.WriteLine(Convert.ToString(loDealertable.Rows[lni]["dealer_cd"]).Trim() + "," + Convert.ToString(loDealertable.Rows[lni]["dealer_type"]).Trim()
                                + "," + Convert.ToString(loDealertable.Rows[lni]["dealer_firmnum"]).Trim() + @"");
                            // Each row increments this count, so it ends equal to lnTotalcount.
                            lnExportcount++;
                            break;
                        case "VALTAVIK":
                            loStreamwriter.WriteLine(Convert.ToString(loDealertable.Rows[lni]["dealer_cd"]).Trim() + "," + Convert.ToString(loDealertable.Rows[lni]["dealer_type"]).Trim()
                                + "," + Convert.ToString(loDealertable.Rows[lni]["dealer_firmnum"]).Trim() + @"");
                            lnExportcount++;
                            break;
                        default:
                            loStreamwriter.WriteLine(Convert.ToString(loDealertable.Rows[lni]["dealer_cd"]).Trim() + "," + Convert.ToString(loDealertable.Rows[lni]["dealer_type"]).Trim()
                                + "," + Convert.ToString(loDealertable.Rows[lni]["dealer_firmnum"]).Trim() + @"");
                            lnExportcount++;
                            break;
                    }
                }

                if (loStreamwriter != null)
                {
                    // The writer is closed here so the size and write time read below reflect the
                    // flushed file.
                    loStreamwriter.Close();
                }

                tcDealerfile = lcFilenametxt;

                // The statistics record is labelled with the same prefix that was used to name the
                // file.
                if (tlPriderenfile)
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "netprideren", lcFilenametxt.Trim() + "", String.Empty, String.Empty, 0, lnTotalcount, lnExportcount, new FileInfo(lcFilenametxt).Length
                        , System.IO.File.GetLastWriteTime(lcFilenametxt), 0, 0);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "netpriderendealertype", lcFilenametxt.Trim() + "", String.Empty, String.Empty, 0, lnTotalcount, lnExportcount, new FileInfo(lcFilenametxt).Length
                        , System.IO.File.GetLastWriteTime(lcFilenametxt), 0, 0);
                }

                // The success path also sets gcErrormessage, here to the row count for the caller
                // to show.
                loLdcommon.gcErrormessage = "Dealer count: " + loDealertable.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                if (loStreamwriter != null)
                {
                    loStreamwriter.Dispose();
                }
                loStreamwriter = null;
                lcSql = null;
                return (loDealertable);
            }
            catch (Exception loProcessException)
            {
                int lnerrorline = 0;
                string sError = String.Empty;
                sError = loProcessException.StackTrace;
                if (Regex.IsMatch(loProcessException.StackTrace, @":line"))
                {
                    if (Regex.Match(loProcessException.StackTrace, @":line").Index > 0)
                    {
                        String sErrVal = Convert.ToString(loProcessException.StackTrace.Substring(loProcessException.StackTrace.IndexOf(@":line", 0) + 6));
                        lnerrorline = Convert.ToInt32(sErrVal);
                    }
                }
                loLdcommon.gcErrormessage = "Error:-" + loProcessException.Message + Environment.NewLine +
                    "Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Location: " + lnerrorline.ToString();
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loProcessException.StackTrace, loLdcommon.gcErrormessage,
                loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Closing and then disposing a writer that was already closed here is harmless,
                // and it also covers an exception thrown while the file was still open.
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
                return (null);
            }
            finally
            {
                // This block runs on success and on failure alike, releasing the adapter and
                // leaving loLdcommon.gcConn null for the caller.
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
