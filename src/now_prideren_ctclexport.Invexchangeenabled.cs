/*
 * Exports inventory exchange rows from an Oracle database to a pipe-delimited text file and
 * returns the same rows as a DataTable. Invexchangeenabled first checks the shared connection and
 * the process bitness. It then picks or creates the output folder and builds one SQL string: a
 * single SELECT, or a UNION of four SELECTs when only modified rows are wanted. It fills a table
 * through the adapter held on the ldclasslibrary object, writes a header and one line per row, and
 * records file statistics. Firmfilterlist turns the caller's firm list into the IN list the query
 * uses. The ldclasslibrary instance carries the connection, adapter, user, firm and error message
 * through every step, and once the try block is entered its connection and adapter are disposed
 * and set to null on every exit.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using InitConnect;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace zalvolin
{
    public partial class now_prideren_ctclexport : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table on success and null on failure, and loLdcommon.gcErrormessage
        /// describes the outcome either way; tcProductfile receives the written file path, or null.
        /// tlPriderenfile picks the client layout (true) or the firm layout (false).
        /// tnTimeselection 1 adds a NOW range, and tnOnlymodified 1 switches to the multi-table
        /// UNION. tnIgnoreProvider only changes the result for the firm layout.
        /// </summary>
        public DataTable Invexchangeenabled(string tcFilepath, ldclasslibrary loLdcommon,
                               int tnEntireclient, string tcClientlike, int tnOnlyactiveclient,
                               string tcFirmfilter, out string tcProductfile, string tcVersionnumber, bool tlPriderenfile,
                               int tnTimeselection, DateTime tdStartdate, DateTime tdEnddate, int tnOnlymodified, int tnIgnoreProvider)
        {
            // Both early returns below happen before the try block, so the finally clean-up does
            // not run for them. gcConn is left on the object: untouched here, or closed but not
            // disposed in the bitness case.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = MessageTypes.NoDBFound;
                tcProductfile = null;
                return null;
            }
            // On a 32-bit OS this check is skipped entirely; only the mix of a 64-bit OS and a
            // 32-bit process is rejected.
            if (Environment.Is64BitOperatingSystem == true)//64 bit OS
            {
                if (Environment.Is64BitProcess == false) //32 bit process running on 64 bit OS - oracle UI won't work
                {
                    loLdcommon.gcErrormessage = "W€/64-BIT PROCESSOR";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tcProductfile = null;
                    return null;
                }
            }
            // sw is declared outside the try so the catch block can close a half-written file.
            StreamWriter sw = null;
            string insertsql = string.Empty, cpath, cTimefilter, cFileName;
            // The adapter fills this table with one column per SELECT alias, and the same instance
            // is handed back to the caller on success.
            DataTable dtData = new DataTable();

            try
            {
                // A blank or whitespace-only path falls back to the system temp folder. The folder
                // is later joined to the file name by plain concatenation, so a caller-supplied
                // folder needs a trailing separator for the file to land inside it;
                // Path.GetTempPath already ends with one.
                if (!string.Equals(tcFilepath.Trim(), ""))
                {
                    cpath = tcFilepath.Trim();
                }
                else
                {
                    cpath = Path.GetTempPath();
                }
                // A folder-creation failure is handled here rather than by the outer catch so the
                // message can name the folder. The return still passes through finally, which
                // disposes the connection and adapter.
                if (!Directory.Exists(cpath))  //Does directory exist1
                {
                    try
                    {
                        Directory.CreateDirectory(cpath);
                    }
                    catch (Exception ex)
                    {
                        if (Regex.IsMatch(ex.StackTrace, GeneralRegex.operationsprocline))
                        {
                            if (Regex.Match(ex.StackTrace, GeneralRegex.operationsprocline).Index > 0)
                            {
                                string lineofficerr = Convert.ToString(ex.StackTrace.Substring(
                                       ex.StackTrace.IndexOf(".cs:ln", 0) + 6));
                            }
                        }
                        // insertsql is still empty at this point, so this log entry carries no
                        // SQL, and blank values stand in for firm and user.
                        loLdcommon.gcErrormessage = " Error message : Directory " + cpath + " could not be created";
                        loLdcommon.WriteToErrorLog("Invexchangeenabled", ex.StackTrace,
                             loLdcommon.gcErrormessage, "", "|", insertsql);

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcProductfile = null;
                        return null;
                    }
                }

                // cTimefilter stays empty unless tnTimeselection is 1. It is appended near the end
                // of the query, after the firm filter.
                cTimefilter = string.Empty;
                if (tnTimeselection == 1)
                {
                    // Dates go into the SQL as 'yyyy-MM-dd HH:mm:ss' text. Both bounds are
                    // inclusive, so a range from 00:00:00 to 23:59:59 on one day covers that whole
                    // day to the second.
                    cTimefilter = cTimefilter + " and NOW >= '" + tdStartdate.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                    cTimefilter = cTimefilter + " and NOW <= '" + tdEnddate.ToString("yyyy-MM-dd HH:mm:ss") + "' ";
                }
                cFileName = string.Empty;
                // The client and firm names differ only in their prefix. Each holds the trimmed
                // user id and a yyyyMMddhhmmss stamp. Because hh is the 12-hour clock, a run at
                // 14:05:09 stamps 020509 for the time part. Two exports by the same user in the
                // same second get the same name, and the later StreamWriter overwrites the earlier
                // file.
                if (tlPriderenfile == true)
                {
                    cFileName = cpath + @"CLIENTFILE_" + loLdcommon.gcUserid.Trim() + @"_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".TXT";
                }
                else
                {
                    cFileName = cpath + @"FIRMFILE_" + loLdcommon.gcUserid.Trim() + @"_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".TXT";
                }

                // The cleaned list replaces tcFirmfilter for the rest of the method. A null or
                // empty filter skips this, and every branch test below then falls back to the
                // single firm in gcFirmnumber.
                if (!string.IsNullOrEmpty(tcFirmfilter))
                {
                    tcFirmfilter = Firmfilterlist(tcFirmfilter);
                }

                // Base SELECT: each source row is left-joined to pbcont1 on both pbar and custid.
                // Rows without a pbcont1 match still appear, with their b columns null.
                insertsql += "select	a.systemkey ";
                // firmnumber and custid carry single quotes (chr(39)) inside the value itself.
                // Those quotes are written to the file as they are, and firmnumber sorts by this
                // quoted text.
                insertsql += "         ,chr(39)||fgetfirmnum(a.branchnum)||chr(39) as firmnumber ";
                insertsql += "         ,a.detailnum ";
                insertsql += "         ,chr(39)||a.custid||chr(39) as custid ";
                // Each amount comes twice: an a_ column formatted with a to_char mask and ltrim,
                // and an s_ column in To_Char's default text. ltrim drops the blank that to_char
                // reserves for the sign, so 12.5 with mask '99999.99' gives ' 12.50' and then
                // '12.50'. A value wider than the mask's five integer digits is rendered by Oracle
                // as '#' characters.
                insertsql += "         ,ltrim(to_char(a.pbarbuy,'99999.99')) as a_pbarbuy ";
                insertsql += "         ,To_Char(a.pbarbuy) as s_buycost ";
                insertsql += "         ,ltrim(to_char(a.pbarsell,'99999.99')) as a_pbarsell ";
                insertsql += "         ,To_Char(a.pbarsell) as s_sellcost ";
                insertsql += "         ,ltrim(to_char(a.pbarprc,'99999.99')) as a_pbarprc ";
                insertsql += "         ,To_Char(a.pbarprc) as s_buyprice ";
                // Sell price falls back to srtotal when pbarsellp is null or zero. With pbarsellp
                // 0 and srtotal 8.4 the result is 8.40; with pbarsellp 9 it is 9.00.
                insertsql += "         ,case ";
                insertsql += "			when nvl(a.pbarsellp,0) = 0 then ltrim(to_char(a.srtotal,'99999999.99')) ";
                insertsql += "			else ltrim(to_char(a.pbarsellp,'99999999.99')) ";
                insertsql += "		 end as a_sellprice ";
                insertsql += "         ,case ";
                insertsql += "			when nvl(a.pbarsellp,0) = 0 then To_Char(a.srtotal) ";
                insertsql += "			else To_Char(a.pbarsellp) ";
                insertsql += "		 end as s_sellprice ";
                // b.osrtotal has no nvl, so an unmatched row leaves both sell price 2 columns
                // empty. The special price columns below default to 0 before formatting, and they
                // use four decimals where the other amounts use two.
                insertsql += "         ,ltrim(to_char(b.osrtotal,'99999999.99')) as a_sellprc2  ";
                insertsql += "         ,To_Char(b.osrtotal)  as s_sellprc2 ";
                insertsql += "         ,ltrim(to_char(nvl(b.srtotal,0),'99999999.9999')) as a_specialprice ";
                insertsql += "         ,To_Char(nvl(b.srtotal,0)) as s_specialprice ";
                insertsql += "         ,ltrim(to_char(nvl(b.srtotalp,0),'99999999.9999')) as a_specialpricep ";
                insertsql += "         ,To_Char(nvl(b.srtotalp,0)) as s_specialpricep ";
                // The final price reads from the source row, not pbcont1, and a null becomes 0.
                insertsql += "         ,ltrim(to_char(nvl(a.srtotalp,0),'99999999.99')) as a_finalprice ";
                insertsql += "         ,To_Char(nvl(a.srtotalp,0)) as s_finalprice ";
                insertsql += "         ,a.pbar  as a_pbar ";
                // upc is not qualified with a table alias, so it must resolve to exactly one
                // column across a and b.
                insertsql += "         ,upc from atgexpinvtranloginv a ";
                insertsql += "         left join pbcont1 b ";
                insertsql += "         on b.pbar = a.pbar ";
                insertsql += "         and b.custid = a.custid ";
                
                // ACCESS is written as a quoted identifier, which makes the name case-sensitive.
                // Only rows whose value is exactly 'Open' are taken.
                insertsql += "         where a.\"ACCESS\" = 'Open' ";
                // With tnOnlymodified 1, the first SELECT is finished here with its own filters.
                // Three more SELECTs over other source tables are then joined by UNION, each with
                // the same change test, firm filter, datejoined range and user exclusion. UNION
                // also drops rows that are identical across the parts.
                if (tnOnlymodified == 1)
                {
                    insertsql += "        and (";
                    // A row counts as modified when any of five values differs from its pbcont1
                    // counterpart. With no pbcont1 match, or a null on either side, each
                    // comparison is unknown rather than true, so such rows drop out.
                    insertsql += "              (a.pbarbuy <> b.obuycost)  or";
                    insertsql += "              (a.pbarsell <> b.osellcost) or";
                    insertsql += "              (a.pbarprc <> b.objprice) or";
                    insertsql += "              (a.pbarsellp <> b.osrtotalp) or";
                    insertsql += "              (a.dateexp <> b.dateexp)";
                    insertsql += "          )";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        // Without a firm list the branch is compared to gcFirmnumber, inserted
                        // without quotes.
                        insertsql = insertsql + " and a.branchnum="+loLdcommon.gcFirmnumber + @"";
                    }
                    else
                    {
                        // Firmfilterlist output already has no quotes, so '(01,02)' produces 'and
                        // a.branchnum in(01,02)'.
                        insertsql = insertsql + " and a.branchnum in" + tcFirmfilter.Replace("'", @"") + @"";
                    }
                    // The datejoined bounds use tdStartdate and tdEnddate whatever tnTimeselection
                    // is.
                    insertsql = insertsql + "  and a.datejoined >= '" + tdStartdate.ToString("yyyy-MM-dd HH:mm:ss") + @"'";
                    insertsql = insertsql + "  and a.datejoined <= '" + tdEnddate.ToString("yyyy-MM-dd HH:mm:ss") + @"'";
                    insertsql += "         and trim(a.userjoined) not in('PRIDEREN','ZALVOLIN')";
                    // Every UNION part must keep the same column count and order as the first
                    // SELECT, or Oracle rejects the query.
                    insertsql += "         union";
                    insertsql += "         select a.systemkey ";
                    insertsql += "                ,chr(39)||fgetfirmnum(a.branchnum)||chr(39) as firmnumber ";
                    insertsql += "                ,a.detailnum ";
                    insertsql += "                ,chr(39)||a.custid||chr(39) as custid ";
                    insertsql += "                ,ltrim(to_char(a.pbarbuy,'99999.99')) as a_pbarbuy ";
                    insertsql += "                ,To_Char(a.pbarbuy) as s_buycost ";
                    insertsql += "                ,ltrim(to_char(a.pbarsell,'99999.99')) as a_pbarsell ";
                    insertsql += "                ,To_Char(a.pbarsell) as s_sellcost ";
                    insertsql += "                ,ltrim(to_char(a.pbarprc,'99999.99')) as a_pbarprc ";
                    insertsql += "                ,To_Char(a.pbarprc) as s_buyprice ";
                    insertsql += "                ,case ";
                    insertsql += "					 when nvl(a.pbarsellp,0) = 0 then ltrim(to_char(a.srtotal,'99999999.99')) ";
                    insertsql += "					else ltrim(to_char(a.pbarsellp,'99999999.99'))  ";
                    insertsql += "					end as a_sellprice ";
                    insertsql += "                ,case ";
                    insertsql += "			         when nvl(a.pbarsellp,0) = 0 then To_Char(a.srtotal) ";
                    insertsql += "			         else To_Char(a.pbarsellp) ";
                    insertsql += "		         end as s_sellprice ";
                    insertsql += "                ,ltrim(to_char(b.osrtotal,'99999999.99')) as a_sellprc2  ";
                    insertsql += "                ,To_Char(b.osrtotal)  as s_sellprc2 ";
                    insertsql += "                ,ltrim(to_char(nvl(b.srtotal,0),'99999999.9999')) as a_specialprice ";
                    insertsql += "                ,To_Char(nvl(b.srtotal,0)) as s_specialprice ";
                    insertsql += "                ,ltrim(to_char(nvl(b.srtotalp,0),'99999999.9999')) as a_specialpricep ";
                    insertsql += "                ,To_Char(nvl(b.srtotalp,0)) as s_specialpricep ";
                    insertsql += "                ,ltrim(to_char(nvl(a.srtotalp,0),'99999999.99')) as a_finalprice ";
                    insertsql += "                ,To_Char(nvl(a.srtotalp,0)) as s_finalprice ";
                    insertsql += "                ,a.pbar  as a_pbar ";
                    // Second part: same columns, join and change test, read from another source
                    // table.
                    insertsql += "                ,upc from atginvtranloginv a ";
                    insertsql += "                 left join pbcont1 b ";
                    insertsql += "                 on b.pbar = a.pbar ";
                    insertsql += "                 and b.custid = a.custid ";
                    insertsql += "                 where a.\"ACCESS\" = 'Open' ";
                    insertsql += "                 and (";
                    insertsql += "                   (a.pbarbuy <> b.obuycost)  or";
                    insertsql += "                   (a.pbarsell <> b.osellcost) or";
                    insertsql += "                   (a.pbarprc <> b.objprice) or";
                    insertsql += "                   (a.pbarsellp <> b.osrtotalp) or";
                    insertsql += "                   (a.dateexp <> b.dateexp)";
                    insertsql += "                 ) ";
                    
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        insertsql = insertsql + @" and a.branchnum=" + loLdcommon.gcFirmnumber + @"";
                    }
                    else
                    {
                        insertsql = insertsql + @" and a.branchnum in" + tcFirmfilter.Replace("'", @"") + @"";
                    }
                    insertsql = insertsql + "    and a.datejoined >= '" + tdStartdate.ToString("yyyy-MM-dd HH:mm:ss") + @"'";
                    insertsql = insertsql + "    and a.datejoined <= '" + tdEnddate.ToString("yyyy-MM-dd HH:mm:ss") + @"'";
                    insertsql += "         and trim(a.userjoined) not in('PRIDEREN','ZALVOLIN')";
                    insertsql += "         union";
                    insertsql += "         select a.systemkey ";
                    insertsql += "                ,chr(39)||fgetfirmnum(a.branchnum)||chr(39) as firmnumber ";
                    insertsql += "                ,a.detailnum ";
                    insertsql += "                ,chr(39)||a.custid||chr(39) as custid ";
                    insertsql += "                ,ltrim(to_char(a.pbarbuy,'99999.99')) as a_pbarbuy ";
                    insertsql += "                ,To_Char(a.pbarbuy) as s_buycost ";
                    insertsql += "                ,ltrim(to_char(a.pbarsell,'99999.99')) as a_pbarsell ";
                    insertsql += "                ,To_Char(a.pbarsell) as s_sellcost ";
                    insertsql += "                ,ltrim(to_char(a.pbarprc,'99999.99')) as a_pbarprc ";
                    insertsql += "                ,To_Char(a.pbarprc) as s_buyprice ";
                    insertsql += "                ,case ";
                    insertsql += "					 when nvl(a.pbarsellp,0) = 0 then ltrim(to_char(a.srtotal,'99999999.99')) ";
                    insertsql += "					else ltrim(to_char(a.pbarsellp,'99999999.99')) ";
                    insertsql += "					end as a_sellprice ";
                    insertsql += "                ,case ";
                    insertsql += "			         when nvl(a.pbarsellp,0) = 0 then To_Char(a.srtotal) ";
                    insertsql += "			         else To_Char(a.pbarsellp) ";
                    insertsql += "		         end as s_sellprice ";
                    insertsql += "                ,ltrim(to_char(b.osrtotal,'99999999.99')) as a_sellprc2  ";
                    insertsql += "                ,To_Char(b.osrtotal)  as s_sellprc2 ";
                    insertsql += "                ,ltrim(to_char(nvl(b.srtotal,0),'99999999.9999')) as a_specialprice ";
                    insertsql += "                ,To_Char(nvl(b.srtotal,0)) as s_specialprice ";
                    insertsql += "                ,ltrim(to_char(nvl(b.srtotalp,0),'99999999.9999')) as a_specialpricep ";
                    insertsql += "                ,To_Char(nvl(b.srtotalp,0)) as s_specialpricep ";
                    insertsql += "                ,ltrim(to_char(nvl(a.srtotalp,0),'99999999.99')) as a_finalprice ";
                    insertsql += "                ,To_Char(nvl(a.srtotalp,0)) as s_finalprice ";
                    insertsql += "                ,a.pbar  as a_pbar ";
                    // Third part, from another source table, with filters identical to the parts
                    // above.
                    insertsql += "                ,upc from atgnvtranloginv a ";
                    insertsql += "                 left join pbcont1 b ";
                    insertsql += "                 on b.pbar = a.pbar ";
                    insertsql += "                 and b.custid = a.custid ";
                    
                    insertsql += "         where a.\"ACCESS\" = 'Open' ";
                    insertsql += "         and (";
                    insertsql += "              (a.pbarbuy <> b.obuycost)  or";
                    insertsql += "              (a.pbarsell <> b.osellcost) or";
                    insertsql += "              (a.pbarprc <> b.objprice) or";
                    insertsql += "              (a.pbarsellp <> b.osrtotalp) or";
                    insertsql += "              (a.dateexp <> b.dateexp)";
                    insertsql += "          )";
                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        insertsql = insertsql + @" and a.branchnum=" + loLdcommon.gcFirmnumber + @"";
                    }
                    else
                    {
                        insertsql = insertsql + @" and a.branchnum in" + tcFirmfilter.Replace("'", @"") + @"";
                    }
                    insertsql = insertsql + "  and a.datejoined >= '" + tdStartdate.ToString("yyyy-MM-dd HH:mm:ss") + @"'";
                    insertsql = insertsql + "  and a.datejoined <= '" + tdEnddate.ToString("yyyy-MM-dd HH:mm:ss") + @"'";
                    insertsql += "         and trim(a.userjoined) not in('PRIDEREN','ZALVOLIN')";
                    insertsql += "         union";
                    insertsql += "         select a.systemkey ";
                    insertsql += "                 ,chr(39)||fgetfirmnum(a.branchnum)||chr(39) as firmnumber ";
                    insertsql += "                 ,a.detailnum ";
                    insertsql += "                 ,chr(39)||a.custid||chr(39) as custid ";
                    insertsql += "                 ,ltrim(to_char(a.pbarbuy,'99999.99')) as a_pbarbuy ";
                    insertsql += "                 ,To_Char(a.pbarbuy) as s_buycost ";
                    insertsql += "                 ,ltrim(to_char(a.pbarsell,'99999.99')) as a_pbarsell ";
                    insertsql += "                 ,To_Char(a.pbarsell) as s_sellcost ";
                    insertsql += "                 ,ltrim(to_char(a.pbarprc,'99999.99')) as a_pbarprc ";
                    insertsql += "                 ,To_Char(a.pbarprc) as s_buyprice ";
                    insertsql += "                 ,case ";
                    insertsql += "					 when nvl(a.pbarsellp,0) = 0 then ltrim(to_char(a.srtotal,'99999999.99')) ";
                    insertsql += "					else ltrim(to_char(a.pbarsellp,'99999999.99'))  ";
                    insertsql += "					end as a_sellprice ";
                    insertsql += "                 ,case ";
                    insertsql += "			         when nvl(a.pbarsellp,0) = 0 then To_Char(a.srtotal) ";
                    insertsql += "			         else To_Char(a.pbarsellp) ";
                    insertsql += "		         end as s_sellprice ";
                    insertsql += "                 ,ltrim(to_char(b.osrtotal,'99999999.99')) as a_sellprc2  ";
                    insertsql += "                 ,To_Char(b.osrtotal)  as s_sellprc2 ";
                    insertsql += "                 ,ltrim(to_char(nvl(b.srtotal,0),'99999999.9999')) as a_specialprice ";
                    insertsql += "                 ,To_Char(nvl(b.srtotal,0)) as s_specialprice ";
                    insertsql += "                 ,ltrim(to_char(nvl(b.srtotalp,0),'99999999.9999')) as a_specialpricep ";
                    insertsql += "                 ,To_Char(nvl(b.srtotalp,0)) as s_specialpricep ";
                    insertsql += "                 ,ltrim(to_char(nvl(a.srtotalp,0),'99999999.99')) as a_finalprice ";
                    insertsql += "                 ,To_Char(nvl(a.srtotalp,0)) as s_finalprice  ";
                    insertsql += "                 ,a.pbar  as a_pbar ";
                    // Fourth and last part. Its WHERE clause stays open, so the text appended
                    // after this if block also attaches here.
                    insertsql += "                 ,upc from aepinvtranlog a ";
                    insertsql += "                 left join pbcont1 b ";
                    insertsql += "                 on b.pbar = a.pbar ";
                    insertsql += "                 and b.custid = a.custid ";

                    insertsql += "         where a.\"ACCESS\" = 'Open' ";
                    insertsql += "         and (";
                    insertsql += "              (a.pbarbuy <> b.obuycost)  or";
                    insertsql += "              (a.pbarsell <> b.osellcost) or";
                    insertsql += "              (a.pbarprc <> b.objprice) or";
                    insertsql += "              (a.pbarsellp <> b.osrtotalp) or";
                    insertsql += "              (a.dateexp <> b.dateexp)";
                    insertsql += "          )";

                    if (string.IsNullOrEmpty(tcFirmfilter))
                    {
                        insertsql = insertsql + @" and a.branchnum=" + loLdcommon.gcFirmnumber + @"";
                    }
                    else
                    {
                        insertsql = insertsql + @" and a.branchnum in" + tcFirmfilter.Replace("'", @"") + @"";
                    }
                    insertsql = insertsql + "  and a.datejoined >= '" + tdStartdate.ToString("yyyy-MM-dd HH:mm:ss") + @"'";
                    insertsql = insertsql + "  and a.datejoined <= '" + tdEnddate.ToString("yyyy-MM-dd HH:mm:ss") + @"'";
                    insertsql += "         and trim(a.userjoined) not in('PRIDEREN','ZALVOLIN')";
                }
                // The filters from here to ORDER BY land in the WHERE clause of the last SELECT in
                // the string. With tnOnlymodified 1 they narrow only the aepinvtranlog part;
                // otherwise they narrow the single SELECT.
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    insertsql = insertsql + @" and a.branchnum=" + loLdcommon.gcFirmnumber + @"";
                }
                else
                {
                    insertsql = insertsql + @" and a.branchnum in" + tcFirmfilter.Replace("'", @"") + @"";
                }
                // Adds nothing unless tnTimeselection was 1.
                insertsql = insertsql + "     " + cTimefilter;
                // The user exclusion is skipped only for a firm file with tnIgnoreProvider
                // non-zero. The client file always excludes the two listed users.
                if (tlPriderenfile == true)
                {
                    insertsql = insertsql + "  and trim(a.userjoined) not in('PRIDEREN','ZALVOLIN')";
                }
                else if (tnIgnoreProvider == 0)  //Don't ignore Provider transactions 
                {
                    insertsql = insertsql + "  and trim(a.userjoined) not in('PRIDEREN','ZALVOLIN')";
                }
                // A null onetimerecord is treated the same as 0.
                if (tnOnlymodified == 1)
                {
                    insertsql += "           and (a.onetimerecord = 0 or a.onetimerecord is null) ";
                }
                // ORDER BY applies to the whole result, including every UNION part, and can use
                // the aliases of the first SELECT.
                insertsql += "         order by firmnumber,detailnum";

                // The adapter is stored on loLdcommon so finally can dispose it. Fill leaves an
                // already open connection open, which is why the connection is closed explicitly
                // after the file is written.
                loLdcommon.moDataadapter = new OracleDataAdapter(insertsql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(dtData);

                // StreamWriter with only a path creates the file or overwrites one of the same
                // name, writing UTF-8.
                sw = new StreamWriter(cFileName);
                long lnTotalrecs, lnPrintedrecs;
                // The header is chosen by layout: twelve names for the client file, and for the
                // firm file the twenty column names matching the values written per row.
                if (tlPriderenfile == true)
                {
                    sw.WriteLine(@"SYSTEMKEY|EXCHANGENUM|CUSTCODE|PBAR|OUPC1|OSPECIALPRC|OPBARBUY|OPBARSELL|OPBARPRC|OPBARSELLP|ONOW|ODATEEXP");
                }
                else
                {
                    sw.WriteLine(@"DetailNum|Custid|A_pbarbuy|S_buycost|A_pbarsell|S_sellcost|A_pbarprc|S_buyprice|" +
                                   @"A_sellprice|S_sellprice|A_sellprc2|S_sellprc2|A_specialprice|S_specialprice|A_specialpricep|S_specialpricep|" +
                                   @"A_finalprice|S_finalprice|A_pbar|Upc");
                }
                // lnTotalrecs is the row count from Fill, and lnPrintedrecs counts the lines
                // written. Both go to the statistics call; they are equal whenever the loop
                // completes.
                lnTotalrecs = dtData.Rows.Count;
                lnPrintedrecs = 0;

                // A client line holds only detailnum and custid; a firm line holds every column of
                // its header. custid keeps its surrounding quotes.
                for (var i = 0; i <= dtData.Rows.Count - 1; i++)
                {
                    if (tlPriderenfile == true)
                    {
                        sw.WriteLine(
                                Convert.ToString(dtData.Rows[i]["detailnum"]).Trim() + @"|" +
                                Convert.ToString(dtData.Rows[i]["custid"]).Trim());
                    }
                    else
                    {
                        // Values follow the firm header's order. Convert.ToString turns DBNull
                        // into an empty string, so a null amount leaves an empty field between two
                        // pipes.
                        sw.WriteLine(string.Join(@"|", new[] { "detailnum", "custid", "a_pbarbuy", "s_buycost", "a_pbarsell", "s_sellcost", "a_pbarprc", "s_buyprice",
                                "a_sellprice", "s_sellprice", "a_sellprc2", "s_sellprc2", "a_specialprice", "s_specialprice", "a_specialpricep", "s_specialpricep",
                                "a_finalprice", "s_finalprice", "a_pbar", "upc" }.Select(lcColumn => Convert.ToString(dtData.Rows[i][lcColumn]).Trim())));
                    }
                    ++lnPrintedrecs;
                }
                // Closing flushes buffered text. This must happen before FileInfo reads the length
                // below, or the recorded size would miss unflushed data.
                if (sw != null)
                {
                    sw.Close();    // release the file resource on disk
                }
                // The path is handed out only after the file is complete and closed.
                tcProductfile = cFileName;
                if (tlPriderenfile == true)
                {
                    // The statistics record a label, the file name joined to the trimmed
                    // tcVersionnumber with '|', both counts, and the file's size and last write
                    // time. tcVersionnumber must not be null, since Trim is called on it.
                    loLdcommon.setUserImportFilesstat(DateTime.Now, 
                         "Client File Export",
                         cFileName.Trim() + "|" + tcVersionnumber.Trim(), "|", "|",
                         0, lnTotalrecs, lnPrintedrecs,
                         new System.IO.FileInfo(cFileName).Length, System.IO.File.GetLastWriteTime(cFileName),0,0.0000);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now,
                         "Firm File Export",
                         cFileName.Trim() + "|" + tcVersionnumber.Trim(), "|", "|",
                         0, lnTotalrecs, lnPrintedrecs,
                         new System.IO.FileInfo(cFileName).Length, System.IO.File.GetLastWriteTime(cFileName),0,0.0000);
                }
                // On success the message ends with the row count, e.g. "SUCCESSFULLY 42" for 42
                // rows.
                loLdcommon.gcErrormessage = "Export file created SUCCESSFULLY " + dtData.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                sw?.Dispose();
                sw = null;
                return dtData;

            }
            catch (Exception ex)
            {
                // operationsline stays 0 unless the stack trace matches
                // GeneralRegex.operationsprocline at a position past its start. In that case the
                // text after the first '.cs:ln' is parsed as the line number.
                int operationsline = 0;
                if (Regex.IsMatch(ex.StackTrace, GeneralRegex.operationsprocline))
                {
                    if (Regex.Match(ex.StackTrace, GeneralRegex.operationsprocline).Index > 0)
                    {
                        operationsline = Convert.ToInt32(ex.StackTrace.Substring(
                                      ex.StackTrace.IndexOf(".cs:ln", 0) + 6));
                    }
                }
                // The message joins the exception text, this method's name taken through
                // reflection, and the parsed line number.
                loLdcommon.gcErrormessage = "Error Message: " + ex.Message + Environment.NewLine + "Method: " +
                       System.Reflection.MethodBase.GetCurrentMethod().Name + @" at processing line: " +
                       operationsline.ToString();
                // Unlike the folder failure, this entry carries the firm, the user and the SQL
                // built so far, which is partial if the exception came before the query was
                // complete.
                loLdcommon.WriteToErrorLog("Invexchangeenabled", ex.StackTrace, loLdcommon.gcErrormessage,
                                         loLdcommon.gcFirmnumber, loLdcommon.gcUserid, insertsql);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Closing frees a partly written file on disk. The file stays where it is, but the
                // caller receives no path for it.
                if (sw != null)
                {
                    sw.Close();    // release the file resource on disk
                }
                sw?.Dispose();
                sw = null;
                tcProductfile = null;
                return null;

            }
            finally
            {
                // finally runs on every exit from the try: success, folder failure or exception.
                // Afterwards loLdcommon holds no connection or adapter, so the caller must set a
                // new connection before the next call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Cleans a comma list of firm numbers into an SQL IN list. Brackets and single quotes
        /// become spaces, and each piece is trimmed. Pieces that are not made only of word
        /// characters (letters, digits, underscore) are dropped, and empty pieces with them.
        /// </summary>
        private static string Firmfilterlist(string tcFirmfilter)
        {
            // Example: "('01', '02',x-y)" splits into 01, 02 and x-y. x-y fails the pattern
            // because of the hyphen, leaving 01 and 02.
            var firms = tcFirmfilter.Replace("(", " ").Replace(")", " ").Replace("'", " ").Split(',')
                .Select(x => x.Trim())
                .Where(x => Regex.IsMatch(x, @"^\w+$"))
                .ToList();
            // Surviving pieces give "(01,02)". When none survive, "(NULL)" is returned; "branchnum
            // in(NULL)" matches no row, so the export comes out empty rather than unfiltered.
            return firms.Count > 0 ? "(" + string.Join(",", firms) + ")" : "(NULL)";
        }
    }
}
