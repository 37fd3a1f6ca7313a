/*
 * Exports a dealer-to-code mapping from an Oracle table into a comma-separated text file and also
 * returns the queried rows. Dealerclmapping checks the connection and process bitness, picks an
 * output folder, builds a SELECT whose optional filters are bound as parameters, and fills a
 * DataTable through the adapter held on loLdcommon. It then writes one "dealer number,code" line
 * per row, records file statistics and returns the table. State is shared through loLdcommon:
 * gcErrormessage carries both failure text and the success summary, and once the try block is
 * entered, gcConn and moDataadapter are disposed and set to null in finally.
 */
#region

using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BLL;
using IntControls;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;

#endregion

// ReSharper disable InconsistentNaming

namespace zalvolin
{
    public partial class now_prideren_ctclexport : BllDisposable
    {
        /// <summary>
        /// Returns the filled table and sets tcDealerclfile to the written path; on any failure it
        /// returns null, sets tcDealerclfile to null and leaves the reason in
        /// loLdcommon.gcErrormessage.
        /// </summary>
        public DataTable Dealerclmapping(ldclasslibrary loLdcommon, string tcFilepath, int tnEntirefirm, string tcFirmfilter, int tnEntiredate
          , DateTime tdStartdate, DateTime tdEnddate, int tnEntireclient, string tcClientlike, int tnActiveclient, int tnEntireDealer
          , string tcVersionnumber, out string tcDealerclfile, bool tlPriderenfile, int tnIgnoreprovider, int tnUserDealerfrontcode)
        {
            // The caller must open gcConn beforehand; this return and the bitness check below
            // happen before the try, so the finally block does not dispose the connection here.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = QT.Dataconnection + " " + QT.Statement + " " + QT.Is + " " + QT.Notestablished1;
                tcDealerclfile = null;
                return null;
            }

            // A 32-bit process on a 64-bit OS is rejected, and the connection is closed but not
            // disposed.
            if (Environment.Is64BitOperatingSystem)
            {
                if (!Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = QT.Dataconnection + " " + QT.Is + " " + "32-bit" + " " + QT.But + " " + QT.OperatingSystem + " " + QT.Is + " " + "64-bit" + "; " + QT.Dataconnection + " " + QT.WillClose;
                    if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                    tcDealerclfile = null;
                    return null;
                }
            }
            StreamWriter loStreamwriter = null;
            var lcQuery = string.Empty;

            try
            {
                #region

                string lcFilepath;

                // A blank path falls back to the user's temp folder; otherwise the trimmed path is
                // used and created if missing.
                if (tcFilepath.Trim() == "") lcFilepath = Path.GetTempPath();
                else lcFilepath = tcFilepath.Trim();

                if (!Directory.Exists(lcFilepath))
                {
                    try
                    {
                        Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception e)
                    {
                        var lcProgram = string.Empty;

                        if (Regex.IsMatch(e.StackTrace, @"(PG=)"))
                        {
                            if (Regex.Match(e.StackTrace, @"(PG=)").Index > 0)
                            {
                                var indexOfPg = e.StackTrace.IndexOf("PG=", 0) + 6;
                                lcProgram = e.StackTrace.Substring(indexOfPg);
                            }
                        }
                        // No query has been built yet, so lcQuery is logged as an empty string;
                        // the message ends with " - " and the connection is closed before
                        // returning.
                        loLdcommon.gcErrormessage = string.Concat(QT.Were.Capitalize(false), " ", QT.ErrorEncountered2, " ", QT.When, " ", QT.Accessing, " ", "directory", " " + lcFilepath,
                  " - ");
                        loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, "", ",", lcQuery);
                        if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                        tcDealerclfile = null;
                        return null;
                    }
                }
                var lcFile = string.Empty;
                // The name is built from the trimmed user id and a yyMMdd stamp of today, e.g.
                // user " U1 " gives "<folder>\dealer.cl.import.U1.yyMMdd.txt", so a second run by
                // the same user on the same day reuses the name.
                if (tlPriderenfile) lcFile = lcFilepath + "\\" + "dealer.cl.import." + loLdcommon.gcUserid.Trim() + "." + (DateTime.Now.ToString("yyMMdd") + ".txt");
                else lcFile = lcFilepath + "\\" + "user_dealer." + loLdcommon.gcUserid.Trim() + "." + (DateTime.Now.ToString("yyMMdd") + ".txt");

                #endregion

