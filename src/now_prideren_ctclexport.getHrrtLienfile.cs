/*
 * Runs an Oracle query chosen by segment type on the caller's open connection and writes the rows
 * whose ctcl_nav is not zero as detail lines into a new text file. The file starts with one fixed
 * header line. On success the method returns the filled DataTable, passes the file path back
 * through tcOutputfile and records the run through setUserImportFilesstat. All status goes through
 * the shared loLdcommon object: errors land in gcErrormessage and WriteToErrorLog, and a null
 * return means either no rows or a failure. Whatever the outcome, the finally block disposes both
 * the data adapter and the connection stored on loLdcommon, so each call uses up that connection.
 */
using System;
using System.Data;
using System.IO;

namespace zalvolin
{
    
    public partial class now_prideren_ctclexport : BLL.BllDisposable
    {
        
        /// <summary>
        /// Returns null on every failure and also when the query yields no rows. A caller tells
        /// these apart by gcErrormessage, which is set to "" only for the empty case. tcOutputfile
        /// stays null unless the file is written, except after a failed directory creation, where
        /// it becomes "". When tnIgnoresuffix is 0, a row flagged through ctcl_Chkcp gets its
        /// suffix added to the transaction code; any other value suppresses the suffix.
        /// </summary>
        public System.Data.DataTable getHrrtLienfile(Ldcommon.ldclasslibrary loLdcommon, System.DateTime tdTodaydate, System.DateTime tdFinancedate, string tcFilepath, out string tcOutputfile, string tcSegmenttype, int tnIgnoresuffix) {
            string lcSql = string.Empty;
            // The out parameter has to be assigned before any return, so early exits report null,
            // meaning no file was produced.
            tcOutputfile = null;
            // The writer is declared outside the try so the catch block can close a file that was
            // only partly written.
            StreamWriter loWrite = null;
            try {
                // The connection is only checked here, never opened, so the caller must pass one
                // that is already open. This early return does not close the connection, but the
                // finally block still disposes it.
                if ((loLdcommon.gcConn.State != System.Data.ConnectionState.Open)) {
                    loLdcommon.gcErrormessage = "Error ocurred while opening database connection!";
                    return null;
                }
                // Stops when a 32-bit process runs on a 64-bit operating system, closing the
                // connection before returning null.
                if ((Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)) {
                    loLdcommon.gcErrormessage = "Either a Managed C++/CLI or PInvoke DLL was compiled for X86/AnyCPU (with Prefer32Bit On) and tried to be used from a X64 process";
                    if ((loLdcommon.gcConn.State == System.Data.ConnectionState.Open)) {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                string lcBranchhosubbranch = string.Empty;
                string lcsubbrcodehosubbrcode = string.Empty;
                int lni;
                // Branch scoping is built only when gcBranchid starts with "P" and is not exactly
                // "PTY". An empty gcBranchid makes Substring throw, and the outer catch handles
                // that exception.
                if (loLdcommon.gcBranchid.Substring(0, 1) == "P") {
                    if (loLdcommon.gcBranchid != "PTY") {
                        // When gnSubho is 1, the query source is a UNION over the gaSubbranchho
                        // entries. For any other value, the else branch below builds a single row
                        // from gcBranchcode.
                        if (loLdcommon.gnSubho == 1) {
                            lni = 1;
                            lcBranchhosubbranch = " (SELECT ";
                            // Builds an inline row source with one column, branchid. For
                            // gaSubbranchho {"X","Y",""} it gives " (SELECT  X as branchid  UNION
                            // SELECT  Y as branchid  FROM DUAL) SCM ", and the first blank entry
                            // ends the loop.
                            for (lni = 0; (lni <= loLdcommon.gaSubbranchho.Length - 1); lni++) {
                                lcBranchhosubbranch = (lcBranchhosubbranch
                                            + (" " 
                                            + (loLdcommon.gaSubbranchho[lni] + " as branchid "))); 
                                // The bounds check keeps the look-ahead inside the array. The
                                // closing " FROM DUAL) SCM " text is added only when the loop
                                // reaches a blank entry after a filled one.
                                if ((lni + 1) <= (loLdcommon.gaSubbranchho.Length - 1)) {
                                    if (loLdcommon.gaSubbranchho[(lni + 1)].Trim() != string.Empty) {
                                        lcBranchhosubbranch += " UNION SELECT ";
                                    }
                                    else {
                                        lcBranchhosubbranch += " FROM DUAL) SCM ";
                                        break;
                                    }
                                }
                            }
                            // The second row source is built only when at least one of these seven
                            // filter flags is 1.
                            if ((loLdcommon.gnFamilyfilter == 1 
                                        || (loLdcommon.gnSubFamilyfilter == 1 
                                        || (loLdcommon.gnDealerfilter == 1 
                                        || (loLdcommon.gnTeamleaderfilter == 1 
                                        || (loLdcommon.gnIntroducerfilter == 1 
                                        || (loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)))))))
                             {
                                lni = 1;
                                lcsubbrcodehosubbrcode = " (SELECT ";
                                for (lni = 0; (lni <= loLdcommon.gaSubbranchcode.Length - 1); lni++) {
                                    // Every element gets the same column alias, taken from the
                                    // first flag set in this order: Family, SubFamily, Dealer,
                                    // CurDealer, Teamleader, Introducer. The order differs from
                                    // the condition above. When only gnRelationshipfilter is 1,
                                    // the alias falls through to COMP_c.
                                    if ((loLdcommon.gnFamilyfilter == 1)) {
                                        lcsubbrcodehosubbrcode = (lcsubbrcodehosubbrcode
                                                    + (" " 
                                                    + (loLdcommon.gaSubbranchcode[lni] + " as scm_c "))); 
                                    }
                                    else {
                                        if ((loLdcommon.gnSubFamilyfilter == 1)) {
                                            lcsubbrcodehosubbrcode = (lcsubbrcodehosubbrcode
                                                        + (" " 
                                                        + (loLdcommon.gaSubbranchcode[lni] + " as sbr_c "))); 
                                        }
                                        else {
                                            if ((loLdcommon.gnDealerfilter == 1)) {
                                                lcsubbrcodehosubbrcode = (lcsubbrcodehosubbrcode
                                                            + (" " 
                                                            + (loLdcommon.gaSubbranchcode[lni] + " as dlr_c "))); 
                                            }
                                            else {
                                                if ((loLdcommon.gnCurDealerfilter == 1)) {
                                                    lcsubbrcodehosubbrcode = (lcsubbrcodehosubbrcode
                                                                + (" " 
                                                                + (loLdcommon.gaSubbranchcode[lni] + " as cdlr_c "))); 
                                                }
                                                else {
                                                    if ((loLdcommon.gnTeamleaderfilter == 1)) {
                                                        lcsubbrcodehosubbrcode = (lcsubbrcodehosubbrcode
                                                                    + (" " 
                                                                    + (loLdcommon.gaSubbranchcode[lni] + " as tmldr_c "))); 
                                                    }
                                                    else {
                                                        if ((loLdcommon.gnIntroducerfilter == 1)) {
                                                            lcsubbrcodehosubbrcode = (lcsubbrcodehosubbrcode
                                                                        + (" " 
                                                                        + (loLdcommon.gaSubbranchcode[lni] + " as intrdcr_c "))); 
                                                        }
                                                        else {
                                                            lcsubbrcodehosubbrcode = (lcsubbrcodehosubbrcode
                                                                        + (" " 
                                                                        + (loLdcommon.gaSubbranchcode[lni] + " as COMP_c "))); 
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // Uses the same look-ahead rule as the branch list, but the
                                    // closing text ends with the alias BNKCODE instead of SCM.
                                    if ((lni + 1) <= (loLdcommon.gaSubbranchcode.Length - 1)) {
                                        if (loLdcommon.gaSubbranchcode[(lni + 1)].Trim() != string.Empty) {
                                            lcsubbrcodehosubbrcode += " UNION SELECT ";
                                        }
                                        else {
                                            lcsubbrcodehosubbrcode += " FROM DUAL) BNKCODE";
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else {
                            // Without sub-branch HO mode, the source is a single row holding
                            // gcBranchcode aliased as branchid.
                            lcBranchhosubbranch = (" (SELECT " 
                                        + (loLdcommon.gcBranchcode + " as branchid FROM DUAL) SCM "));
                        }
                    }
                }
                // lcFilelabel holds a file label of at most 15 characters. It is trimmed and
                // written into every detail line. For HRR_CML it is all spaces, so that field is
                // empty once trimmed.
                string lcFilelabel = "";
                // The segment name is trimmed so padded names still match. Any value other than
                // the three cases matches nothing, which leaves lcSql empty and lcFilelabel "".
                switch (tcSegmenttype.Trim()) {
                    case "HRR_CML":
                        // The label becomes 15 spaces. Trimmed in each detail line, it leaves
                        // eight spaces between the investor id fields.
                        lcFilelabel = "".PadRight(15, ' ');
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        // Dates go straight into the query text as eight digits in year, month,
                        // day order. They are concatenated, not bound as parameters.
                        lcSql = lcSql + "" + tdFinancedate.ToString("yyyyMMdd") + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        // The firm number and the financial year are also concatenated into the
                        // query as plain text.
                        lcSql = lcSql + "" + loLdcommon.gcFirmnumber + "";
                        lcSql = lcSql + "" + loLdcommon.gnFinancialyear.ToString() + "";
                        lcSql = lcSql + "" + tdFinancedate.ToString("yyyyMMdd") + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql = lcSql + "" + tdFinancedate.ToString("yyyyMMdd") + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql = lcSql + "" + loLdcommon.gcFirmnumber + "";
                        // This part of the CML query uses tdTodaydate, while the earlier parts use
                        // tdFinancedate.
                        lcSql = lcSql + "" + tdTodaydate.ToString("yyyyMMdd") + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql = lcSql + "" + loLdcommon.gcFirmnumber + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql = lcSql + "" + loLdcommon.gcFirmnumber + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        break;
                    // Both PARTI segments share one query body. The variants differ only at the
                    // points where the segment name is tested again below.
                    case "HRR_PARTI":
                    case "HRR_PARTI_DEFLIQ":
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql = lcSql + "" + loLdcommon.gcFirmnumber + "";
                        lcSql = lcSql + "" + tdFinancedate.ToString("yyyyMMdd") + "";
                        lcSql = lcSql + "" + loLdcommon.gnFinancialyear.ToString() + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        // The DEFLIQ segment takes the first fixed text and label, and plain
                        // HRR_PARTI takes the second. The label set here goes into every detail
                        // line of the file.
                        if ((tcSegmenttype.Trim() == "HRR_PARTI_DEFLIQ")) {
                            lcSql = (lcSql + " GBGB020A                                                                             ");
                            lcFilelabel = "STEGOB7HRRST0007R".PadRight(15, ' ');
                        }
                        else {
                            lcSql = (lcSql + " GBGB0300                                                                             ");
                            lcFilelabel = "STEGOB7HRRST0008R".PadRight(15, ' ');
                        }
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql = lcSql + "" + loLdcommon.gcFirmnumber + "";
                        lcSql = lcSql + "" + tdTodaydate.ToString("yyyyMMdd") + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        // The same segment test is repeated wherever the two variants differ.
                        // Adding or changing a variant means updating every one of these branches
                        // together so the query stays consistent.
                        if ((tcSegmenttype.Trim() == "HRR_PARTI_DEFLIQ")) {
                            lcSql += "";
                        }
                        else {
                            lcSql += "";
                        }
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql = lcSql + "" + loLdcommon.gcFirmnumber + "";
                        lcSql = lcSql + "" + tdTodaydate.ToString("yyyyMMdd") + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        // Picks the variant-specific piece for this part of the query, matching
                        // the choice made at the earlier segment tests.
                        if ((tcSegmenttype.Trim() == "HRR_PARTI_DEFLIQ")) {
                            lcSql += "";
                        }
                        else {
                            lcSql += "";
                        }
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql = lcSql + "" + loLdcommon.gcFirmnumber + "";
                        lcSql = lcSql + "" + tdTodaydate.ToString("yyyyMMdd") + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        // Repeats the same fixed-text choice made for the label, so this part of
                        // the query matches the segment.
                        if ((tcSegmenttype.Trim() == "HRR_PARTI_DEFLIQ")) {
                            lcSql = (lcSql + " GBGB020A                                                                             ");
                        }
                        else {
                            lcSql = (lcSql + " GBGB0300                                                                             ");
                        }
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql = lcSql + "" + loLdcommon.gcFirmnumber + "";
                        lcSql = lcSql + "" + tdTodaydate.ToString("yyyyMMdd") + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        // Repeats the fixed-text choice again for this part of the query.
                        if ((tcSegmenttype.Trim() == "HRR_PARTI_DEFLIQ")) {
                            lcSql = (lcSql + " GBGB020A                                                                             ");
                        }
                        else {
                            lcSql = (lcSql + " GBGB0300                                                                             ");
                        }
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql = lcSql + "" + loLdcommon.gcFirmnumber + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        // Repeats the fixed-text choice a fourth time.
                        if ((tcSegmenttype.Trim() == "HRR_PARTI_DEFLIQ")) {
                            lcSql = (lcSql + " GBGB020A                                                                             ");
                        }
                        else {
                            lcSql = (lcSql + " GBGB0300                                                                             ");
                        }
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql = lcSql + "" + loLdcommon.gcFirmnumber + "";
                        lcSql = lcSql + "" + tdTodaydate.ToString("yyyyMMdd") + "";
                        // Variant-specific piece for the last firm-and-date part of the query.
                        if ((tcSegmenttype.Trim() == "HRR_PARTI_DEFLIQ")) {
                            lcSql += "";
                        }
                        else {
                            lcSql += "";
                        }
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        // tcSegmenttype goes in exactly as passed, without Trim, even though the
                        // switch compared the trimmed value.
                        lcSql = lcSql + "" + tcSegmenttype + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        // The firm number is concatenated twice near the end of the PARTI query.
                        lcSql = lcSql + "" + loLdcommon.gcFirmnumber + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql = lcSql + "" + loLdcommon.gcFirmnumber + "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        lcSql += "";
                        break;
                }
                // The adapter is kept on loLdcommon rather than in a local variable, so the
                // finally block disposes it on every path.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
                DataTable loDa = new DataTable();
                // Fill runs on the connection that is already open and leaves it open.
                loLdcommon.moDataadapter.Fill(loDa);
                // With no rows, no file is created. The empty gcErrormessage tells the caller
                // there was simply nothing to export rather than an error.
                if ((loDa.Rows.Count == 0)) {
                    loLdcommon.gcErrormessage = "";
                    if ((loLdcommon.gcConn.State == System.Data.ConnectionState.Open)) {
                        loLdcommon.gcConn.Close();
                    }
                    loDa?.Dispose();
                    loDa = null;
                    lcSql = null;
                    return null;
                }
                // A null tcFilepath makes Trim throw, which the outer catch handles. An empty or
                // whitespace path falls back to the user's temp folder.
                string lcFilepath = tcFilepath.Trim();
                if ((lcFilepath == string.Empty)) {
                    lcFilepath = Path.GetTempPath();
                }
                // CreateDirectory also creates any missing parent folders in the path.
                if (!Directory.Exists(lcFilepath)) {
                    try {
                        System.IO.Directory.CreateDirectory(lcFilepath);
                    }
                    catch (Exception lexp) {
                        // lcVer follows the same rule as in the outer catch.
                        string lcVer = string.Empty;
                        // lcVer takes the stack-trace text starting 6 characters after the
                        // first "line". For example, "... line 42" gives "42". When "line" sits at
                        // index 0 or is absent, the value stays empty.
                        if (System.Text.RegularExpressions.Regex.IsMatch(lexp.StackTrace, "line")) {
                            if (System.Text.RegularExpressions.Regex.Match(lexp.StackTrace, "line").Index > 0) {
                                lcVer = Convert.ToString(lexp.StackTrace.Substring((lexp.StackTrace.IndexOf("line", 0) 
                                                + 6)));
                            }
                        }
                        // On failure, the error is logged together with the query text, and the
                        // method returns with tcOutputfile set to "".
                        loLdcommon.gcErrormessage = ("Directory " + (lcFilepath + " is not available. Please contact system administrator"));
                        loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, lexp.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSql);
                        if ((loLdcommon.gcConn.State == System.Data.ConnectionState.Open)) {
                            loLdcommon.gcConn.Close();
                        }
                        tcOutputfile = "";
                        return null;
                    }
                }
                // The "HRR_" prefix is removed from the segment name. HRR_PARTI_DEFLIQ gives
                // "CTCLNOWPARTI_DEFLIQ" plus a 14-digit timestamp plus ".txt", where hh is the
                // hour on a 12-hour clock.
                string lcFilename = ("CTCLNOW" 
                            + (tcSegmenttype.Replace("HRR_", "").Trim() 
                            + (DateTime.Now.ToString("yyyyMMddhhmmss") + ".txt")));
                // The folder and file name are joined with a literal backslash.
                string lcFullfilename = (lcFilepath + (@"\" + lcFilename));
                // lnTotalrec counts every fetched row, while lnNetrec counts only the rows
                // written. Both go to the stats call.
                int lnTotalrec = loDa.Rows.Count;
                int lnNetrec = 0;
                // StreamWriter(path) overwrites any existing file with the same name.
                loWrite = new System.IO.StreamWriter(lcFullfilename);
                // The fixed header is written once before any detail line, even when every row is
                // later skipped.
                loWrite.WriteLine(" 07  012003NOWASHOEB7");
                int lnWrittenrec = 0;
                int ai = 0;
                for (ai = 0; (ai <= loDa.Rows.Count - 1); ai++) {
                    if ((Convert.ToDouble(loDa.Rows[ai]["ctcl_nav"]) != 0)) {
                        lnNetrec += 1;
                        string lcTemp = string.Empty;
                        // The suffix from ctcl_Optimzetrcd is appended only when ctcl_Chkcp is 1
                        // and tnIgnoresuffix is 0. Otherwise the code is used alone, and it is
                        // trimmed when the line is written.
                        if ((Convert.ToInt16(loDa.Rows[ai]["ctcl_Chkcp"]) == 1 && tnIgnoresuffix == 0)) {
                            lcTemp = (Convert.ToString(loDa.Rows[ai]["ctcl_tcode"]).Trim() + Convert.ToString(loDa.Rows[ai]["ctcl_Optimzetrcd"]));
                        }
                        else {
                            lcTemp = Convert.ToString(loDa.Rows[ai]["ctcl_tcode"]);
                        }
                        // Fields after "11 01" and the code are separated by four spaces. The nav
                        // is rounded to 2 decimals and padded to 13 integer digits, so 1234.5
                        // becomes "0000000001234.50". The order is: nav, UCC, trimmed ICIN,
                        // trimmed investor id, trimmed label, the investor id again, DP account,
                        // participant id.
                        loWrite.WriteLine(("11 01" + (lcTemp.Trim() 
                                        + ("    " + (System.Convert.ToString(string.Format("{0:0000000000000.00}", System.Math.Round(System.Convert.ToDouble(loDa.Rows[ai]["ctcl_nav"]), 2))) 
                                        + ("    " + (Convert.ToString(loDa.Rows[ai]["ctcl_hmgomis_ucc"]) 
                                        + ("    " + (Convert.ToString(loDa.Rows[ai]["ctcl_icin"]).Trim() 
                                        + ("    " + (Convert.ToString(loDa.Rows[ai]["ctcl_investor_client_id"]).Trim() 
                                        + ("    " + (lcFilelabel.Trim() 
                                        + ("    " + (Convert.ToString(loDa.Rows[ai]["ctcl_investor_client_id"]).Trim() 
                                        + ("    " + (Convert.ToString(loDa.Rows[ai]["ctcl_dpaccount"]) 
                                        + ("    " + Convert.ToString(loDa.Rows[ai]["ctcl_dp_participantid"])))))))))))))))))));
                        lnWrittenrec += 1;
                    }
                }
                // The writer is closed before FileInfo is read, so the Length and last write time
                // passed below include every flushed byte.
                if ((loWrite != null)) {
                    loWrite.Close();
                }
                loWrite?.Dispose();
                loWrite = null;
                // Records the finished file under "CTCL" with the total row count, the written row
                // count, the size in bytes and the write time.
                loLdcommon.setUserImportFilesstat(tdTodaydate, "CTCL", lcFullfilename, "", "", 0, lnTotalrec, lnNetrec, new System.IO.FileInfo(lcFullfilename).Length, System.IO.File.GetLastWriteTime(lcFullfilename), 0, 0);
                lcSql = null;
                tcOutputfile = lcFullfilename;
                // The returned table still holds the zero-nav rows. It stays usable after the
                // finally block disposes the connection, because a DataTable keeps its rows in
                // memory.
                return loDa;
            }
            catch (Exception exp) {
                // lcVer takes the stack-trace text starting six characters after the first "line",
                // and only when that match is not at index 0.
                string lcVer = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(exp.StackTrace, "line")) {
                    if (System.Text.RegularExpressions.Regex.Match(exp.StackTrace, "line").Index > 0) {
                        lcVer = Convert.ToString(exp.StackTrace.Substring((exp.StackTrace.IndexOf("line", 0) 
                                        + 6)));
                    }
                }
                // The message combines the exception text, this method's name and lcVer.
                loLdcommon.gcErrormessage = ("EXCEPTION OCCURRED WHILE GETTING FILE W.R.T CML DETAILS!" 
                            + (exp.Message 
                            + (Environment.NewLine 
                            + (" CALLER : " 
                            + (System.Reflection.MethodBase.GetCurrentMethod().Name + " on line version " + lcVer)))));
                // The log gets whatever query text was built before the exception, which is empty
                // if the failure came before the switch.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, exp.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcSql);
                // The writer is closed to release the file handle. Any partly written file stays
                // on disk, and no stats record is made for it.
                if ((loWrite != null)) {
                    loWrite.Close();
                }
                loWrite?.Dispose();
                loWrite = null;
                // Closing here comes before the finally block, which disposes the connection
                // anyway.
                if ((loLdcommon.gcConn.State == System.Data.ConnectionState.Open)) {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally {
                // moDataadapter is null when the method returns before it is created, for example
                // because the connection was not open or the bitness check failed.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The connection is disposed and set to null on every path, including early
                // returns. A caller must put a new, open connection in gcConn before calling this
                // method again.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
