/*
 * Exports per-scrip margin settings to two comma-separated text files and returns the rows it
 * read. Rows come from a firm-specific companies table, plus default-enabled scrips from the
 * shared companies and fno_companies tables. The method first checks that the caller's connection
 * is open and that the process bitness suits the OS. It then settles the output folder, builds two
 * timestamped file names and runs one three-part union query. It writes a header and one line per
 * row to each file, then records import statistics for both files. On failure it leaves a message
 * in loLdcommon.gcErrormessage, logs it and returns null instead of throwing, and the finally
 * block disposes the shared adapter and connection on every path.
 */
using System;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
namespace zalvolin
{
    public partial class now_prideren_ctclexport:BLL.BllDisposable
    {
        /// <summary>
        /// On success it returns the filled table and both out paths, with the exported row count
        /// in loLdcommon.gcErrormessage. On failure it returns null, both out paths are null, and
        /// the reason is in gcErrormessage. tdTransactiondate only selects default-enabled scrips
        /// whose MTFDEFAULTFROMDATE to MTFDEFAULTTODATE range covers it, and tcVersionnumber is
        /// only appended to the names recorded in the statistics.
        /// </summary>
        public DataTable CompanyMtfHaircut(string tcFilepath, ldclasslibrary loLdcommon, string tcExchangeOperation, out string tcProductfile, string tcVersionnumber, bool tlPriderenfile, DateTime tdTransactiondate, out string tcSpecialproductfile)
        {

            // Both writers are declared outside the try so the catch can close whichever one was
            // opened before a failure.
            StreamWriter foLogWriter = null;
            StreamWriter foLogWriter1 = null;
            // Kept outside the try so the error log in the catch can include the query text that
            // was being run when the failure happened.
            string lcSQLStatement = string.Empty;


            try
            {//open database connection if connection state is close
                // The method never opens the connection; the caller must hand over an open one.
                // Even on this early return the finally block still disposes it and sets it to
                // null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "now_prideren_ctclexport.CompanyMtfHaircut : Connection failed ..";
                    tcProductfile = null;
                    tcSpecialproductfile = null;
                    return null;
                }

                #region : check plateform is x64
                if (Environment.Is64BitOperatingSystem)
                {//check currently running server is x64 
                    // Only a 32-bit process on a 64-bit OS is refused; on a 32-bit OS this check
                    // is skipped and the export goes ahead.
                    if (Environment.Is64BitProcess == false)
                    {//check server is x32 running in x64 plateform
                        loLdcommon.gcErrormessage = "now_prideren_ctclexport.CompanyMtfHaircut : 32-bit version is running on 64-bit server";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcProductfile = null;
                        tcSpecialproductfile = null;
                        return null;
                    }
                }

                #endregion

                #region : Check for output path, creates if not exist
                // A null path throws on Trim and ends in the outer catch. An empty or
                // whitespace-only path falls back to the user's temp folder, which
                // Path.GetTempPath returns with a trailing separator.
                if (tcFilepath.Trim() == "")
                {
                    tcFilepath = System.IO.Path.GetTempPath();
                }
                else
                {
                    // TrimEnd strips every trailing separator and one is added back, so "C:\out\\"
                    // and "C:\out" both become "C:\out\". The file names below rely on this single
                    // trailing separator.
                    tcFilepath = tcFilepath.Trim().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }
                if (!Directory.Exists(tcFilepath))
                {// create directory if not exist
                    // A folder that cannot be created is handled here with its own message and
                    // early return, so the outer catch never sees this failure and no file or
                    // query work is attempted.
                    try
                    {
                        Directory.CreateDirectory(tcFilepath);
                    }
                    catch (Exception ex)
                    {
                        if (Regex.IsMatch(ex.StackTrace, @"\.cs"))
                        {
                            if (Regex.Match(ex.StackTrace, @"\.cs").Index > 0)
                            {
                                string lcLineNumber = ex.StackTrace.Substring((ex.StackTrace.IndexOf(@"\.cs", 0)) + 6);
                            }
                        }
                        loLdcommon.gcErrormessage = "now_prideren_ctclexport.CompanyMtfHaircut : " + tcFilepath + " - Error : ";
                        loLdcommon.WriteToErrorLog("now_prideren_ctclexport", ex.StackTrace, loLdcommon.gcErrormessage, "", @"\", lcSQLStatement);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        tcProductfile = null;
                        tcSpecialproductfile = null;
                        return null;
                    }
                }

                #endregion

                #region : Generate output file name
                string lcFileName = string.Empty;
                // Both branches build the same name. tlPriderenfile changes only the label recorded
                // in the import statistics, not the file name.
                if (tlPriderenfile)
                {
                    if (tcExchangeOperation.Trim() == "NSE")
                    {
                        // The folder is joined to the name with no separator: tcFilepath ends
                        // with one by now. The name is the prefix, the exchange and the user id,
                        // followed by a timestamp to the second.
                        lcFileName = tcFilepath + @"Omnecm." + tcExchangeOperation.Trim() + "_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt";
                    }
                    else
                    {
                        lcFileName = tcFilepath + @"Omnefuo." + tcExchangeOperation.Trim() + "_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt";
                    }
                }
                else
                {
                    if (tcExchangeOperation.Trim() == "NSE")
                    {
                        lcFileName = tcFilepath + @"Omnecm." + tcExchangeOperation.Trim() + "_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt";
                    }
                    else
                    {
                        lcFileName = tcFilepath + @"Omnefuo." + tcExchangeOperation.Trim() + "_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt";
                    }
                }
                // The second file differs from the first only in its prefix: "Omnefum." when the
                // exchange is "NSE", "Omnefub." otherwise. The exchange is trimmed before
                // comparing, so " NSE " also matches. Each name takes its own DateTime.Now
                // reading, so the two timestamps can differ if the clock passes a second between
                // them. A second run by the same user and exchange within one second yields the
                // same names, and the StreamWriter constructor overwrites an existing file.
                string lcFileName1 = string.Empty;
                if (tlPriderenfile)
                {//generate file name if it is omenvirta
                    if (tcExchangeOperation.Trim() == "NSE")
                    {
                        lcFileName1 = tcFilepath + @"Omnefum." + tcExchangeOperation.Trim() + "_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt";
                    }
                    else
                    {
                        lcFileName1 = tcFilepath + @"Omnefub." + tcExchangeOperation.Trim() + "_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt";
                    }
                }
                else
                {
                    if (tcExchangeOperation.Trim() == "NSE")
                    {
                        lcFileName1 = tcFilepath + @"Omnefum." + tcExchangeOperation.Trim() + "_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt";
                    }
                    else
                    {
                        lcFileName1 = tcFilepath + @"Omnefub." + tcExchangeOperation.Trim() + "_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt";
                    }
                }
                #endregion
                //create table and headings here.

                DataTable loDataTable = new DataTable();

                // The two branches send the same query apart from whitespace, so a change to one
                // must be copied to the other.
                if (tcExchangeOperation.Trim() == "NSE")
                {// fetching data from database
                    // Part one reads the firm's own table, named by gcFirmnumber plus
                    // "_companies". It takes rows where any ESL flag is 'Y',
                    // ANNUALISED_PER_AVG_CVAR is at least 25, MTF_CONCENTRATION_MRGN_RATE is 100,
                    // or MTFENABLEDEFAULT is above 0. A null COMPANY_ESL_FLG falls back to
                    // SECTOR_ESL_FLG. Nulls in asm_gsm_flg, ISPROMOMTF and the three MAX_ limits
                    // become 0.
                    lcSQLStatement = "select SCRIP_CD, EASIE_LIQUIDATION_PERIOD, PROMO_PA, CLIENT_PA, MF_SHARE_SCRIP_FLG, BASE_MTF_CASH_MARGIN_RATE, BASE_MTF_FNO_MARGIN_RATE, ISIN_CODE, ";
                    lcSQLStatement += "SCRIP_GROUP_NAME, DEL_QTY_PER, DELIVERABLE_VALUE, UPSIDE_CIRCUIT, DOWNSIDE_CIRCUIT, MTF_CONCENTRATION_MRGN_RATE, MTF_LC_PER, MTF_SCRIPWISE_LIMIT, MTF_POA_MRGN_RATE, IIN_AMT_THRESHOLD, ANNUALISED_PER_AVG_CVAR, MIN_CASH_MTF_LC_PER, CVAR_ESL_FLG, ";
                    lcSQLStatement += "case when COMPANY_ESL_FLG is null then SECTOR_ESL_FLG else COMPANY_ESL_FLG end as COMPANY_ESL_FLG,";
                    lcSQLStatement += "case when asm_gsm_flg is null then 0.00 else asm_gsm_flg end as asm_gsm_flg,";
                    lcSQLStatement += "case when ISPROMOMTF is null then 0 else ISPROMOMTF end as ISPROMOMTF,MTFENABLEDEFAULT,";
                    lcSQLStatement += "case when MAX_CASH_MTF_LC_PER is null then 0 else MAX_CASH_MTF_LC_PER end as MAX_CASH_MTF_LC_PER,case when MAX_CASH_MTF_LC_AMT is null then 0 else MAX_CASH_MTF_LC_AMT end as MAX_CASH_MTF_LC_AMT,";
                    lcSQLStatement += "case when MAX_FNO_MTF_LC_PER is null then 0 else MAX_FNO_MTF_LC_PER end as MAX_FNO_MTF_LC_PER,ASM_STAGE,GSM_STAGE from " + loLdcommon.gcFirmnumber + "_companies ";
                    lcSQLStatement += "where (COMPANY_ESL_FLG = 'Y' or SECTOR_ESL_FLG = 'Y' or ANNUALISED_PER_AVG_CVAR >= 25 or MTF_CONCENTRATION_MRGN_RATE=100) or MTFENABLEDEFAULT >0";
                    // Part two adds scrips from the shared companies table with MTFENABLEDEFAULT =
                    // -1 that part one did not pick. It keeps only those whose default range
                    // covers the transaction date, whose eff_to_dt equals the latest eff_to_dt of
                    // either shared table, and whose fno_stk is '1'. Most columns are fixed:
                    // MTF_LC_PER and MIN_CASH_MTF_LC_PER are -1, CLIENT_PA and the limits 0,
                    // CVAR_ESL_FLG 'Y', the rest null. Every part must list the same columns in
                    // the same order for the union to work.
                    lcSQLStatement += " union select SCRIP_CD, null as EASIE_LIQUIDATION_PERIOD, null as PROMO_PA, 0 as CLIENT_PA, null as MF_SHARE_SCRIP_FLG,null as BASE_MTF_CASH_MARGIN_RATE, ";
                    lcSQLStatement += "null as BASE_MTF_FNO_MARGIN_RATE, null as ISIN_CODE, null as SCRIP_GROUP_NAME, null as DEL_QTY_PER, null as DELIVERABLE_VALUE, ";
                    lcSQLStatement += "null as UPSIDE_CIRCUIT, null as DOWNSIDE_CIRCUIT, null as MTF_CONCENTRATION_MRGN_RATE, -1 as MTF_LC_PER, null as MTF_SCRIPWISE_LIMIT, null as MTF_POA_MRGN_RATE, null as IIN_AMT_THRESHOLD,null as ANNUALISED_PER_AVG_CVAR, -1 as MIN_CASH_MTF_LC_PER, 'Y' as CVAR_ESL_FLG, null as COMPANY_ESL_FLG,0.00 as asm_gsm_flg,0 as ISPROMOMTF,MTFENABLEDEFAULT,0 as MAX_CASH_MTF_LC_PER,0 as MAX_CASH_MTF_LC_AMT ,0 as MAX_FNO_MTF_LC_PER,null as ASM_STAGE,null as GSM_STAGE";
                    lcSQLStatement += " from companies where MTFENABLEDEFAULT =-1 and scrip_cd not in(select SCRIP_CD from " + loLdcommon.gcFirmnumber + "_companies ";
                    lcSQLStatement += "where (COMPANY_ESL_FLG = 'Y' or SECTOR_ESL_FLG = 'Y' or ANNUALISED_PER_AVG_CVAR >= 25 or MTF_CONCENTRATION_MRGN_RATE=100) or MTFENABLEDEFAULT >0) and '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' between MTFDEFAULTFROMDATE and MTFDEFAULTTODATE ";
                    lcSQLStatement += " and (eff_to_dt=(select max(eff_to_dt) from companies) or eff_to_dt=(select max(eff_to_dt) from fno_companies)) and fno_stk in ('1') ";
                    // Part three repeats part two against fno_companies. Apart from SCRIP_CD,
                    // every column in parts two and three is a constant or MTFENABLEDEFAULT, which
                    // is -1 there. A scrip found in both shared tables therefore gives identical
                    // rows, and UNION keeps only one of them.
                    lcSQLStatement += " union select distinct SCRIP_CD/*same scrip and isin may appear for past and latest effective period*/, null as EASIE_LIQUIDATION_PERIOD, null as PROMO_PA, 0 as CLIENT_PA, null as MF_SHARE_SCRIP_FLG,null as BASE_MTF_CASH_MARGIN_RATE, ";
                    lcSQLStatement += "null as BASE_MTF_FNO_MARGIN_RATE, null as ISIN_CODE, null as SCRIP_GROUP_NAME, null as DEL_QTY_PER, null as DELIVERABLE_VALUE, ";
                    lcSQLStatement += "null as UPSIDE_CIRCUIT, null as DOWNSIDE_CIRCUIT, null as MTF_CONCENTRATION_MRGN_RATE, -1 as MTF_LC_PER, null as MTF_SCRIPWISE_LIMIT, null as MTF_POA_MRGN_RATE, null as IIN_AMT_THRESHOLD,null as ANNUALISED_PER_AVG_CVAR, -1 as MIN_CASH_MTF_LC_PER, 'Y' as CVAR_ESL_FLG, null as COMPANY_ESL_FLG,0.00 as asm_gsm_flg,0 as ISPROMOMTF,MTFENABLEDEFAULT,0 as MAX_CASH_MTF_LC_PER,0 as MAX_CASH_MTF_LC_AMT ,0 as MAX_FNO_MTF_LC_PER,null as ASM_STAGE,null as GSM_STAGE";
                    lcSQLStatement += "  from fno_companies where MTFENABLEDEFAULT =-1 and '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' between MTFDEFAULTFROMDATE and MTFDEFAULTTODATE ";
                    lcSQLStatement += "  and (eff_to_dt=(select max(eff_to_dt) from companies) or eff_to_dt=(select max(eff_to_dt) from fno_companies)) and fno_stk in ('1') and scrip_cd not in(select SCRIP_CD from " + loLdcommon.gcFirmnumber + "_companies ";
                    lcSQLStatement += "where (COMPANY_ESL_FLG = 'Y' or SECTOR_ESL_FLG = 'Y' or ANNUALISED_PER_AVG_CVAR >= 25 or MTF_CONCENTRATION_MRGN_RATE=100) or MTFENABLEDEFAULT >0)";
                }
                else
                {// fetching data from database
                    lcSQLStatement = "select SCRIP_CD, EASIE_LIQUIDATION_PERIOD, PROMO_PA, CLIENT_PA, MF_SHARE_SCRIP_FLG, BASE_MTF_CASH_MARGIN_RATE, BASE_MTF_FNO_MARGIN_RATE, ISIN_CODE, ";
                    lcSQLStatement += "SCRIP_GROUP_NAME, DEL_QTY_PER, DELIVERABLE_VALUE, UPSIDE_CIRCUIT, DOWNSIDE_CIRCUIT, MTF_CONCENTRATION_MRGN_RATE, MTF_LC_PER, MTF_SCRIPWISE_LIMIT, MTF_POA_MRGN_RATE, IIN_AMT_THRESHOLD, ANNUALISED_PER_AVG_CVAR, MIN_CASH_MTF_LC_PER, CVAR_ESL_FLG, ";
                    lcSQLStatement += "case when COMPANY_ESL_FLG is null then SECTOR_ESL_FLG else COMPANY_ESL_FLG end as COMPANY_ESL_FLG,";
                    lcSQLStatement += "case when asm_gsm_flg is null then 0.00 else asm_gsm_flg end as asm_gsm_flg,";
                    lcSQLStatement += "case when ISPROMOMTF is null then 0 else ISPROMOMTF end as ISPROMOMTF,MTFENABLEDEFAULT,";
                    lcSQLStatement += "case when MAX_CASH_MTF_LC_PER is null then 0 else MAX_CASH_MTF_LC_PER end as MAX_CASH_MTF_LC_PER,case when MAX_CASH_MTF_LC_AMT is null then 0 else MAX_CASH_MTF_LC_AMT end as MAX_CASH_MTF_LC_AMT,";
                    lcSQLStatement += "case when MAX_FNO_MTF_LC_PER is null then 0 else MAX_FNO_MTF_LC_PER end as MAX_FNO_MTF_LC_PER,ASM_STAGE,GSM_STAGE from " + loLdcommon.gcFirmnumber + "_companies ";
                    lcSQLStatement += "where (COMPANY_ESL_FLG = 'Y' or SECTOR_ESL_FLG = 'Y' or ANNUALISED_PER_AVG_CVAR >= 25 or MTF_CONCENTRATION_MRGN_RATE=100) or MTFENABLEDEFAULT >0";
                    lcSQLStatement += " union select SCRIP_CD, null as EASIE_LIQUIDATION_PERIOD, null as PROMO_PA, 0 as CLIENT_PA, null as MF_SHARE_SCRIP_FLG,null as BASE_MTF_CASH_MARGIN_RATE, ";
                    lcSQLStatement += "null as BASE_MTF_FNO_MARGIN_RATE, null as ISIN_CODE, null as SCRIP_GROUP_NAME, null as DEL_QTY_PER, null as DELIVERABLE_VALUE, ";
                    lcSQLStatement += "null as UPSIDE_CIRCUIT, null as DOWNSIDE_CIRCUIT, null as MTF_CONCENTRATION_MRGN_RATE, -1 as MTF_LC_PER, null as MTF_SCRIPWISE_LIMIT, null as MTF_POA_MRGN_RATE, null as IIN_AMT_THRESHOLD,null as ANNUALISED_PER_AVG_CVAR, -1 as MIN_CASH_MTF_LC_PER, 'Y' as CVAR_ESL_FLG, null as COMPANY_ESL_FLG,0.00 as asm_gsm_flg,0 as ISPROMOMTF,MTFENABLEDEFAULT,0 as MAX_CASH_MTF_LC_PER,0 as MAX_CASH_MTF_LC_AMT ,0 as MAX_FNO_MTF_LC_PER,null as ASM_STAGE,null as GSM_STAGE";
                    lcSQLStatement += " from companies where MTFENABLEDEFAULT =-1 and scrip_cd not in(select SCRIP_CD from " + loLdcommon.gcFirmnumber + "_companies ";
                    lcSQLStatement += "where (COMPANY_ESL_FLG = 'Y' or SECTOR_ESL_FLG = 'Y' or ANNUALISED_PER_AVG_CVAR >= 25 or MTF_CONCENTRATION_MRGN_RATE=100) or MTFENABLEDEFAULT >0) and '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' between MTFDEFAULTFROMDATE and MTFDEFAULTTODATE ";
                    lcSQLStatement += " and (eff_to_dt=(select max(eff_to_dt) from companies) or eff_to_dt=(select max(eff_to_dt) from fno_companies)) and fno_stk in ('1')";
                    lcSQLStatement += " union select distinct SCRIP_CD/*same scrip and isin may appear for past and latest effective period*/, null as EASIE_LIQUIDATION_PERIOD, null as PROMO_PA, 0 as CLIENT_PA, null as MF_SHARE_SCRIP_FLG,null as BASE_MTF_CASH_MARGIN_RATE, ";
                    lcSQLStatement += "null as BASE_MTF_FNO_MARGIN_RATE, null as ISIN_CODE, null as SCRIP_GROUP_NAME, null as DEL_QTY_PER, null as DELIVERABLE_VALUE, ";
                    lcSQLStatement += "null as UPSIDE_CIRCUIT, null as DOWNSIDE_CIRCUIT, null as MTF_CONCENTRATION_MRGN_RATE, -1 as MTF_LC_PER, null as MTF_SCRIPWISE_LIMIT, null as MTF_POA_MRGN_RATE, null as IIN_AMT_THRESHOLD,null as ANNUALISED_PER_AVG_CVAR, -1 as MIN_CASH_MTF_LC_PER, 'Y' as CVAR_ESL_FLG, null as COMPANY_ESL_FLG,0.00 as asm_gsm_flg,0 as ISPROMOMTF,MTFENABLEDEFAULT,0 as MAX_CASH_MTF_LC_PER,0 as MAX_CASH_MTF_LC_AMT ,0 as MAX_FNO_MTF_LC_PER,null as ASM_STAGE,null as GSM_STAGE";
                    lcSQLStatement += "  from fno_companies where MTFENABLEDEFAULT =-1 and '" + tdTransactiondate.ToString("dd-MMM-yyyy") + "' between MTFDEFAULTFROMDATE and MTFDEFAULTTODATE ";
                    lcSQLStatement += "  and (eff_to_dt=(select max(eff_to_dt) from companies) or eff_to_dt=(select max(eff_to_dt) from fno_companies)) and fno_stk in ('1') and scrip_cd not in(select SCRIP_CD from " + loLdcommon.gcFirmnumber + "_companies ";
                    lcSQLStatement += "where (COMPANY_ESL_FLG = 'Y' or SECTOR_ESL_FLG = 'Y' or ANNUALISED_PER_AVG_CVAR >= 25 or MTF_CONCENTRATION_MRGN_RATE=100) or MTFENABLEDEFAULT >0)";
                }
                // The adapter is stored on loLdcommon, where the finally block disposes it. Fill
                // names the columns after the select aliases, and the loop below reads them by
                // those names.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSQLStatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDataTable);

                #region Create Headers
                // The files are created only after the query has succeeded, so a database error
                // leaves no output files behind. Both files get the same header text whatever the
                // exchange.
                foLogWriter = new StreamWriter(lcFileName);
                foLogWriter1 = new StreamWriter(lcFileName1);
                if (tcExchangeOperation.Trim() == "NSE")
                {
                    foLogWriter.WriteLine("SCRIP_CD,EASIE_LIQ_PER,PROMO_MARGIN,CLIENT_MARGIN,MF_SHARE_SCRIP_FLG,BASE_MTF_CASH_MARGIN_RATE,BASE_MTF_FNO_MARGIN_RATE," +
                    "ISIN_CODE,SCRIP_GROUP_NAME,DEL_QTY_PER,DELIVERABLE_VALUE,UPSIDE_CIRCUIT,DOWNSIDE_CIRCUIT,MTF_CONCENTRATION_MRGN_RATE,MTF_LC_PER,MTF_SCRIPWISE_LIMIT,MTF_POA_MRGN_RATE," +
                    "IIN_AMT_THRESHOLD,ANNUALISED_PER_AVG_CVAR,MIN_CASH_MTF_LC_PER,CVAR_ESL_FLG,COMPANY_ESL_FLG,ASM_GSM_FLG,ISPROMOMTF,MTFENABLEDEFAULT" +
                    ",MAX_CASH_MTF_LC_PER,MAX_CASH_MTF_LC_AMT,MAX_FNO_MTF_LC_PER,ASM_STAGE,GSM_STAGE");
                }
                else
                {
                    foLogWriter.WriteLine("SCRIP_CD,EASIE_LIQ_PER,PROMO_MARGIN,CLIENT_MARGIN,MF_SHARE_SCRIP_FLG,BASE_MTF_CASH_MARGIN_RATE,BASE_MTF_FNO_MARGIN_RATE," +
                    "ISIN_CODE,SCRIP_GROUP_NAME,DEL_QTY_PER,DELIVERABLE_VALUE,UPSIDE_CIRCUIT,DOWNSIDE_CIRCUIT,MTF_CONCENTRATION_MRGN_RATE,MTF_LC_PER,MTF_SCRIPWISE_LIMIT,MTF_POA_MRGN_RATE," +
                    "IIN_AMT_THRESHOLD,ANNUALISED_PER_AVG_CVAR,MIN_CASH_MTF_LC_PER,CVAR_ESL_FLG,COMPANY_ESL_FLG,ASM_GSM_FLG,ISPROMOMTF,MTFENABLEDEFAULT" +
                    ",MAX_CASH_MTF_LC_PER,MAX_CASH_MTF_LC_AMT,MAX_FNO_MTF_LC_PER,ASM_STAGE,GSM_STAGE");
                }


                if (tcExchangeOperation.Trim() == "NSE")
                {
                    foLogWriter1.WriteLine("SCRIP_CD,EASIE_LIQ_PER,PROMO_MARGIN,CLIENT_MARGIN,MF_SHARE_SCRIP_FLG,BASE_MTF_CASH_MARGIN_RATE,BASE_MTF_FNO_MARGIN_RATE," +
                    "ISIN_CODE,SCRIP_GROUP_NAME,DEL_QTY_PER,DELIVERABLE_VALUE,UPSIDE_CIRCUIT,DOWNSIDE_CIRCUIT,MTF_CONCENTRATION_MRGN_RATE,MTF_LC_PER,MTF_SCRIPWISE_LIMIT,MTF_POA_MRGN_RATE," +
                    "IIN_AMT_THRESHOLD,ANNUALISED_PER_AVG_CVAR,MIN_CASH_MTF_LC_PER,CVAR_ESL_FLG,COMPANY_ESL_FLG,ASM_GSM_FLG,ISPROMOMTF,MTFENABLEDEFAULT" +
                    ",MAX_CASH_MTF_LC_PER,MAX_CASH_MTF_LC_AMT,MAX_FNO_MTF_LC_PER,ASM_STAGE,GSM_STAGE");
                }
                else
                {
                    foLogWriter1.WriteLine("SCRIP_CD,EASIE_LIQ_PER,PROMO_MARGIN,CLIENT_MARGIN,MF_SHARE_SCRIP_FLG,BASE_MTF_CASH_MARGIN_RATE,BASE_MTF_FNO_MARGIN_RATE," +
                    "ISIN_CODE,SCRIP_GROUP_NAME,DEL_QTY_PER,DELIVERABLE_VALUE,UPSIDE_CIRCUIT,DOWNSIDE_CIRCUIT,MTF_CONCENTRATION_MRGN_RATE,MTF_LC_PER,MTF_SCRIPWISE_LIMIT,MTF_POA_MRGN_RATE," +
                    "IIN_AMT_THRESHOLD,ANNUALISED_PER_AVG_CVAR,MIN_CASH_MTF_LC_PER,CVAR_ESL_FLG,COMPANY_ESL_FLG,ASM_GSM_FLG,ISPROMOMTF,MTFENABLEDEFAULT" +
                    ",MAX_CASH_MTF_LC_PER,MAX_CASH_MTF_LC_AMT,MAX_FNO_MTF_LC_PER,ASM_STAGE,GSM_STAGE");
                }
                #endregion

                // The loop skips no row, so liCurrLine ends equal to liTotalCount. An empty result
                // gives two header-only files and counts of 0 in the statistics.
                Int64 liTotalCount = loDataTable.Rows.Count;
                Int64 liCurrLine = 0;
                #region : for loop to write
                for (int i = 0; i <= loDataTable.Rows.Count - 1; i++)
                {
                    #region : write DataRow to File handle
                    // For NSE each eligible-stock row is MF_SHARE_SCRIP_FLG, SCRIP_CD,
                    // COMPANY_ESL_FLG. For other exchanges SCRIP_CD is left out. The two
                    // tlPriderenfile branches write the same line.
                    if (tcExchangeOperation.Trim() == "NSE")
                    {
                        if (tlPriderenfile)
                        {
                            foLogWriter.WriteLine(Convert.ToString(loDataTable.Rows[i]["MF_SHARE_SCRIP_FLG"]).Trim() + "," + Convert.ToString(loDataTable.Rows[i]["SCRIP_CD"]).Trim() + "," + Convert.ToString(loDataTable.Rows[i]["COMPANY_ESL_FLG"]));
                        }
                        else
                        {
                            foLogWriter.WriteLine(Convert.ToString(loDataTable.Rows[i]["MF_SHARE_SCRIP_FLG"]).Trim() + "," + Convert.ToString(loDataTable.Rows[i]["SCRIP_CD"]).Trim() + "," + Convert.ToString(loDataTable.Rows[i]["COMPANY_ESL_FLG"]));
                        }

                    }
                    else
                    {
                        if (tlPriderenfile)
                        {
                            foLogWriter.WriteLine(Convert.ToString(loDataTable.Rows[i]["MF_SHARE_SCRIP_FLG"]).Trim() + "," + Convert.ToString(loDataTable.Rows[i]["COMPANY_ESL_FLG"]));
                        }
                        else
                        {
                            foLogWriter.WriteLine(Convert.ToString(loDataTable.Rows[i]["MF_SHARE_SCRIP_FLG"]).Trim() + "," + Convert.ToString(loDataTable.Rows[i]["COMPANY_ESL_FLG"]));
                        }
                    }

                    // The second file carries SCRIP_GROUP_NAME where the first carries
                    // COMPANY_ESL_FLG. Convert.ToString turns a database null into an empty
                    // string. For example, a part-two row for scrip ABC has null
                    // MF_SHARE_SCRIP_FLG and SCRIP_GROUP_NAME, so on "NSE" its second-file line is
                    // ",ABC,". The last field of each line is not trimmed.
                    if (tcExchangeOperation.Trim() == "NSE")
                    {
                        if (tlPriderenfile)
                        {
                            foLogWriter1.WriteLine(Convert.ToString(loDataTable.Rows[i]["MF_SHARE_SCRIP_FLG"]).Trim() + "," + Convert.ToString(loDataTable.Rows[i]["SCRIP_CD"]).Trim() + "," + Convert.ToString(loDataTable.Rows[i]["SCRIP_GROUP_NAME"]));
                        }
                        else
                        {
                            foLogWriter1.WriteLine(Convert.ToString(loDataTable.Rows[i]["MF_SHARE_SCRIP_FLG"]).Trim() + "," + Convert.ToString(loDataTable.Rows[i]["SCRIP_CD"]).Trim() + "," + Convert.ToString(loDataTable.Rows[i]["SCRIP_GROUP_NAME"]));
                        }

                    }
                    else
                    {
                        if (tlPriderenfile)
                        {
                            foLogWriter1.WriteLine(Convert.ToString(loDataTable.Rows[i]["MF_SHARE_SCRIP_FLG"]).Trim() + "," + Convert.ToString(loDataTable.Rows[i]["SCRIP_GROUP_NAME"]));
                        }
                        else
                        {
                            foLogWriter1.WriteLine(Convert.ToString(loDataTable.Rows[i]["MF_SHARE_SCRIP_FLG"]).Trim() + "," + Convert.ToString(loDataTable.Rows[i]["SCRIP_GROUP_NAME"]));
                        }
                    }


                    #endregion
                    liCurrLine++;
                }
                #endregion

                // The writers must be closed before the statistics are recorded. Closing flushes
                // buffered text, so the FileInfo length and last write time read next match the
                // finished files.
                if (foLogWriter != null)
                    foLogWriter.Close();

                if (foLogWriter1 != null)
                    foLogWriter1.Close();

                #region : log users action
                // The recorded name is the file path with "\" and the version appended. For
                // example, "C:\out\Omnecm.NSE_u1_<timestamp>.txt" with version "3" becomes
                // "C:\out\Omnecm.NSE_u1_<timestamp>.txt\3". The label is "EDPF_" plus the exchange
                // when tlPriderenfile is set, and "ProductEligibleStocks_" plus the exchange
                // otherwise.
                if (tlPriderenfile)
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "EDPF_" + tcExchangeOperation.Trim(), lcFileName.Trim() + @"\" + tcVersionnumber.Trim(), @"\", @"\", 0, liTotalCount, liCurrLine, new FileInfo(lcFileName).Length, File.GetLastWriteTime(lcFileName), 0, 0);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "ProductEligibleStocks_" + tcExchangeOperation.Trim(), lcFileName.Trim() + @"\" + tcVersionnumber.Trim(), @"\", @"\", 0, liTotalCount, liCurrLine, new FileInfo(lcFileName).Length, File.GetLastWriteTime(lcFileName), 0, 0);
                }

                // The same row counts are recorded for the second file, labelled "ESPF_" or
                // "ProductEligibleStocksConc_" by the same flag.
                if (tlPriderenfile)
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "ESPF_" + tcExchangeOperation.Trim(), lcFileName1.Trim() + @"\" + tcVersionnumber.Trim(), @"\", @"\", 0, liTotalCount, liCurrLine, new FileInfo(lcFileName1).Length, File.GetLastWriteTime(lcFileName1), 0, 0);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(DateTime.Now, "ProductEligibleStocksConc_" + tcExchangeOperation.Trim(), lcFileName1.Trim() + @"\" + tcVersionnumber.Trim(), @"\", @"\", 0, liTotalCount, liCurrLine, new FileInfo(lcFileName1).Length, File.GetLastWriteTime(lcFileName1), 0, 0);
                }
                #endregion

