/*
 * Runs one Oracle query for square-off orders on client logins, writes selected rows to a
 * timestamped CSV in the Prideren or CTCL layout, logs a usage entry, and returns the filled
 * table. InvautoSqroffenabled builds the SQL text step by step: fixed joins, an optional date
 * window, an optional subquery that keeps only users with rows modified in the period, a firm
 * restriction and a provider-specific condition. Firm lists passed in by the caller go through
 * BuildFirmInList, which adds bind parameters to the same command that later runs the query. The
 * shared Ldcommon object carries the connection, the adapter and the error message. Once the try
 * block is entered, the finally block disposes that connection and sets it to null, so another
 * call needs a new connection assigned first.
 */
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
namespace zalvolin
{
    /// <summary>
    /// Builds the suggested square-off export file for either the Prideren or the CTCL terminal and
    /// records a usage entry for each export.
    /// </summary>
    public partial class now_prideren_ctclexport : BLL.BllDisposable
    {
        #region Work AutoSquaredownGrid - export an integration file for Prideren

        /// <summary>
        /// Returns the filled table and sets tcProductfile to the written CSV path on success. On
        /// failure it returns null, sets tcProductfile to null and leaves the reason in
        /// loLdcommon.gcErrormessage. On success gcErrormessage holds the row count as text
        /// instead, e.g. "42". tnTimeselection and tnOnlymodified act only when equal to 1, and
        /// tnIgnoreProvider only when equal to 0.
        /// </summary>
        public DataTable InvautoSqroffenabled(string tcFilepath, Ldcommon.ldclasslibrary loLdcommon, int tnEntireclient, string tcClientlike, int tnOnlyactiveclient, string tcFirmfilter, out string tcProductfile, string tcVersionnumber, Boolean tlPriderenfile, int tnTimeselection, DateTime tdStartdate, DateTime tdEnddate, int tnOnlymodified, int tnIgnoreProvider)
        {
            // This check sits before the try block, so this return and the bitness return below
            // skip the finally block and leave gcConn neither disposed nor set to null.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Unable to connect to the server,Please try again";
                tcProductfile = null;
                return null;
            }

            // Only a 32-bit process on a 64-bit OS is refused; on a 32-bit OS the check passes.
            // The connection is closed before returning.
            if (Environment.Is64BitOperatingSystem)
            {
                if (Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "You are trying to run 32bit application over 64bit platform, Use 64bit Application to conitnue";
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tcProductfile = null;
                    return null;
                }
            }

