/*
 * Builds a client financial-position query against the Oracle connection in an ldclasslibrary
 * object and returns its rows as a DataTable, and when tlGeneratefile is set it also writes them
 * to a timestamped text file. Financialposition first reads one row for the current firm to get a
 * business-date value. It then assembles one long statement from EncodedStrings fragments in three
 * segments, each repeating the same date, year, firm, exchange, client, provider and product
 * conditions. Writing and status recording depend on tlGeneratefile and tcVersionnumber. Errors
 * are reported through loLdcommon.gcErrormessage and a null return, and the finally block always
 * releases the adapter and connection.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using BLL;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

namespace zalvolin
{
    public partial class now_prideren_ctclexport : BllDisposable
    {

        /// <summary>
        /// tcFinancialfile receives the file path, an empty string when tlGeneratefile is false, or
        /// null on failure. tnClearbalance, tnOnlyactiveclient and tnProductcode act only when
        /// equal to 1, and tnIgnoreProvider only when 0. As in Dealersegmentmapping, once the try
        /// block runs the connection on loLdcommon is disposed and set to null, so each call needs
        /// a freshly opened connection.
        /// </summary>
        public DataTable Financialposition(string tcFilepath, ldclasslibrary loLdcommon, int tnEntireclient, string tcClientlike, int tnOnlyactiveclient, string tcFirmfilter, out string tcFinancialfile, string tcVersionnumber, bool tlPriderenfile, int tnClearbalance, DateTime tdFinancialupto, string tcExchangecode, int tnProductcode, string tcProductfilter, bool tlGeneratefile, int tnIgnoreProvider)
        {
            // There is no version check here; tcVersionnumber only affects the output line format.
            if(loLdcommon.gcConn.State!=System.Data.ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = EncodedStrings.Get(1);
                tcFinancialfile = null;
                return null;
            }

            // A 32-bit process on a 64-bit OS is rejected with EncodedStrings.Get(205) and the
            // connection is closed; these returns happen before the try, so the finally block does
            // not run.
            if (System.Environment.Is64BitOperatingSystem)
            {
                if (!System.Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = EncodedStrings.Get(205);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    tcFinancialfile = null;
                    return null;

                }
            }

            StreamWriter loStreamwriter = null;
            string lcSqlcmd = string.Empty;


            try
            {
                // Single quotes in the three caller-supplied filters are doubled once here, before
                // any use, so every later splice gets the escaped text. Null values stay null: the
                // client and exchange conditions are then skipped, and a null tcFirmfilter selects
                // the own-firm condition.
                if (tcClientlike != null)
                    tcClientlike = tcClientlike.Replace("'", "''");
                if (tcExchangecode != null)
                    tcExchangecode = tcExchangecode.Replace("'", "''");
                if (tcFirmfilter != null)
                    tcFirmfilter = tcFirmfilter.Replace("'", "''");

                string lcFilepath;
                // Blank paths use the temp folder. Otherwise the path is only trimmed and no
                // separator is added, so the file name is appended to the text exactly as given.
                if (tcFilepath.Trim() == "")
                    lcFilepath = System.IO.Path.GetTempPath();
                else
                    lcFilepath = tcFilepath.Trim();
                
                if (!System.IO.Directory.Exists(lcFilepath))
                {

                    // Failure to create the folder is logged under the name
                    // EncodedStrings.Get(106026) and ends the call with null.
                    try { System.IO.Directory.CreateDirectory(lcFilepath); }
                    catch (Exception ex1)
                    {
                        String lcLinenumber = string.Empty;
                        if (System.Text.RegularExpressions.Regex.IsMatch(ex1.StackTrace, EncodedStrings.Get(326)))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(ex1.StackTrace, EncodedStrings.Get(326)).Index > 0)
                            {
                                lcLinenumber = ex1.StackTrace.Substring((ex1.StackTrace.IndexOf(EncodedStrings.Get(337), 0) + 6));
                            }
                        }

                        loLdcommon.gcErrormessage = EncodedStrings.Get(350) + lcFilepath + EncodedStrings.Get(377);

                        loLdcommon.WriteToErrorLog(EncodedStrings.Get(106026), ex1.StackTrace, loLdcommon.gcErrormessage, "", EncodedStrings.Get(475), lcSqlcmd);

                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            loLdcommon.gcConn.Close();

                        tcFinancialfile = null;

                        return null;
                    }

                }

                DataTable loTempdatatable;
                loTempdatatable = new DataTable();
                // This first query filters by loLdcommon.gcFirmnumber and must return at least one
                // row, because its first row supplies the business-date value used in every
                // segment of the main query.
                lcSqlcmd = EncodedStrings.Get(106129);

                lcSqlcmd +=
                    EncodedStrings.Get(106226);
                lcSqlcmd = lcSqlcmd + EncodedStrings.Get(106313) + loLdcommon.gcFirmnumber + EncodedStrings.Get(3837);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTempdatatable);

                if (loTempdatatable.Rows.Count == 0)
                {
                    // No row for the firm is an error whose message names the firm number.
                    loLdcommon.gcErrormessage = EncodedStrings.Get(106388) + loLdcommon.gcFirmnumber + EncodedStrings.Get(106405);
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    tcFinancialfile = null;
                    return null;
                }

                // Only row 0 is read; the value goes through Convert.ToInt16 and is later appended
                // to the query as digits after EncodedStrings.Get(109843).
                int lnSystembusinessdate = Convert.ToInt16(loTempdatatable.Rows[0][EncodedStrings.Get(106510)]);

                string lcFiledatefile = string.Empty;

                // The file name is built only when a file will be written; otherwise
                // lcFiledatefile stays an empty string. Its parts match Dealersegmentmapping:
                // folder, a prefix chosen by tlPriderenfile, trimmed user id,
                // EncodedStrings.Get(785), the current time in format EncodedStrings.Get(788), and
                // EncodedStrings.Get(805).
                if (tlGeneratefile)
                {
                    if (tlPriderenfile)
                    {
                        lcFiledatefile = lcFilepath + EncodedStrings.Get(106531) + loLdcommon.gcUserid.Trim() + EncodedStrings.Get(785) + DateTime.Now.ToString(EncodedStrings.Get(788)) + EncodedStrings.Get(805);
                    }
                    else
                    {
                        lcFiledatefile = lcFilepath + EncodedStrings.Get(106570) + loLdcommon.gcUserid.Trim() + EncodedStrings.Get(785) + DateTime.Now.ToString(EncodedStrings.Get(788)) + EncodedStrings.Get(805);
                    }
                }


                DataTable loTempdatatable2;
                loTempdatatable2 = new DataTable();
                // The statement is built by concatenation, so the order of appends is the order of
                // the text, and each conditional fragment must stay right after the fragment it is
                // written to follow.
                lcSqlcmd = string.Empty;

                lcSqlcmd +=
                    EncodedStrings.Get(106601) +
                    EncodedStrings.Get(106646) +
                    EncodedStrings.Get(106741) +
                    EncodedStrings.Get(106856) +
                    EncodedStrings.Get(106945) +
                    EncodedStrings.Get(107044) +
                    EncodedStrings.Get(107145) +
                    EncodedStrings.Get(107250) +
                    EncodedStrings.Get(107357) +
                    EncodedStrings.Get(107480);

                // tnProductcode switches fragments at several points in each segment; all these
                // branches must stay in step, since 1 and any other value produce different
                // fragment sets throughout.
                if (tnProductcode == 1)
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(107612);
                }
                else
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(107669);
                }
                lcSqlcmd +=

                    EncodedStrings.Get(107762) +
                    EncodedStrings.Get(107896) +
                    EncodedStrings.Get(107975) +
                    EncodedStrings.Get(108054) +
                    EncodedStrings.Get(108135) +
                    EncodedStrings.Get(108226) +
                    EncodedStrings.Get(108319) +
                    EncodedStrings.Get(108396);

                // With tnClearbalance 1 the same fragment, EncodedStrings.Get(108521), is added at
                // the matching point of each of the three segments.
                if (tnClearbalance == 1)
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(108521);
                }

                lcSqlcmd +=
                    EncodedStrings.Get(108735) +
                    EncodedStrings.Get(108836) +
                    EncodedStrings.Get(108931);
                // tdFinancialupto is formatted with EncodedStrings.Get(581) and wrapped in
                // EncodedStrings.Get(109016) and EncodedStrings.Get(602); the same pattern recurs
                // in the later segments.
                lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109016) + tdFinancialupto.ToString(EncodedStrings.Get(581)) + EncodedStrings.Get(602);
                // The segments use the numeric loLdcommon.gnFinancialyear; the closing part near
                // the end uses the string loLdcommon.gcFinancialyear instead.
                lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109095) + loLdcommon.gnFinancialyear.ToString() + EncodedStrings.Get(475);

                lcSqlcmd +=
                    EncodedStrings.Get(109166) +
                    EncodedStrings.Get(109291) +
                    EncodedStrings.Get(109404);

                // tcClientlike is spliced between EncodedStrings.Get(109511) and
                // EncodedStrings.Get(109570), with its quotes already doubled.
                if (!string.IsNullOrEmpty(tcClientlike))
                {
                    lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109511) + tcClientlike + EncodedStrings.Get(109570);
                }

                if (!string.IsNullOrEmpty(tcExchangecode))
                {
                    // The exchange code text has EncodedStrings.Get(3931) replaced by
                    // EncodedStrings.Get(109628) before being wrapped, the same treatment used in
                    // every segment.
                    lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109577) + tcExchangecode.Replace(EncodedStrings.Get(3931), EncodedStrings.Get(109628)) + EncodedStrings.Get(4021);
                }

                // Provider fragments are added only for tnIgnoreProvider 0, and tlPriderenfile
                // picks which one.
                if (tnIgnoreProvider == 0)
                {
                    if (tlPriderenfile)
                        lcSqlcmd += EncodedStrings.Get(109673);
                    else
                        lcSqlcmd += EncodedStrings.Get(109758);
                }

                lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109843) + lnSystembusinessdate.ToString();

              

                // An empty or null firm filter restricts rows to the signed-in firm; otherwise the
                // filter text, with EncodedStrings.Get(3931) replaced by
                // EncodedStrings.Get(110036), is used instead.
                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109924) + loLdcommon.gcFirmnumber + EncodedStrings.Get(3837);
                }
                else
                {
                    lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109981) + tcFirmfilter.Replace(EncodedStrings.Get(3931), EncodedStrings.Get(110036)) + EncodedStrings.Get(4021);
                }

                lcSqlcmd +=
                    EncodedStrings.Get(110085) +
                    EncodedStrings.Get(110184);

                // The active-client fragment appears only in this first segment.
                if (tnOnlyactiveclient == 1)
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(110275);
                }

                if (tnProductcode == 1)
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(88452) +
                        EncodedStrings.Get(110330);
                }
                else
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(88452) +
                        EncodedStrings.Get(110383) +
                        EncodedStrings.Get(110436);
                }

                // The second segment starts here and repeats the date, business-date, year, firm,
                // exchange, client, provider and product conditions in its own order, without the
                // active-client fragment.
                lcSqlcmd +=
                    EncodedStrings.Get(110497) +
                    EncodedStrings.Get(110542) +
                    EncodedStrings.Get(110639) +
                    EncodedStrings.Get(110756) +
                    EncodedStrings.Get(110847) +
                    EncodedStrings.Get(110948) +
                    EncodedStrings.Get(111051) +
                    EncodedStrings.Get(111158) +
                    EncodedStrings.Get(111267) +
                    EncodedStrings.Get(111392);

                if (tnProductcode == 1)
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(111526);
                }
                else
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(111585);
                }

                lcSqlcmd +=
                    EncodedStrings.Get(111680) +
                    EncodedStrings.Get(111810) +
                    EncodedStrings.Get(111887) +
                    EncodedStrings.Get(111964) +
                    EncodedStrings.Get(112059) +
                    EncodedStrings.Get(108319) +
                    EncodedStrings.Get(108396);

                if (tnClearbalance == 1)
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(108521);
                }

                lcSqlcmd +=
                    EncodedStrings.Get(112154) +
                    EncodedStrings.Get(112269) +
                    EncodedStrings.Get(112378) +
                    EncodedStrings.Get(112495);
                lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109016) + tdFinancialupto.ToString(EncodedStrings.Get(581)) + EncodedStrings.Get(602);
                lcSqlcmd +=
                    EncodedStrings.Get(112608);
                lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109843) + lnSystembusinessdate.ToString();
                lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109095) + loLdcommon.gnFinancialyear.ToString() + EncodedStrings.Get(475);

                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109924) + loLdcommon.gcFirmnumber + EncodedStrings.Get(3837);
                }
                else
                {
                    lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109981) + tcFirmfilter.Replace(EncodedStrings.Get(3931), EncodedStrings.Get(110036)) + EncodedStrings.Get(4021);
                }

                if (!string.IsNullOrEmpty(tcExchangecode))
                {
                    lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109577) + tcExchangecode.Replace(EncodedStrings.Get(3931), EncodedStrings.Get(109628)) + EncodedStrings.Get(4021);
                }

                if (!string.IsNullOrEmpty(tcClientlike))
                {
                    lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109511) + tcClientlike + EncodedStrings.Get(109570);
                }

                if (tnIgnoreProvider == 0)
                {
                    if (tlPriderenfile)
                        lcSqlcmd += EncodedStrings.Get(109673);
                    else
                        lcSqlcmd += EncodedStrings.Get(109758);
                }

                if (tnProductcode == 1)
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(88452) +
                        EncodedStrings.Get(110330);
                }
                else
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(88452) +
                        EncodedStrings.Get(110383) +
                        EncodedStrings.Get(110436);
                }

                // The third segment is built like the second but with different opening and
                // closing fragments, and its year condition comes before the date.
                lcSqlcmd +=
                    EncodedStrings.Get(112735) +
                    EncodedStrings.Get(110542) +
                    EncodedStrings.Get(110639) +
                    EncodedStrings.Get(110756) +
                    EncodedStrings.Get(110847) +
                    EncodedStrings.Get(110948) +
                    EncodedStrings.Get(111051) +
                    EncodedStrings.Get(111158) +
                    EncodedStrings.Get(111267) +
                    EncodedStrings.Get(111392);

                if (tnProductcode == 1)
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(111526);
                }
                else
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(111585);
                }

                lcSqlcmd +=
                    EncodedStrings.Get(112784) +
                    EncodedStrings.Get(112920) +
                    EncodedStrings.Get(107975) +
                    EncodedStrings.Get(112999) +
                    EncodedStrings.Get(113096) +
                    EncodedStrings.Get(108319) +
                    EncodedStrings.Get(108396);

                if (tnClearbalance == 1)
                {
                    lcSqlcmd +=
                        EncodedStrings.Get(108521);
                }

                lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109095) + loLdcommon.gnFinancialyear.ToString() + EncodedStrings.Get(475);

                lcSqlcmd +=
                    EncodedStrings.Get(112154) +
                    EncodedStrings.Get(112269) +
                    EncodedStrings.Get(112378) +
                    EncodedStrings.Get(113193);
                lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109016) + tdFinancialupto.ToString(EncodedStrings.Get(581)) + EncodedStrings.Get(602);
                lcSqlcmd +=
                    EncodedStrings.Get(112608);
                lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109843) + lnSystembusinessdate.ToString();

                if (!string.IsNullOrEmpty(tcClientlike))
                {
                    lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109511) + tcClientlike + EncodedStrings.Get(109570);
                }

                if (string.IsNullOrEmpty(tcFirmfilter))
                {
                    lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109924) + loLdcommon.gcFirmnumber + EncodedStrings.Get(3837);
                }
                else
                {
                    lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109981) + tcFirmfilter.Replace(EncodedStrings.Get(3931), EncodedStrings.Get(110036)) + EncodedStrings.Get(4021);
                }

                // The third segment uses its own provider fragments, EncodedStrings.Get(99457) and
                // EncodedStrings.Get(99544), chosen by tlPriderenfile as before.
                if (tnIgnoreProvider == 0)
                {
                    if (tlPriderenfile)
                        lcSqlcmd += EncodedStrings.Get(99457);
                    else if (tnIgnoreProvider == 0)
                        lcSqlcmd += EncodedStrings.Get(99544);
                }



                if (!string.IsNullOrEmpty(tcExchangecode))
                {
                    lcSqlcmd = lcSqlcmd + EncodedStrings.Get(109577) + tcExchangecode.Replace(EncodedStrings.Get(3931), EncodedStrings.Get(109628)) + EncodedStrings.Get(4021);
                }

                // Here the product branch ends with EncodedStrings.Get(113302) or
                // EncodedStrings.Get(113353) rather than the fragments of the earlier segments.
                if (tnProductcode == 1)
                {
                    lcSqlcmd += EncodedStrings.Get(88452);
                    lcSqlcmd += EncodedStrings.Get(113302);
                }
                else
                {
                    lcSqlcmd += EncodedStrings.Get(88452);
                    lcSqlcmd += EncodedStrings.Get(110383);
                    lcSqlcmd += EncodedStrings.Get(113353);
                }

                // The closing fragments follow all three segments, then the last firm-number and
                // financial-year conditions are appended.
                lcSqlcmd +=
                    EncodedStrings.Get(113412) +
                    EncodedStrings.Get(113646) +
                    EncodedStrings.Get(113884) +
                    EncodedStrings.Get(114118) +
                    EncodedStrings.Get(114320) +
                    EncodedStrings.Get(114538) +
                    EncodedStrings.Get(114764) +
                    EncodedStrings.Get(114998) +
                    EncodedStrings.Get(115232) +
                    EncodedStrings.Get(115498) +
                    EncodedStrings.Get(115780) +
                    EncodedStrings.Get(116028) +
                    EncodedStrings.Get(116075) +
                    EncodedStrings.Get(116200) +
                    EncodedStrings.Get(116332) +
                    EncodedStrings.Get(116472) +
                    EncodedStrings.Get(116620) +
                    EncodedStrings.Get(116689) +
                    EncodedStrings.Get(116774) +
                    EncodedStrings.Get(116918) +
                    EncodedStrings.Get(117066) +
                    EncodedStrings.Get(117155) +
                    EncodedStrings.Get(117377) +
                    EncodedStrings.Get(117603);
                lcSqlcmd = lcSqlcmd + EncodedStrings.Get(117696) + loLdcommon.gcFirmnumber + EncodedStrings.Get(3837);
                // This is the only place that uses loLdcommon.gcFinancialyear, wrapped in
                // EncodedStrings.Get(117795) and EncodedStrings.Get(3837).
                lcSqlcmd = lcSqlcmd + EncodedStrings.Get(117795) + loLdcommon.gcFinancialyear + EncodedStrings.Get(3837);
                lcSqlcmd +=
                    EncodedStrings.Get(117886) +
                    EncodedStrings.Get(117905) +
                    EncodedStrings.Get(118109);

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);


                // The adapter is stored on loLdcommon so the finally block disposes it. An empty
                // result is not an error here: the empty table is returned, and an empty file is
                // written if one was requested.
                loLdcommon.moDataadapter.Fill(loTempdatatable2);

                int lnNumberofrecords = loTempdatatable2.Rows.Count;
                int lnProcessedrecords = 0;

                if (tlGeneratefile)
                {
                    // The StreamWriter overwrites any existing file with this name.
                    loStreamwriter = new StreamWriter(lcFiledatefile);
                    int loop = 0;
                    while (loop <= loTempdatatable2.Rows.Count - 1)
                    {

                        // A tcVersionnumber equal to EncodedStrings.Get(118305) after trimming
                        // gives a two-field line: column EncodedStrings.Get(5286), then
                        // EncodedStrings.Get(5305), then the amount from column
                        // EncodedStrings.Get(118337) formatted with EncodedStrings.Get(118320).
                        if (tcVersionnumber.Trim() == EncodedStrings.Get(118305))
                        {
                            loStreamwriter.WriteLine(Convert.ToString(loTempdatatable2.Rows[loop][EncodedStrings.Get(5286)]).Trim() + EncodedStrings.Get(5305) + string.Format(EncodedStrings.Get(118320), Convert.ToDouble(loTempdatatable2.Rows[loop][EncodedStrings.Get(118337)])).Trim());

                            lnProcessedrecords = lnProcessedrecords + 1;
                        }
                        else
                        {
                            loStreamwriter.WriteLine(Convert.ToString(loTempdatatable2.Rows[loop][EncodedStrings.Get(5286)]).Trim() + EncodedStrings.Get(118358) + Convert.ToString(Convert.ToDouble(loTempdatatable2.Rows[loop][EncodedStrings.Get(118337)])) + EncodedStrings.Get(118375) + Convert.ToString(Math.Abs(Math.Round(Convert.ToDouble(loTempdatatable2.Rows[loop][EncodedStrings.Get(118337)]) / 2, 2))) + EncodedStrings.Get(118394));
                            // lnProcessedrecords counts written lines and is passed, with
                            // lnNumberofrecords, to setUserImportFilesstat.
                            lnProcessedrecords = lnProcessedrecords + 1;
                        }

                        loop = loop + 1;
                    }

                    // Closing flushes the file before its size and write time are read below.
                    loStreamwriter?.Close();
                }

                // The out value is set even when no file was written, and in that case it is the
                // empty string.
                tcFinancialfile = lcFiledatefile;

                // Status is recorded only for a written file. The status constant depends on
                // tlPriderenfile, and the description joins path and version with
                // EncodedStrings.Get(475).
                if (tlGeneratefile)
                {
                    if (tlPriderenfile)
                    {

                        loLdcommon.setUserImportFilesstat(DateTime.Now, EncodedStrings.Get(118451), lcFiledatefile.Trim() + EncodedStrings.Get(475) + tcVersionnumber.Trim(),
                            EncodedStrings.Get(475), EncodedStrings.Get(475),
                            0, lnNumberofrecords, lnProcessedrecords, new System.IO.FileInfo(lcFiledatefile).Length,
                            File.GetLastWriteTime(lcFiledatefile), 0, 0);
                    }
                    else
                    {

                        loLdcommon.setUserImportFilesstat(DateTime.Now, EncodedStrings.Get(118508), lcFiledatefile.Trim() + EncodedStrings.Get(475) + tcVersionnumber.Trim(),
                            EncodedStrings.Get(475), EncodedStrings.Get(475), 0, lnNumberofrecords, lnProcessedrecords, new System.IO.FileInfo(lcFiledatefile).Length,
                            File.GetLastWriteTime(lcFiledatefile), 0, 0);
                    }

                }

                // On success gcErrormessage holds EncodedStrings.Get(5425) and the row count.
                loLdcommon.gcErrormessage = EncodedStrings.Get(5425) + loTempdatatable2.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                loStreamwriter?.Dispose();
                loStreamwriter = null;
                // The first table is only needed for the business-date value, so it is cleared and
                // disposed; the second is returned to the caller.
                loTempdatatable?.Rows?.Clear();
                loTempdatatable?.Dispose();

                return loTempdatatable2;
            }
            catch (Exception ex)
            {
                // lnLinenumber is read from the stack trace text after the EncodedStrings.Get(337)
                // marker only when EncodedStrings.Get(326) matches at a position past the start;
                // otherwise it stays 0.
                int lnLinenumber = 0;

                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, EncodedStrings.Get(326)))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, EncodedStrings.Get(326)).Index > 0)
                    {
                        lnLinenumber = Convert.ToInt32(ex.StackTrace.Substring((ex.StackTrace.IndexOf(EncodedStrings.Get(337), 0) + 6)));
                    }
                }

                loLdcommon.gcErrormessage = EncodedStrings.Get(5432) + ex.Message + Environment.NewLine +
                            EncodedStrings.Get(5479) + MethodBase.GetCurrentMethod().Name +
                            EncodedStrings.Get(5498) + lnLinenumber.ToString();

                // The log gets lcSqlcmd as far as it was built, so the logged text shows how far
                // the statement had been assembled.
                loLdcommon.WriteToErrorLog(EncodedStrings.Get(106026), ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlcmd);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // A partly written file is left on disk; only the writer is released, and the out
                // path is set to null.
                loStreamwriter?.Close();
                loStreamwriter?.Dispose();
                loStreamwriter = null;

                tcFinancialfile = null;

                return null;
            }
            finally
            {
                // Runs for every exit from the try block, so after this call loLdcommon holds
                // neither an adapter nor a connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }



    }
}