                // The out paths are set only on this success path; every failure path sets them to
                // null.
                tcProductfile = lcFileName;
                tcSpecialproductfile = lcFileName1;
                // On success gcErrormessage holds the exported count, so callers read both success
                // and failure text from the same field.
                loLdcommon.gcErrormessage = "Total number of records exported :" + loDataTable.Rows.Count.ToString();

                //close data connection 
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                #region clear objects

                // The writers were already closed above. Disposing and nulling them here leaves
                // nothing open for the catch to close if a later step throws.
                if (foLogWriter != null)
                {
                    foLogWriter.Dispose();
                }
                if (foLogWriter1 != null)
                {
                    foLogWriter1.Dispose();
                }
                foLogWriter = null;
                foLogWriter1 = null;
                #endregion


                return loDataTable;
            }
            //catch all exception, and do not propagetd up, pass it as ref string of class.
            catch (Exception ex)
            {
                // The line number is parsed from ":line N" in the stack trace, which appears only
                // when debug symbols are available; otherwise it stays 0.
                int liLineNumber = 0;
                if (Regex.IsMatch(ex.StackTrace, @"\.cs"))
                {
                    if (Regex.Match(ex.StackTrace, @"\.cs").Index > 0)
                    {
                        liLineNumber = Convert.ToInt32(Regex.Match(ex.StackTrace, @":line (\d+)").Groups[1].Value);
                    }
                }
                // The method name is read by reflection at run time, so the message keeps the real
                // name of this method even if the literal prefix is not updated.
                loLdcommon.gcErrormessage = "now_prideren_ctclexport.CompanyMtfHaircut: " + ex.Message + Environment.NewLine + "Method Name: " + System.Reflection.MethodInfo.GetCurrentMethod().Name + " Line No: " + liLineNumber.ToString();

                // Unlike the folder-creation log above, this entry carries the firm number, the
                // user id and the query text built so far.
                loLdcommon.WriteToErrorLog("now_prideren_ctclexport", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSQLStatement);

                //close data connection 
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                //close data writer
                if (foLogWriter != null)
                    foLogWriter.Close();

                // Closing here flushes and releases any file that was only partly written. The
                // files themselves stay on disk even though both out paths are returned as null.
                if (foLogWriter1 != null)
                    foLogWriter1.Close();

                tcProductfile = null;
                tcSpecialproductfile = null;
                return null;
            }
            #region clear objects
            finally
            {
                // This runs after every return in the try and catch, the early ones included. It
                // disposes and nulls both the shared adapter and the shared connection, so the
                // caller must set up a new open connection on loLdcommon before the next export.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
            #endregion
        }

    }
}