                var loData = new DataTable();
                // Both branches alias the code column as CHESTINTDEALER so the writer loop reads
                // one column name; with tnUserDealerfrontcode 1 the real CHESTINTDEALER is used,
                // otherwise CHClassCode.
                if (tnEntireDealer.Equals(1))
                {
                    lcQuery = "select" + " ";

                    lcQuery += "cl.chdealernumber" + ",";
                    if (tnUserDealerfrontcode == 1) lcQuery += "cl.CHESTINTDEALER" + ",";
                    else lcQuery += "cl.CHClassCode as CHESTINTDEALER" + ",";
                    lcQuery += "cl.chdealerfile" + ",";
                    lcQuery += "cl.chfirmno" + ",";
                    lcQuery += "cl.chfirmname" + ",";
                    lcQuery += "cl.chclientname" + ",";
                    lcQuery += "cl.chClientCardNo" + ",";

                    lcQuery += "trunc(cl.ndlstupddt) as ndlstupddt" + ",";

                    lcQuery += "cl.chcode" + ",";
                    lcQuery += "cl.chproductlevel4" + ",";
                    lcQuery += "trim(nvl(cl.chCaid,' ')) as CHProviderID" + " ";
                    lcQuery += "from ldclasslibrary.cl_structure cl ";
                    // None of the joined columns are selected; a left outer join keeps every cl
                    // row but repeats a row when several claccounts rows share its Caid, so the
                    // join can change the row count.
                    if (tlPriderenfile) lcQuery += "left outer join " + QT.DqOldAop + ".dbo.claccounts nd on nd.ncaid = cl.Caid ";
                    else if (tnIgnoreprovider == 0) lcQuery += "left outer join " + QT.DqOldAop + ".dbo.claccounts nd on nd.ncaid = cl.Caid ";
                }
                else
                {
                    // Instead of the card number, this branch selects branch, department and memo
                    // columns, with nulls replaced by a single space.
                    lcQuery = "select" + " ";

                    lcQuery += "cl.chdealernumber" + ",";
                    lcQuery += "cl.CHClassCode as CHESTINTDEALER" + ",";
                    lcQuery += "cl.chdealerfile" + ",";
                    lcQuery += "cl.chfirmno" + ",";
                    lcQuery += "cl.chfirmname" + ",";
                    lcQuery += "cl.chclientname" + ",";
                    lcQuery += "nvl(cl.chbranchcode,' ') as chbranchcode " + ",";
                    lcQuery += "nvl(cl.chdepartmentcode,' ') as chdepartmentcode" + ",";
                    lcQuery += "nvl(cl.chmemoid1,' ') as chmemoid1" + ",";
                    lcQuery += "nvl(cl.chmemoid2,' ') as chmemoid2" + ",";
                    lcQuery += "trunc(cl.ndlstupddt) as ndlstupddt" + ",";

                    lcQuery += "cl.chcode" + ",";
                    lcQuery += "cl.chproductlevel4" + ",";
                    lcQuery += "trim(nvl(cl.chCaid,' ')) as CHProviderID" + " ";
                    lcQuery += "from ldclasslibrary.cl_structure cl ";
                    if (tlPriderenfile) lcQuery += "left outer join " + QT.DqOldAop + ".dbo.claccounts nd on nd.ncaid = cl.Caid ";
                    else if (tnIgnoreprovider == 0) lcQuery += "left outer join " + QT.DqOldAop + ".dbo.claccounts nd on nd.ncaid = cl.Caid ";
                }
                // The always-true condition lets every optional filter below begin with "and".
                lcQuery += "where 1 = 1" + " ";

                // The client filter applies only when tnEntireclient is 0 and the text is
                // non-blank; the column is trimmed and upper-cased, while the bound value is
                // compared exactly as passed.
                var llClientfilter = tnEntireclient.Equals(0) && !string.IsNullOrWhiteSpace(tcClientlike);
                if (llClientfilter)
                {
                    lcQuery = lcQuery + "and Trim(Upper(cl.chClientName)) like " + "'%' || :pcClientlike || '%'" + " ";
                }

                string[] laFirmfilter = null;
                if (tnEntirefirm.Equals(0))
                {
                    if (!string.IsNullOrWhiteSpace(tcFirmfilter))
                    {
                        // Example: "'A01'| B02" splits to ["A01","B02"] and produces "In
                        // (:pcFirm0,:pcFirm1)"; an empty segment becomes an empty-string
                        // parameter.
                        laFirmfilter = tcFirmfilter.Split('|').Select(lcFirm => lcFirm.Trim().Trim('\'')).ToArray();
                        lcQuery = lcQuery + "and cl.chFirmNo In " + "(" + string.Join(",", laFirmfilter.Select((lcFirm, lnFirm) => ":pcFirm" + lnFirm)) + ")" + " ";
                    }
                }

                if (tnActiveclient.Equals(1))
                {
                    lcQuery += "and Trim(Upper(cl.chClientActiveStatusYN)) = " + "'" + "Y" + "'" + " ";
                }