            StreamWriter loStreamwriter = null;
            string lcScript = string.Empty;
            try
            {
                string lcFilepath;
                // A blank or whitespace path falls back to the user's temp folder. A null path
                // throws in Trim and ends in the outer catch.
                if (tcFilepath.Trim() == "")
                {
                    lcFilepath = Path.GetTempPath();
                }
                else
                {
                    lcFilepath = tcFilepath.Trim();
                }

                // A missing folder is created here. If creation fails, the failure is logged with
                // the still-empty script and the method returns null from inside the try, so the
                // finally block still disposes the connection.
                if (!Directory.Exists(lcFilepath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception ex)
                    {
                        if (Regex.IsMatch(ex.StackTrace, @":line \d+"))
                        {
                            if (Regex.Match(ex.StackTrace, @":line \d+").Index > 0)
                            {
                                string lcErrStack = ex.StackTrace.Substring(ex.StackTrace.IndexOf(@" at", 0) + 6);
                            }
                        }
                        loLdcommon.gcErrormessage = "Unable to create, as a " + lcFilepath + " path does not exists on the server, please contact admin.";
                        loLdcommon.WriteToErrorLog("Error", ex.StackTrace, loLdcommon.gcErrormessage, "", " - ", lcScript);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcProductfile = null;
                        return null;
                    }
                }
                // Stays empty unless tnTimeselection is 1. It is appended after the fixed join
                // conditions further down.
                string lcFilter = string.Empty;
                // Both bounds are formatted to the day only, so TO_DATE gives midnight of each
                // date. For example, a start of 05-Mar-2024 14:30 becomes 05-Mar-2024 00:00; the
                // end is taken up to midnight after its day, so the whole end day is included.
                if (tnTimeselection == 1)
                {
                    lcFilter = " AND  NATE_SENT  >= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcFilter = lcFilter + " AND NATE_SENT  < TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy')+1 ";
                }

                // The command is created before the SQL so BuildFirmInList can add its bind
                // parameters to it. BindByName makes Oracle match parameters by name, so the same
                // :firmN names can appear in the main filter and in every subquery and still bind
                // one value each.
                OracleCommand loCommand = new OracleCommand();
                loCommand.BindByName = true;
                string lcFirmIn = string.Empty;
                // With no firm filter, every IN clause below inserts loLdcommon.gcFirmnumber as
                // text, so that value must already be a parenthesised list for the SQL to parse.
                if (!string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcFirmIn = BuildFirmInList(tcFirmfilter, loCommand);
                }

                string lcProductfile = string.Empty;
                if (tlPriderenfile)
                {
                    // The name is made of the folder, a provider prefix, the trimmed user id and
                    // the local time, e.g. Prideren_U1_<yyyyMMdd hhmmss>.csv. Two exports by the
                    // same user in the same second get the same name, and the StreamWriter below
                    // overwrites the earlier file.
                    lcProductfile = lcFilepath + "\\Prideren_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMdd hhmmss") + ".csv";
                }
                else
                {
                    lcProductfile = lcFilepath + "\\CTCL_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMdd hhmmss") + ".csv";
                }
                DataTable loProduct = new DataTable();
                // The outer SELECT * wraps the joined rows as the inline view PO, so the final
                // ORDER BY can use aliases such as Mkt and OrderTime.
                lcScript += " SELECT * ";
                lcScript += " FROM (   SELECT ";
                // GETBILLONAFFECTEDACC is called twice per row, once for the account code and once
                // for the account name.
                lcScript += " LM.MODIFIED_DATE, GETBILLONAFFECTEDACC('AccountCode', LM.NOW_USERID) as PartyCode,  ";
                lcScript += " GETBILLONAFFECTEDACC('AccountName', LM.NOW_USERID) as PARTY_NAME,  ";
                lcScript += " LM.ORIGINAL_FIRMID,LM.MTFTRANSID,OB.CLIENT_ORDERID,PO.ORDER_SETTNO, ";
                lcScript += " PO.ORDER_INSTTYPE, PO.ORDER_QNTY-PO.REMAINING_QNTY as TradeQty, PO.ORDER_DELV_TYPE, ";
                // Mkt joins a leading S, the buy/sell flag and !SQROFF, so a flag of B gives
                // SB!SQROFF.
                lcScript += " LM.NOW_USERID, LM.INTERBRANCH_CODE,LM.OUR_REF_NO,'S'||LM.BUYSELL|| '!SQROFF' as Mkt, ";
                // In Oracle date arithmetic NATE_SENT+1 adds one day, so OrderDate and OrderTime
                // give the day after the sent time with the same clock time.
                lcScript += " 'SQROFF' as Action, TO_CHAR(NATE_SENT+1,'YYYYMMDD') as OrderDate, TO_CHAR(NATE_SENT+1,'HH24:MI:SS') as OrderTime, ";
                // OrderRate treats the last four characters of CURRENT_MKT_RATE as decimals. The
                // rest has any dots removed, and a dot is put before those four characters. For
                // 12345678 this gives 1234.5678. For 1234.5678, SUBSTR from position 0 (which
                // Oracle reads as 1) takes 1234., the dot is dropped, and the result is again
                // 1234.5678.
                lcScript += " replace(SUBSTR(CURRENT_MKT_RATE,0, length(CURRENT_MKT_RATE)-4),'.','')||'.'||SUBSTR(CURRENT_MKT_RATE,-4) as OrderRate, ";
                lcScript += " OM.EXCHANGE_CODE_VALUE as exchangecode, SM.SETTLEMENT_TYPE_VALUE as stlmtcode, PO.UPLOAD_DELV_SCRIPCODE as scripcode ";
                // The six tables are joined in comma syntax, and every join condition is added to
                // the WHERE clause below, starting with the settlor match.
                lcScript += " FROM LOGIN_M LM, PHY_ORDER_UPLOAD PO, INSTRUMENT_TYPE_MASTER SM, ORDER_BOOK OB, ORDER_MASTER OM, STK_ALLOCATION SA ";
                lcScript += " WHERE LM.SETTLORID=OB.ORDER_SETTOR ";
                // With tnOnlymodified = 1, a user is kept only if its id appears in a UNION ALL of
                // ids from nine tables whose MODIFIED_DATE falls in the start-to-end window. This
                // window applies even when tnTimeselection is not 1. UNION ALL may repeat ids, and
                // IN treats the repeats as one match.
                if (tnOnlymodified == 1)
                {
                    lcScript += " AND LM.NOW_USERID IN ( ";
                    lcScript += " SELECT LM.NOW_USERID ";
                    lcScript += " FROM LOGIN_M LM ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcScript += " WHERE LM.FIRMID IN " + loLdcommon.gcFirmnumber + "";
                    }
                    else
                    {
                        lcScript += " WHERE LM.FIRMID IN " + lcFirmIn + "";
                    }
                    lcScript += " AND LM.MODIFIED_DATE>= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcScript += " AND LM.MODIFIED_DATE< TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy')+1 ";
                    lcScript += " UNION ALL ";
                    // This branch and several later ones return client codes or other id columns,
                    // which IN compares with NOW_USERID as plain values.
                    lcScript += " SELECT PO.ORDER_CLIENTCODE ";
                    lcScript += " FROM PHY_ORDER_UPLOAD PO ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcScript += " WHERE PO.FIRMID IN " + loLdcommon.gcFirmnumber + "";
                    }
                    else
                    {
                        lcScript += " WHERE PO.FIRMID IN " + lcFirmIn + "";
                    }
                    lcScript += " AND PO.MODIFIED_DATE>= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcScript += " AND PO.MODIFIED_DATE< TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy')+1 ";
                    lcScript += " UNION ALL ";
                    lcScript += " SELECT OB.ORDER_CLIENTCODE ";
                    lcScript += " FROM ORDER_BOOK OB ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcScript += " WHERE OB.FIRMID IN " + loLdcommon.gcFirmnumber + "";
                    }
                    else
                    {
                        lcScript += " WHERE OB.FIRMID IN " + lcFirmIn + "";
                    }
                    lcScript += " AND OB.MODIFIED_DATE>= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcScript += " AND OB.MODIFIED_DATE< TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy')+1 ";
                    lcScript += " UNION ALL ";
                    lcScript += " SELECT OM.NOW_USERID ";
                    lcScript += " FROM ORDER_MASTER OM ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcScript += " WHERE OM.FIRMID IN " + loLdcommon.gcFirmnumber + "";
                    }
                    else
                    {
                        lcScript += " WHERE OM.FIRMID IN " + lcFirmIn + "";
                    }
                    lcScript += " AND OM.MODIFIED_DATE>= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcScript += " AND OM.MODIFIED_DATE< TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy')+1 ";
                    lcScript += " UNION ALL ";
                    lcScript += " SELECT SA.NOW_USERID ";
                    lcScript += " FROM STK_ALLOCATION SA ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcScript += " WHERE SA.FIRMID IN " + loLdcommon.gcFirmnumber + "";
                    }
                    else
                    {
                        lcScript += " WHERE SA.FIRMID IN " + lcFirmIn + "";
                    }
                    lcScript += " AND SA.MODIFIED_DATE>= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcScript += " AND SA.MODIFIED_DATE< TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy')+1 ";
                    lcScript += " UNION ALL ";
                    lcScript += " SELECT SM.NOW_USERID ";
                    lcScript += " FROM INSTRUMENT_TYPE_MASTER SM ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcScript += " WHERE SM.FIRMID IN " + loLdcommon.gcFirmnumber + "";
                    }
                    else
                    {
                        lcScript += " WHERE SM.FIRMID IN " + lcFirmIn + "";
                    }
                    lcScript += " AND SM.MODIFIED_DATE>= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcScript += " AND SM.MODIFIED_DATE< TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy')+1 ";
                    lcScript += " UNION ALL ";
                    lcScript += " SELECT OU.ORDER_CLIENTCODE ";
                    lcScript += " FROM ORDER_UPLOAD OU ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcScript += " WHERE OU.FIRMID IN " + loLdcommon.gcFirmnumber + "";
                    }
                    else
                    {
                        lcScript += " WHERE OU.FIRMID IN " + lcFirmIn + "";
                    }
                    lcScript += " AND OU.MODIFIED_DATE>= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcScript += " AND OU.MODIFIED_DATE< TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy')+1 ";
                    lcScript += " UNION ALL ";
                    lcScript += " SELECT RT.AMLT_USERID ";
                    lcScript += " FROM AMLT_RSM_TRNS RT ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcScript += " WHERE RT.FIRMID IN " + loLdcommon.gcFirmnumber + "";
                    }
                    else
                    {
                        lcScript += " WHERE RT.FIRMID IN " + lcFirmIn + "";
                    }
                    lcScript += " AND RT.MODIFIED_DATE>= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcScript += " AND RT.MODIFIED_DATE< TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy')+1 ";
                    lcScript += " UNION ALL ";
                    lcScript += " SELECT AM.CLN_NO ";
                    lcScript += " FROM ACCOUNT_M AM ";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        lcScript += " WHERE AM.FIRMID IN " + loLdcommon.gcFirmnumber + "";
                    }
                    else
                    {
                        lcScript += " WHERE AM.FIRMID IN " + lcFirmIn + "";
                    }
                    lcScript += " AND AM.MODIFIED_DATE>= TO_DATE('" + tdStartdate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy') ";
                    lcScript += " AND AM.MODIFIED_DATE< TO_DATE('" + tdEnddate.ToString("dd-MMM-yyyy") + "','dd-MON-yyyy')+1 ";
                    lcScript += " ) ";
                }

                // The main query applies the same firm restriction to LOGIN_M, using either the
                // bind list or gcFirmnumber.
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcScript += " AND LM.FIRMID IN  " + loLdcommon.gcFirmnumber + "";
                }
                else
                {
                    lcScript += " AND LM.FIRMID IN  " + lcFirmIn + "";
                }

                lcScript += " AND LM.NOW_USERID=OB.ORDER_CLIENTCODE ";
                // Only logins with status DE or CA, order-book entries with status CA, and uploads
                // with transfer status TM or FM reach the export.
                lcScript += "  AND LM.STATUS IN ('DE', 'CA') ";
                lcScript += " AND OB.ORDER_K=PO.ORDER_NOPADD ";
                lcScript += " AND OB.order_date=PO.order_date ";
                lcScript += " AND OB.ORDER_STATUS IN ('CA') ";
                lcScript += " AND PO.TRANSFER_STATUS IN('TM','FM') ";
                lcScript += " AND PO.UPLOAD_INSTTYPE=SM.INSTRUMENT_TYPE_CODE ";
                lcScript += " AND SA.ORDER_NO=OB.ORDER_NO ";
                // lcFilter, the optional NATE_SENT window, is appended here after all the join
                // conditions.
                lcScript = lcScript + " AND LM.EXCHANGE_CODE=OM.EXCHANGE_CODE " + lcFilter;
                // Prideren exports match the upload exchange code. CTCL exports filter on
                // ORDER_BSFLAG unless tnIgnoreProvider is nonzero.
                if (tlPriderenfile)
                {
                    lcScript += " AND PO.UPLOAD_DELV_EXCHANGECODE=OM.UPLOAD_EXCHANGE_CODE ";
                }
                else if (tnIgnoreProvider == 0)
                {
                    lcScript += " AND PO.ORDER_BSFLAG='0' ";
                }
                // When only modified users are wanted, logins with no MODIFIED_DATE are dropped.
                if (tnOnlymodified == 1)
                {
                    lcScript += " AND lm.MODIFIED_DATE is not null";
                }
                // Closes the inline view, which the ORDER BY refers to as PO.
                lcScript += " ) PO";
                lcScript += " ORDER BY PO.NOW_USERID,PO.OUR_REF_NO, PO.MKT, PO.OrderTime ";

                loCommand.CommandText = lcScript;
                loCommand.Connection = loLdcommon.gcConn;
                // The adapter is stored on loLdcommon so the finally block can dispose it on every
                // path through the try.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                // Fill returns the number of rows added. That total is kept as lnCount for the
                // usage entry, while lnActive counts only the rows written.
                int lnValue = loLdcommon.moDataadapter.Fill(loProduct);
                int lnCount = lnValue;
                int lnActive = 0;
                // The file is created only after the query has filled the table, so a failing
                // query leaves no empty CSV behind.
                loStreamwriter = new StreamWriter(lcProductfile);

                // A row's CsvFormat text is written as one line when its ids column is Y, and
                // every row is written when tnOnlyactiveclient is 0. For example, 10 rows with 6
                // marked Y and tnOnlyactiveclient 1 write 6 lines and leave lnActive at 6.
                for (int lnRow = 0; lnRow <= loProduct.Rows.Count - 1; lnRow++)
                {
                    if (Convert.ToString(loProduct.Rows[lnRow]["ids"]) == "Y" || tnOnlyactiveclient == 0)
                    {
                        loStreamwriter.WriteLine(Convert.ToString(loProduct.Rows[lnRow]["CsvFormat"]));
                        lnActive++;
                    }
                }
                // The writer is closed before FileInfo and GetLastWriteTime read the file, so the
                // recorded size includes every line written.
                if (loStreamwriter != null)
                {
                    loStreamwriter.Close();
                }
                tcProductfile = lcProductfile;
                // The usage entry is tagged PRISM_PRIDEREN or PRISM_CTCL to match the file type
                // chosen above.
                if (tlPriderenfile)
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "PRISM_PRIDEREN", lcProductfile.Trim() + " - " + tcVersionnumber.Trim(), " - ", " - ", 0, lnCount, lnActive, new FileInfo(lcProductfile).Length, File.GetLastWriteTime(lcProductfile), 0, 0);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "PRISM_CTCL", lcProductfile.Trim() + " - " + tcVersionnumber.Trim(), " - ", " - ", 0, lnCount, lnActive, new FileInfo(lcProductfile).Length, File.GetLastWriteTime(lcProductfile), 0, 0);
                }
                // On success gcErrormessage carries the full row count, not the count of written
                // lines.
                loLdcommon.gcErrormessage = "" + loProduct.Rows.Count.ToString();
                // The connection is closed before returning; the finally block then disposes it.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                loStreamwriter?.Dispose();
                loStreamwriter = null;
                lcScript = null;
                return loProduct;
            }
            catch (Exception ex)
            {
                int lnErrorLineNo = 0;
                if (Regex.IsMatch(ex.StackTrace, @":line \d+"))
                {
                    if (Regex.Match(ex.StackTrace, @":line \d+").Index > 0)
                    {
                        lnErrorLineNo = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line \d+").Value.Substring(6));
                    }
                }
                // The message names the current method through reflection and adds the parsed
                // line. It is written to the error log together with the firm, the user and the
                // SQL built so far.
                loLdcommon.gcErrormessage = "Unable to export prideren file..." + ex.Message + Environment.NewLine + "The error occurred with the Method " + System.Reflection.MethodBase.GetCurrentMethod().Name + " and Line number  " + lnErrorLineNo.ToString();
                loLdcommon.WriteToErrorLog("ErrorLog", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcScript);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The writer is still open if the failure came after it was created, for example
                // while rows were being written; closing it releases the partial file.
                if (loStreamwriter != null)
                {
                    loStreamwriter.Close();
                }
                loStreamwriter?.Dispose();
                loStreamwriter = null;
                tcProductfile = null;
                return null;
            }
            finally
            {
                // Runs after the returns in both the try and the catch. The adapter and the
                // connection are disposed and set to null on loLdcommon, so gcConn must be given a
                // new connection before this method is called again.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Turns a firm list such as ('F1','F2') or F1,F2 into (:firm0,:firm1) and adds parameters
        /// firm0 = F1 and firm1 = F2 to loCommand. The surrounding parentheses are optional. Each
        /// item is trimmed of spaces, then of leading and trailing ! and single quotes. An empty
        /// inner list still yields one parameter with an empty value, and names always start again
        /// at firm0.
        /// </summary>
        private static string BuildFirmInList(string tcFirmfilter, OracleCommand loCommand)
        {
            string lcList = tcFirmfilter.Trim();
            if (lcList.StartsWith("(") && lcList.EndsWith(")"))
            {
                lcList = lcList.Substring(1, lcList.Length - 2);
            }
            string[] laFirms = lcList.Split(',');
            string[] laNames = new string[laFirms.Length];
            for (int lnIndex = 0; lnIndex < laFirms.Length; lnIndex++)
            {
                laNames[lnIndex] = ":firm" + lnIndex.ToString();
                loCommand.Parameters.Add(new OracleParameter("firm" + lnIndex.ToString(), laFirms[lnIndex].Trim().Trim('!', '\'')));
            }
            return "(" + string.Join(",", laNames) + ")";
        }

        #endregion
    }
}