                // The range covers whole days: for end date D, rows are taken up to but not
                // including midnight after D.
                if (tnEntiredate.Equals(0))
                {
                    lcQuery = lcQuery + "and cl.ndlstupddt >= " + "to_date(" + "'" + tdStartdate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "'" + ",'" + "mm/dd/yyyy" + "'" + ")" + " ";
                    lcQuery = lcQuery + "and cl.ndlstupddt < " + "to_date(" + "'" + tdEnddate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "'" + ",'" + "mm/dd/yyyy" + "'" + ") + 1" + " ";
                }

                // ODP.NET binds by position unless BindByName is set, so parameters are added in
                // the order they appear in the SQL: the client text first, then the firms.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                if (llClientfilter) loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("pcClientlike", tcClientlike));
                if (laFirmfilter != null)
                {
                    for (var lnFirm = 0; lnFirm < laFirmfilter.Length; lnFirm++)
                        loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("pcFirm" + lnFirm, laFirmfilter[lnFirm]));
                }
                loLdcommon.moDataadapter.Fill(loData);

                var lnNumberofrecords = loData.Rows.Count;
                var lnProcessedrecords = 0;
                // The StreamWriter(path) constructor overwrites any existing file of the same
                // name.
                loStreamwriter = new StreamWriter(lcFile);

                // Each row becomes "dealer number,code" with both values trimmed; a DBNull value
                // converts to an empty string, and the two branches write the same line.
                for (var i = 0; i <= loData.Rows.Count - 1; i++)
                {
                    if (tlPriderenfile) loStreamwriter.WriteLine(Convert.ToString(loData.Rows[i]["CHDEALERNUMBER"]).Trim() + "," + Convert.ToString(loData.Rows[i]["CHESTINTDEALER"]).Trim());
                    else loStreamwriter.WriteLine(Convert.ToString(loData.Rows[i]["CHDEALERNUMBER"]).Trim() + "," + Convert.ToString(loData.Rows[i]["CHESTINTDEALER"]).Trim());
                    lnProcessedrecords++;
                }

                // The file is closed before FileInfo reads its length, so buffered output is
                // flushed and the logged size is complete.
                if (loStreamwriter != null) loStreamwriter.Close();
                tcDealerclfile = lcFile;
                // The record count and the processed count are equal here, because every fetched
                // row is written.
                if (tlPriderenfile) loLdcommon.setUserImportFilesstat(DateTime.Now, "Prideren: Dealer Clearing Mapping", lcFile.Trim() + "," + tcVersionnumber.Trim(), ",", ",", 0, lnNumberofrecords, lnProcessedrecords, new FileInfo(lcFile).Length, File.GetLastWriteTime(lcFile), 0, 0); else loLdcommon.setUserImportFilesstat(DateTime.Now, "Prideren: Dealer Clearing Mapping", lcFile.Trim() + "," + tcVersionnumber.Trim(), ",", ",", 0, lnNumberofrecords, lnProcessedrecords, new FileInfo(lcFile).Length, File.GetLastWriteTime(lcFile), 0, 0);
                // On success gcErrormessage holds a summary with the row count rather than an
                // error.
                loLdcommon.gcErrormessage = "Total " + QT.Combine + " : " + (loData.Rows.Count.ToString());
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                loStreamwriter?.Dispose();
                loStreamwriter = null;
                lcQuery = null;
                return loData;
            }
            catch (Exception e)
            {
                // The line number is parsed from the text starting six characters after the first
                // "PG=" in the stack trace; it stays 0 when the marker is missing or at index 0.
                var lnLineno = 0;

                if (Regex.IsMatch(e.StackTrace, @"(PG=)"))
                {
                    if (Regex.Match(e.StackTrace, @"(PG=)").Index > 0)
                    {
                        var indexOfPg = e.StackTrace.IndexOf("PG=", 0) + 6;
                        lnLineno = Convert.ToInt32(e.StackTrace.Substring(indexOfPg));
                    }
                }
                loLdcommon.gcErrormessage = "Failed during " + QT.Operation + ". " + QT.Error + ": " + Environment.NewLine + e.Message + Environment.NewLine +
                  "Function: " + MethodBase.GetCurrentMethod().Name + " in Class: now_prideren_ctclexport.cs" + ", Line No: " + lnLineno;

                // This log includes the firm number, the user id and as much of the query as was
                // built before the failure.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcQuery);
                if (loLdcommon.gcConn.State == ConnectionState.Open) loLdcommon.gcConn.Close();
                if (loStreamwriter != null) loStreamwriter.Close();
                loStreamwriter?.Dispose();
                loStreamwriter = null;
                tcDealerclfile = null;
                return null;
            }
            finally
            {
                // Finally also runs after the returns inside try and catch, so the caller's
                // loLdcommon ends with gcConn and moDataadapter null; the adapter uses ?. because
                // it is null if the failure came before it was created.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
