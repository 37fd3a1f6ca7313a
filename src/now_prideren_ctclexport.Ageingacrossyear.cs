/*
 * Builds one large Oracle query from message-table fragments and the settings of the passed
 * ldclasslibrary, runs it, reshapes each returned row's amount columns, drops rows that fail a
 * final test and splits the rest into two text files by comparing two columns. Each file's figures
 * are recorded through setUserImportFilesstat. The finally block always disposes the object's
 * moDataadapter and gcConn and sets both to null, so every call needs a fresh open connection.
 * Success returns the kept rows and both file paths; a refusal or error returns null, leaves both
 * paths null and puts the reason in gcErrormessage.
 */
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace zalvolin {
    public partial class now_prideren_ctclexport : BLL.BllDisposable {
        /// <summary>
        /// tdTransactiondate anchors every date window, and tnTotaldays1 to tnTotaldays12 are day
        /// counts back from it. tnIgnorefirmnumber 0 keeps the session firm, while any other value
        /// switches to the tcFirmfilter list. tnIncludepreviousyear 1 adds the previous financial
        /// year. tnAngleselection and tnAmount steer the row reshaping done after the query.
        /// tlPriderenfile picks the file name prefixes and statistics labels, and tcFilepath is the
        /// output folder. The two out values receive the written file paths.
        /// </summary>
        public System.Data.DataTable Ageingacrossyear(int tnDatasessionid, System.DateTime tdTransactiondate, string tcDatacriteria, int tnTotaldays1, int tnTotaldays2, int tnTotaldays3, string tcDbfalias, int tnAngleselection, double tnAmount, string tcBackend, int tnIgnorefirmnumber, string tcMainstring, string tcSubstring, int tnTotaldays4, int tnTotaldays5, int tnTotaldays6, System.DateTime tdMarketdate, System.DateTime tdPoadate, string tcFirmfilter, Ldcommon.ldclasslibrary loLdcommon, int tnTotaldays7, int tnTotaldays8, int tnTotaldays9, int tnTotaldays10, int tnTotaldays11, int tnTotaldays12, int tnIncludepreviousyear, bool tlPriderenfile, out string tcBlockedclients, out string tcUnblockedclients, string tcFilepath) {
            // Declared before the try so the catch can log whatever query text was built up to the
            // point of failure.
            string lcQuery = string.Empty;
            // Held outside the try so the catch can close a file that is still open when an error
            // strikes.
            System.IO.StreamWriter loColwriter = null;

            try {
                // Refuses to run on a connection that is not open. The finally block still
                // disposes the connection and sets gcConn to null, as it does on every return
                // path.
                if(loLdcommon.gcConn.State!=System.Data.ConnectionState.Open) {
                    loLdcommon.gcErrormessage=BLL.BLLMsg.getMsg(1);
                    tcBlockedclients=null;
                    tcUnblockedclients=null;
                    return null;
                }
                // A 32-bit process on a 64-bit system is refused before any query work, and the
                // connection is closed first.
                if(System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess) {
                    loLdcommon.gcErrormessage=BLL.BLLMsg.getMsg(205);
                    if(loLdcommon.gcConn.State==System.Data.ConnectionState.Open) {
                        loLdcommon.gcConn.Close();
                    }
                    tcBlockedclients=null;
                    tcUnblockedclients=null;
                    return null;
                }
                // When the firm list is selected with 1, tcFirmfilter must not be null or empty,
                // since the list alone then limits the query to firms.
                if((tnIgnorefirmnumber)==1  && string.IsNullOrEmpty(tcFirmfilter)) {
                    loLdcommon.gcErrormessage=BLL.BLLMsg.getMsg(154140);
                    if(loLdcommon.gcConn.State==System.Data.ConnectionState.Open) {
                        loLdcommon.gcConn.Close();
                    }
                    tcBlockedclients=null;
                    tcUnblockedclients=null;
                    return null;
                }
                string folderPath;
                // A blank path falls back to the temp folder. Otherwise trailing separators are
                // trimmed and exactly one is added, so out and out\ both become out\ and file
                // names can be appended directly. A null tcFilepath throws here and the call ends
                // in the catch.
                if(tcFilepath.Trim()=="") {
                    folderPath=System.IO.Path.GetTempPath();
                } else {
                    folderPath=tcFilepath.Trim().TrimEnd(System.IO.Path.DirectorySeparatorChar)+System.IO.Path.DirectorySeparatorChar;
                }
                // Only a missing folder is created. If creation fails, the call ends with null
                // outputs and the folder named in gcErrormessage.
                if (!System.IO.Directory.Exists(folderPath)) {
                    try {
                        System.IO.Directory.CreateDirectory(folderPath);
                    } catch (System.Exception loError) {
                        if(System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, BLL.BLLMsg.getMsg(326))) {
                            if(System.Text.RegularExpressions.Regex.Match(loError.StackTrace, BLL.BLLMsg.getMsg(326)).Index >0) {
                                loError.StackTrace.Substring(loError.StackTrace.IndexOf(BLL.BLLMsg.getMsg(337), 0)+6);
                            }
                        }
                        // gcErrormessage wraps folderPath between two message texts, and the same
                        // text goes to the error log along with the stack trace.
                        loLdcommon.gcErrormessage=BLL.BLLMsg.getMsg(350)+folderPath+BLL.BLLMsg.getMsg(377);
                        loLdcommon.WriteToErrorLog(BLL.BLLMsg.getMsg(154263), loError.StackTrace, loLdcommon.gcErrormessage, "", BLL.BLLMsg.getMsg(475), lcQuery);
                        if(loLdcommon.gcConn.State==System.Data.ConnectionState.Open) {
                            loLdcommon.gcConn.Close();
                        }
                        tcBlockedclients=null;
                        tcUnblockedclients=null;
                        return null;
                    }
                }
                // Both stay empty unless the branch test below passes. An empty string adds
                // nothing where it is later concatenated into the query.
                string lcCompany=string.Empty;
                string lcCompanying=string.Empty;
                // gcBranchid must hold at least one character. Its empty default makes Substring
                // throw, and the call then ends in the catch with null.
                if(loLdcommon.gcBranchid.Substring(0,1)==BLL.BLLMsg.getMsg(154364) && loLdcommon.gcBranchid!=BLL.BLLMsg.getMsg(154367)) {
                    // With gnSubho set to 1, the list of gaSubbranchho entries takes the place of
                    // the single gcBranchcode.
                    if(loLdcommon.gnSubho==1) {
                        int liCount=0;
                        lcCompany=BLL.BLLMsg.getMsg(154378);
                        // Each gaSubbranchho entry is wrapped and appended, then the next entry is
                        // checked. A non-blank next entry adds the joiner text (message 154432); a
                        // blank one adds the closing text (message 154441) and stops the loop, so
                        // a blank entry ends the list. For entries A, B and a blank, the result is
                        // A, joiner, B, closer.
                        for(liCount=0; liCount<= loLdcommon.gaSubbranchho.Length-1; liCount++) {
                            lcCompany=lcCompany + BLL.BLLMsg.getMsg(154391) +loLdcommon.gaSubbranchho[liCount] + BLL.BLLMsg.getMsg(3837);
                            if((liCount+1)<=loLdcommon.gaSubbranchho.Length-1) {
                                if(loLdcommon.gaSubbranchho[liCount+1].Trim()!=string.Empty) {
                                    lcCompany=lcCompany + BLL.BLLMsg.getMsg(154432);
                                } else {
                                    lcCompany=lcCompany + BLL.BLLMsg.getMsg(154441);
                                    break;
                                }
                            }
                        }
                        // The second list, over gaSubbranchcode, is built only when at least one
                        // filter flag equals 1.
                        if(loLdcommon.gnFamilyfilter==1 ||loLdcommon.gnSubFamilyfilter==1 ||loLdcommon.gnDealerfilter==1||loLdcommon.gnTeamleaderfilter==1 ||loLdcommon.gnIntroducerfilter==1 ||loLdcommon.gnRelationshipfilter==1 ||loLdcommon.gnCurDealerfilter==1) {
                            lcCompanying+=BLL.BLLMsg.getMsg(154378);
                            for(liCount=0; liCount<= loLdcommon.gaSubbranchcode.Length-1; liCount++) {
                                // One prefix is used for every entry, chosen by the first flag set
                                // in this order: gnFamilyfilter, gnSubFamilyfilter,
                                // gnDealerfilter, gnCurDealerfilter, gnTeamleaderfilter,
                                // gnIntroducerfilter. The final else is reached only through
                                // gnRelationshipfilter, the one flag left that could have passed
                                // the test above.
                                if(loLdcommon.gnFamilyfilter==1) {
                                    lcCompanying=lcCompanying + BLL.BLLMsg.getMsg(154444) + loLdcommon.gaSubbranchcode[liCount] + BLL.BLLMsg.getMsg(3837);
                                } else if (loLdcommon.gnSubFamilyfilter==1) {
                                    lcCompanying=lcCompanying + BLL.BLLMsg.getMsg(154477) + loLdcommon.gaSubbranchcode[liCount] + BLL.BLLMsg.getMsg(3837);
                                } else if (loLdcommon.gnDealerfilter==1) {
                                    lcCompanying=lcCompanying + BLL.BLLMsg.getMsg(154516) + loLdcommon.gaSubbranchcode[liCount] + BLL.BLLMsg.getMsg(3837);
                                } else if (loLdcommon.gnCurDealerfilter==1) {
                                    lcCompanying=lcCompanying + BLL.BLLMsg.getMsg(154557) + loLdcommon.gaSubbranchcode[liCount] + BLL.BLLMsg.getMsg(3837);
                                } else if (loLdcommon.gnTeamleaderfilter==1) {
                                    lcCompanying=lcCompanying + BLL.BLLMsg.getMsg(154606) + loLdcommon.gaSubbranchcode[liCount] + BLL.BLLMsg.getMsg(3837);
                                } else if (loLdcommon.gnIntroducerfilter==1) {
                                    lcCompanying=lcCompanying + BLL.BLLMsg.getMsg(154649) + loLdcommon.gaSubbranchcode[liCount] + BLL.BLLMsg.getMsg(3837);
                                } else {
                                    lcCompanying=lcCompanying + BLL.BLLMsg.getMsg(154700) + loLdcommon.gaSubbranchcode[liCount] + BLL.BLLMsg.getMsg(3837);
                                }
                                // Applies the same blank-entry stop as the gaSubbranchho loop
                                // above.
                                if((liCount+1)<=loLdcommon.gaSubbranchcode.Length-1) {
                                    if(loLdcommon.gaSubbranchcode[liCount+1].Trim()!=string.Empty) {
                                        lcCompanying=lcCompanying + BLL.BLLMsg.getMsg(154432);
                                    } else {
                                        lcCompanying=lcCompanying + BLL.BLLMsg.getMsg(154441);
                                        break;
                                    }
                                }
                            }
                        }

                    } else {
                        // Without sub-branches, only gcBranchcode is placed into the text.
                        lcCompany=BLL.BLLMsg.getMsg(154755) + loLdcommon.gcBranchcode + BLL.BLLMsg.getMsg(3837);
                    }
                }
                System.Data.DataTable loDT=new System.Data.DataTable();
                string lcCutofftype=string.Empty;
                // Set below from tcDatacriteria and inserted into each of the twelve cutoff
                // segments.
                string lcBranchIdOrConstraint=null;
                string lcBranchConstraintWithOr=null;
                string lcBranchConstraint;
                // Every date written into the query text, and the ParseExact further down, use
                // this one pattern.
                string lcDateformat=BLL.BLLMsg.getMsg(581);
                int liYear;

                // ldNextday, one day after tdTransactiondate, is inserted at several points. Each
                // ldCutoffN is tnTotaldaysN days before tdTransactiondate: with tnTotaldays1 = 30
                // and tnTotaldays2 = 60, ldCutoff1 is 30 days back and ldCutoff2 is 60 days back.
                // A negative day count moves the date forward instead.
                System.DateTime ldNextday = tdTransactiondate.AddDays(1);
                System.DateTime ldCutoff1 = tdTransactiondate.AddDays(tnTotaldays1*-1);
                System.DateTime ldCutoff2 = tdTransactiondate.AddDays(tnTotaldays2*-1);
                System.DateTime ldCutoff3 = tdTransactiondate.AddDays(tnTotaldays3*-1);
                System.DateTime ldCutoff4 = tdTransactiondate.AddDays(tnTotaldays4*-1);
                System.DateTime ldCutoff5 = tdTransactiondate.AddDays(tnTotaldays5*-1);
                System.DateTime ldCutoff6 = tdTransactiondate.AddDays(tnTotaldays6*-1);
                // ldTemp repeats each cutoff so that ldFromN falls one day after ldCutoffN. With
                // tnTotaldays1 = 30, ldFrom1 is 29 days before tdTransactiondate, and a day count
                // of 0 makes ldFrom equal to ldNextday.
                System.DateTime ldTemp = tdTransactiondate.AddDays(tnTotaldays1*-1);
                System.DateTime ldFrom1 = ldTemp.AddDays(1);
                ldTemp = tdTransactiondate.AddDays(tnTotaldays2*-1);
                System.DateTime ldFrom2 = ldTemp.AddDays(1);
                ldTemp = tdTransactiondate.AddDays(tnTotaldays3*-1);
                System.DateTime ldFrom3 = ldTemp.AddDays(1);
                ldTemp = tdTransactiondate.AddDays(tnTotaldays4*-1);
                System.DateTime ldFrom4 = ldTemp.AddDays(1);
                ldTemp = tdTransactiondate.AddDays(tnTotaldays5*-1);
                System.DateTime ldFrom5 = ldTemp.AddDays(1);
                ldTemp = tdTransactiondate.AddDays(tnTotaldays6*-1);
                System.DateTime ldFrom6 = ldTemp.AddDays(1);
                // Cutoffs and start dates 7 to 12 follow the same rule, using tnTotaldays7 to
                // tnTotaldays12.
                System.DateTime ldCutoff7 = tdTransactiondate.AddDays(tnTotaldays7*-1);
                System.DateTime ldCutoff8 = tdTransactiondate.AddDays(tnTotaldays8*-1);
                System.DateTime ldCutoff9 = tdTransactiondate.AddDays(tnTotaldays9*-1);
                System.DateTime ldCutoff10 = tdTransactiondate.AddDays(tnTotaldays10*-1);
                System.DateTime ldCutoff11 = tdTransactiondate.AddDays(tnTotaldays11*-1);
                System.DateTime ldCutoff12 = tdTransactiondate.AddDays(tnTotaldays12*-1);
                ldTemp = tdTransactiondate.AddDays(tnTotaldays7*-1);
                System.DateTime ldFrom7 = ldTemp.AddDays(1);
                ldTemp = tdTransactiondate.AddDays(tnTotaldays8*-1);
                System.DateTime ldFrom8 = ldTemp.AddDays(1);
                ldTemp = tdTransactiondate.AddDays(tnTotaldays9*-1);
                System.DateTime ldFrom9 = ldTemp.AddDays(1);
                ldTemp = tdTransactiondate.AddDays(tnTotaldays10*-1);
                System.DateTime ldFrom10 = ldTemp.AddDays(1);
                ldTemp = tdTransactiondate.AddDays(tnTotaldays11*-1);
                System.DateTime ldFrom11 = ldTemp.AddDays(1);
                ldTemp = tdTransactiondate.AddDays(tnTotaldays12*-1);
                System.DateTime ldFrom12 = ldTemp.AddDays(1);

                // tcDatacriteria is trimmed and compared exactly with the text of message 154804.
                // Any other value, including an empty one, takes the other constraint text, and a
                // null tcDatacriteria throws.
                if (tcDatacriteria.Trim()==BLL.BLLMsg.getMsg(154804)) {
                    lcBranchIdOrConstraint=BLL.BLLMsg.getMsg(154819);
                } else {
                    lcBranchIdOrConstraint=BLL.BLLMsg.getMsg(154866);
                }
                // With tnIgnorefirmnumber 0, the firm list stays empty and tcFirmfilter is not
                // read. Any other value splits tcFirmfilter on the separator text of message 3931,
                // giving one entry per firm, and each entry is later bound as its own parameter.
                string[] laFirmfilter = (tnIgnorefirmnumber) == 0 ? new string[0] : tcFirmfilter.Split(BLL.BLLMsg.getMsg(3931));
                string lcFirmparams = string.Empty;
                // Builds one named placeholder per entry, joined by the same separator: three
                // firms give :firm0, :firm1 and :firm2 with the separator between them. These
                // names must match the parameters added to the command before Fill.
                for (int lnFirm = 0; lnFirm < laFirmfilter.Length; lnFirm++) {
                    lcFirmparams += (lnFirm > 0 ? BLL.BLLMsg.getMsg(3931) : string.Empty) + ":firm" + lnFirm.ToString();
                }

                // This builds one of two forms of the firm condition. With tnIgnorefirmnumber 0,
                // gcFirmnumber is written into the text itself. Otherwise the placeholder list is
                // inserted between an opening and a closing text, with its separators swapped for
                // the text of message 110036.
                lcBranchConstraintWithOr = (tnIgnorefirmnumber) == 0 ? BLL.BLLMsg.getMsg(154958) + loLdcommon.gcFirmnumber + BLL.BLLMsg.getMsg(3837) : BLL.BLLMsg.getMsg(154907) + lcFirmparams.Replace(BLL.BLLMsg.getMsg(3931),BLL.BLLMsg.getMsg(110036)) + BLL.BLLMsg.getMsg(4021);
                // Makes the same choice with a different set of texts. This form is used in the
                // previous-year part of the query.
                lcBranchConstraint = (tnIgnorefirmnumber) == 0 ? BLL.BLLMsg.getMsg(155107) + loLdcommon.gcFirmnumber + BLL.BLLMsg.getMsg(3837) : BLL.BLLMsg.getMsg(155007) + lcFirmparams.Replace(BLL.BLLMsg.getMsg(3931),BLL.BLLMsg.getMsg(155058)) + BLL.BLLMsg.getMsg(4021);

                // The statement is assembled strictly by appending in this order, with every fixed
                // fragment taken from BLL.BLLMsg.getMsg. Moving a line therefore reorders the
                // statement's text.
                lcQuery += BLL.BLLMsg.getMsg(155156) + BLL.BLLMsg.getMsg(155193) + BLL.BLLMsg.getMsg(155284) + BLL.BLLMsg.getMsg(155367)
                    + BLL.BLLMsg.getMsg(155450) + BLL.BLLMsg.getMsg(155539) + BLL.BLLMsg.getMsg(155628) + BLL.BLLMsg.getMsg(155709);
                // ldNextday and the firm condition enter the first part of the query.
                lcQuery += BLL.BLLMsg.getMsg(155760) + ldNextday.ToString(lcDateformat) + BLL.BLLMsg.getMsg(602) + lcBranchConstraintWithOr;
                // gnFinancialyear is written in as plain digits.
                lcQuery += BLL.BLLMsg.getMsg(155845) + loLdcommon.gnFinancialyear.ToString() + BLL.BLLMsg.getMsg(475);
                // tnIncludepreviousyear 1 selects message 155926 here and later adds a whole block
                // for the previous year. Any other value selects message 156023 and adds no such
                // block.
                if (tnIncludepreviousyear == 1) {
                    lcQuery += BLL.BLLMsg.getMsg(155926) + lcCutofftype + BLL.BLLMsg.getMsg(475) + tcMainstring + BLL.BLLMsg.getMsg(475) + tcSubstring + lcCompany + BLL.BLLMsg.getMsg(475);
                } else {
                    lcQuery += BLL.BLLMsg.getMsg(156023) + lcCutofftype + BLL.BLLMsg.getMsg(475) + tcMainstring + BLL.BLLMsg.getMsg(475) + tcSubstring + lcCompany + BLL.BLLMsg.getMsg(475);
                }
                lcQuery += BLL.BLLMsg.getMsg(156042) + BLL.BLLMsg.getMsg(156073) + BLL.BLLMsg.getMsg(156136) + BLL.BLLMsg.getMsg(156195) + BLL.BLLMsg.getMsg(156254);
                if (tnIncludepreviousyear == 1) {
                    // The previous-year block has the same shape as the part above, but uses
                    // lcBranchConstraint and liYear in place of the current-year values.
                    lcQuery += BLL.BLLMsg.getMsg(156311) + BLL.BLLMsg.getMsg(156342) + BLL.BLLMsg.getMsg(156435) + BLL.BLLMsg.getMsg(156520)
                        + BLL.BLLMsg.getMsg(156605) + BLL.BLLMsg.getMsg(156696) + BLL.BLLMsg.getMsg(156787) + BLL.BLLMsg.getMsg(156870);
                    lcQuery += BLL.BLLMsg.getMsg(156969) + ldNextday.ToString(lcDateformat) + BLL.BLLMsg.getMsg(602) + lcBranchConstraint;
                    // tcMainstring and lcCompany are reused here, with every occurrence of message
                    // 157054's text replaced by message 157069's text before insertion.
                    lcQuery += tcMainstring.Replace(BLL.BLLMsg.getMsg(157054), BLL.BLLMsg.getMsg(157069)) + lcCompany.Replace(BLL.BLLMsg.getMsg(157054), BLL.BLLMsg.getMsg(157069)) + BLL.BLLMsg.getMsg(475);
                    // liYear is one less than gnFinancialyear.
                    liYear = loLdcommon.gnFinancialyear - 1;
                    lcQuery += BLL.BLLMsg.getMsg(157084) + liYear.ToString() + BLL.BLLMsg.getMsg(475);
                    lcQuery += BLL.BLLMsg.getMsg(156042) + BLL.BLLMsg.getMsg(157165) + BLL.BLLMsg.getMsg(157228) + BLL.BLLMsg.getMsg(157287) + BLL.BLLMsg.getMsg(157346);
                }
                // Only an exact 3 adds this extra part. A value of -3 skips it, even though the
                // row reshaping below treats -3 like 3 through Math.Abs.
                if (tnAngleselection == 3) {
                    lcQuery += BLL.BLLMsg.getMsg(157403) + BLL.BLLMsg.getMsg(157428) + BLL.BLLMsg.getMsg(157517) + BLL.BLLMsg.getMsg(157612)
                        + BLL.BLLMsg.getMsg(157693) + BLL.BLLMsg.getMsg(157780) + BLL.BLLMsg.getMsg(157867) + BLL.BLLMsg.getMsg(157946);
                    lcQuery += BLL.BLLMsg.getMsg(155760) + ldNextday.ToString(lcDateformat) + BLL.BLLMsg.getMsg(602) + lcBranchConstraintWithOr;
                    lcQuery += BLL.BLLMsg.getMsg(158053) + loLdcommon.gnFinancialyear.ToString() + BLL.BLLMsg.getMsg(475);
                    if (tnIncludepreviousyear == 1) {
                        lcQuery += BLL.BLLMsg.getMsg(158150) + lcCutofftype + BLL.BLLMsg.getMsg(475) + tcMainstring + BLL.BLLMsg.getMsg(475) + tcSubstring + lcCompany + BLL.BLLMsg.getMsg(475);
                    } else {
                        lcQuery += BLL.BLLMsg.getMsg(158263) + lcCutofftype + BLL.BLLMsg.getMsg(475) + tcMainstring + BLL.BLLMsg.getMsg(475) + tcSubstring + lcCompany + BLL.BLLMsg.getMsg(475);
                    }
                    lcQuery += BLL.BLLMsg.getMsg(158288) + BLL.BLLMsg.getMsg(158418) + BLL.BLLMsg.getMsg(156042) + BLL.BLLMsg.getMsg(156073)
                        + BLL.BLLMsg.getMsg(158543) + BLL.BLLMsg.getMsg(156195) + BLL.BLLMsg.getMsg(156254);
                    if (tnIncludepreviousyear == 1) {
                        lcQuery += BLL.BLLMsg.getMsg(156311) + BLL.BLLMsg.getMsg(156342) + BLL.BLLMsg.getMsg(158616) + BLL.BLLMsg.getMsg(156520)
                            + BLL.BLLMsg.getMsg(156605) + BLL.BLLMsg.getMsg(156696) + BLL.BLLMsg.getMsg(156787) + BLL.BLLMsg.getMsg(158715);
                        lcQuery += BLL.BLLMsg.getMsg(156969) + ldNextday.ToString(lcDateformat) + BLL.BLLMsg.getMsg(602) + lcBranchConstraint;
                        lcQuery += tcMainstring.Replace(BLL.BLLMsg.getMsg(157054), BLL.BLLMsg.getMsg(157069)) + lcCompany.Replace(BLL.BLLMsg.getMsg(157054), BLL.BLLMsg.getMsg(157069)) + BLL.BLLMsg.getMsg(475);
                        liYear = loLdcommon.gnFinancialyear - 1;
                        lcQuery += BLL.BLLMsg.getMsg(158919) + liYear.ToString() + BLL.BLLMsg.getMsg(475);
                        lcQuery += BLL.BLLMsg.getMsg(159002) + BLL.BLLMsg.getMsg(159123) + BLL.BLLMsg.getMsg(156042) + BLL.BLLMsg.getMsg(157165)
                            + BLL.BLLMsg.getMsg(158543) + BLL.BLLMsg.getMsg(157287) + BLL.BLLMsg.getMsg(157346);
                    }
                }
                lcQuery += BLL.BLLMsg.getMsg(159240) + BLL.BLLMsg.getMsg(159271) + BLL.BLLMsg.getMsg(159302) + BLL.BLLMsg.getMsg(159333)
                    + BLL.BLLMsg.getMsg(159366) + BLL.BLLMsg.getMsg(159399);

                // The two arrays are read in step: the date at position n is formatted into a
                // fixed segment, which is closed by the key at the same position, making thirteen
                // segments in all. Changing one array without the other shifts every later
                // segment.
                System.DateTime[] laOpendates = { ldNextday, ldFrom1, ldFrom2, ldFrom3, ldFrom4, ldFrom5, ldFrom6, ldFrom7, ldFrom8, ldFrom9, ldFrom10, ldFrom11, ldFrom12 };
                int[] laOpenkeys = { 159938, 160019, 160104, 160189, 160274, 160359, 160444, 160529, 160614, 160699, 160784, 160871, 160958 };
                for (int lnPos = 0; lnPos < laOpendates.Length; lnPos++) {
                    lcQuery += BLL.BLLMsg.getMsg(159498) + BLL.BLLMsg.getMsg(159545) + laOpendates[lnPos].ToString(lcDateformat) + BLL.BLLMsg.getMsg(159654);
                    lcQuery += BLL.BLLMsg.getMsg(159697) + BLL.BLLMsg.getMsg(159822) + BLL.BLLMsg.getMsg(159875) + BLL.BLLMsg.getMsg(laOpenkeys[lnPos]);
                }

                // Builds twelve cutoff segments, one per ldCutoffN, each taking its join,
                // separator and closing texts from the three key arrays at the same position.
                // Positions 3 to 5 and 9 to 11 use join key 161456, and positions 3 and 9 use
                // separator key 161507.
                System.DateTime[] laCutoffdates = { ldCutoff1, ldCutoff2, ldCutoff3, ldCutoff4, ldCutoff5, ldCutoff6, ldCutoff7, ldCutoff8, ldCutoff9, ldCutoff10, ldCutoff11, ldCutoff12 };
                int[] laCutoffjoinkeys = { 161154, 161154, 161154, 161456, 161456, 161456, 161154, 161154, 161154, 161456, 161456, 161456 };
                int[] laCutoffsepkeys = { 159822, 159822, 159822, 161507, 159822, 159822, 159822, 159822, 159822, 161507, 159822, 159822 };
                int[] laCutoffkeys = { 161207, 161290, 161373, 161558, 161641, 161724, 161807, 161890, 161973, 162056, 162141, 162226 };
                for (int lnPos = 0; lnPos < laCutoffdates.Length; lnPos++) {
                    lcQuery += BLL.BLLMsg.getMsg(159498) + BLL.BLLMsg.getMsg(161045) + laCutoffdates[lnPos].ToString(lcDateformat) + BLL.BLLMsg.getMsg(159654);
                    lcQuery += BLL.BLLMsg.getMsg(laCutoffjoinkeys[lnPos]) + lcBranchIdOrConstraint + BLL.BLLMsg.getMsg(475);
                    lcQuery += BLL.BLLMsg.getMsg(laCutoffsepkeys[lnPos]) + BLL.BLLMsg.getMsg(159875) + BLL.BLLMsg.getMsg(laCutoffkeys[lnPos]);
                }
                // The closing part of this section inserts ldNextday once more.
                lcQuery += BLL.BLLMsg.getMsg(162311) + BLL.BLLMsg.getMsg(162370);
                lcQuery += BLL.BLLMsg.getMsg(162435) + ldNextday.ToString(lcDateformat) + BLL.BLLMsg.getMsg(602);
                lcQuery += BLL.BLLMsg.getMsg(162528) + BLL.BLLMsg.getMsg(162563);

                // The firm condition is rebuilt with other texts for the rest of the query.
                // lcFirmparams is reused, so the same :firmN names appear again, while the binding
                // loop still adds only one parameter per name.
                lcBranchConstraintWithOr = (tnIgnorefirmnumber) == 0 ? BLL.BLLMsg.getMsg(162730) + loLdcommon.gcFirmnumber + BLL.BLLMsg.getMsg(23749) : BLL.BLLMsg.getMsg(162634) + lcFirmparams.Replace(BLL.BLLMsg.getMsg(3931),BLL.BLLMsg.getMsg(162683)) + BLL.BLLMsg.getMsg(4021);
                // lcCompany is rebuilt with different prefix texts for the rest of the query,
                // while lcCompanying keeps the value built earlier.
                lcCompany=string.Empty;
                // Applies the same branch test as before, split into two nested ifs.
                if(loLdcommon.gcBranchid.Substring(0,1)==BLL.BLLMsg.getMsg(154364)) {
                    if(loLdcommon.gcBranchid!=BLL.BLLMsg.getMsg(154367)) {
                        if(loLdcommon.gnSubho==1) {
                            lcCompany=BLL.BLLMsg.getMsg(154378);
                            for(int liSub=0; liSub<= loLdcommon.gaSubbranchho.Length-1; liSub++) {
                                lcCompany=lcCompany + BLL.BLLMsg.getMsg(162775) + loLdcommon.gaSubbranchho[liSub] + BLL.BLLMsg.getMsg(3837);
                                if((liSub+1)<=loLdcommon.gaSubbranchho.Length-1) {
                                    if(loLdcommon.gaSubbranchho[liSub+1].Trim()!=string.Empty) {
                                        lcCompany=lcCompany + BLL.BLLMsg.getMsg(154432);
                                    } else {
                                        lcCompany=lcCompany + BLL.BLLMsg.getMsg(154441);
                                        break;
                                    }
                                }
                            }
                        } else {
                            lcCompany=BLL.BLLMsg.getMsg(162806) + loLdcommon.gcBranchcode + BLL.BLLMsg.getMsg(3837);
                        }
                    }
                }

                // A long fixed run of fragments with no values inserted. Repeated keys place the
                // same text at several points.
                lcQuery += BLL.BLLMsg.getMsg(162845) + BLL.BLLMsg.getMsg(162876) + BLL.BLLMsg.getMsg(162987) + BLL.BLLMsg.getMsg(163205)
                    + BLL.BLLMsg.getMsg(163385) + BLL.BLLMsg.getMsg(163500) + BLL.BLLMsg.getMsg(163611) + BLL.BLLMsg.getMsg(163660)
                    + BLL.BLLMsg.getMsg(163896) + BLL.BLLMsg.getMsg(164136) + BLL.BLLMsg.getMsg(164372) + BLL.BLLMsg.getMsg(164600)
                    + BLL.BLLMsg.getMsg(164655) + BLL.BLLMsg.getMsg(164714) + BLL.BLLMsg.getMsg(164791) + BLL.BLLMsg.getMsg(164906)
                    + BLL.BLLMsg.getMsg(165090) + BLL.BLLMsg.getMsg(165302) + BLL.BLLMsg.getMsg(165405) + BLL.BLLMsg.getMsg(165504)
                    + BLL.BLLMsg.getMsg(165581) + BLL.BLLMsg.getMsg(165640) + BLL.BLLMsg.getMsg(165846) + BLL.BLLMsg.getMsg(165941)
                    + BLL.BLLMsg.getMsg(166006) + BLL.BLLMsg.getMsg(166081) + BLL.BLLMsg.getMsg(166301) + BLL.BLLMsg.getMsg(166507)
                    + BLL.BLLMsg.getMsg(166588) + BLL.BLLMsg.getMsg(166673) + BLL.BLLMsg.getMsg(166746) + BLL.BLLMsg.getMsg(166833)
                    + BLL.BLLMsg.getMsg(165581) + BLL.BLLMsg.getMsg(166908) + BLL.BLLMsg.getMsg(167114) + BLL.BLLMsg.getMsg(167215)
                    + BLL.BLLMsg.getMsg(166006) + BLL.BLLMsg.getMsg(167282) + BLL.BLLMsg.getMsg(166301) + BLL.BLLMsg.getMsg(166507)
                    + BLL.BLLMsg.getMsg(166588) + BLL.BLLMsg.getMsg(166673) + BLL.BLLMsg.getMsg(167502) + BLL.BLLMsg.getMsg(167585)
                    + BLL.BLLMsg.getMsg(167658) + BLL.BLLMsg.getMsg(167733) + BLL.BLLMsg.getMsg(167802) + BLL.BLLMsg.getMsg(167877)
                    + BLL.BLLMsg.getMsg(167952) + BLL.BLLMsg.getMsg(168061) + BLL.BLLMsg.getMsg(168199) + BLL.BLLMsg.getMsg(168337)
                    + BLL.BLLMsg.getMsg(168464) + BLL.BLLMsg.getMsg(168589) + BLL.BLLMsg.getMsg(168686) + BLL.BLLMsg.getMsg(168811)
                    + BLL.BLLMsg.getMsg(168886) + BLL.BLLMsg.getMsg(169248) + BLL.BLLMsg.getMsg(169333) + BLL.BLLMsg.getMsg(166588)
                    + BLL.BLLMsg.getMsg(169414) + BLL.BLLMsg.getMsg(169519);
                // Each later use of lcBranchConstraintWithOr swaps one piece of its text, message
                // 169741 or 183396, for a different replacement before inserting it. The one firm
                // condition is thus written several times in different wordings.
                lcQuery += BLL.BLLMsg.getMsg(169616) + lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(169741), BLL.BLLMsg.getMsg(169774)) + BLL.BLLMsg.getMsg(475);
                lcQuery += BLL.BLLMsg.getMsg(169815) + BLL.BLLMsg.getMsg(169880) + BLL.BLLMsg.getMsg(170005) + BLL.BLLMsg.getMsg(170153)
                    + BLL.BLLMsg.getMsg(170321) + BLL.BLLMsg.getMsg(170487);
                // tdTransactiondate itself, not ldNextday, is inserted here and in the similar
                // lines below.
                lcQuery += BLL.BLLMsg.getMsg(170621) + tdTransactiondate.ToString(lcDateformat) + BLL.BLLMsg.getMsg(170775);
                lcQuery += lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(169741), BLL.BLLMsg.getMsg(170810)) + BLL.BLLMsg.getMsg(170871);
                lcQuery += BLL.BLLMsg.getMsg(170892) + BLL.BLLMsg.getMsg(171032) + BLL.BLLMsg.getMsg(171119) + BLL.BLLMsg.getMsg(171206)
                    + BLL.BLLMsg.getMsg(171305) + BLL.BLLMsg.getMsg(171392) + BLL.BLLMsg.getMsg(171477);
                // Here the firm condition goes in unchanged.
                lcQuery += BLL.BLLMsg.getMsg(475) + lcBranchConstraintWithOr;
                lcQuery += BLL.BLLMsg.getMsg(171568) + BLL.BLLMsg.getMsg(171698) + BLL.BLLMsg.getMsg(171785);
                // Inserts lcCompany as rebuilt above.
                lcQuery += BLL.BLLMsg.getMsg(171870) + lcCompany;
                lcQuery += BLL.BLLMsg.getMsg(171955) + BLL.BLLMsg.getMsg(172068) + BLL.BLLMsg.getMsg(172173) + BLL.BLLMsg.getMsg(172298)
                    + BLL.BLLMsg.getMsg(162528) + BLL.BLLMsg.getMsg(172423) + BLL.BLLMsg.getMsg(172484) + BLL.BLLMsg.getMsg(172545)
                    + BLL.BLLMsg.getMsg(172614) + BLL.BLLMsg.getMsg(172695) + BLL.BLLMsg.getMsg(172784) + BLL.BLLMsg.getMsg(172873)
                    + BLL.BLLMsg.getMsg(172964) + BLL.BLLMsg.getMsg(173001) + BLL.BLLMsg.getMsg(173155) + BLL.BLLMsg.getMsg(173287)
                    + BLL.BLLMsg.getMsg(173386) + BLL.BLLMsg.getMsg(173475) + BLL.BLLMsg.getMsg(173524) + BLL.BLLMsg.getMsg(173738)
                    + BLL.BLLMsg.getMsg(173880) + BLL.BLLMsg.getMsg(174122) + BLL.BLLMsg.getMsg(174318) + BLL.BLLMsg.getMsg(164655)
                    + BLL.BLLMsg.getMsg(174373) + BLL.BLLMsg.getMsg(174454) + BLL.BLLMsg.getMsg(173475) + BLL.BLLMsg.getMsg(174515)
                    + BLL.BLLMsg.getMsg(174669) + BLL.BLLMsg.getMsg(174813) + BLL.BLLMsg.getMsg(174949) + BLL.BLLMsg.getMsg(175066)
                    + BLL.BLLMsg.getMsg(175181) + BLL.BLLMsg.getMsg(175300) + BLL.BLLMsg.getMsg(175367) + BLL.BLLMsg.getMsg(175613)
                    + BLL.BLLMsg.getMsg(175712) + BLL.BLLMsg.getMsg(175785) + BLL.BLLMsg.getMsg(175862) + BLL.BLLMsg.getMsg(174318)
                    + BLL.BLLMsg.getMsg(175300) + BLL.BLLMsg.getMsg(175927) + BLL.BLLMsg.getMsg(176075) + BLL.BLLMsg.getMsg(176202)
                    + BLL.BLLMsg.getMsg(175785) + BLL.BLLMsg.getMsg(175712) + BLL.BLLMsg.getMsg(175613) + BLL.BLLMsg.getMsg(175862)
                    + BLL.BLLMsg.getMsg(176315) + BLL.BLLMsg.getMsg(176394) + BLL.BLLMsg.getMsg(173475) + BLL.BLLMsg.getMsg(174515)
                    + BLL.BLLMsg.getMsg(174669) + BLL.BLLMsg.getMsg(174813) + BLL.BLLMsg.getMsg(176455) + BLL.BLLMsg.getMsg(176631)
                    + BLL.BLLMsg.getMsg(175300) + BLL.BLLMsg.getMsg(176795) + BLL.BLLMsg.getMsg(177043) + BLL.BLLMsg.getMsg(175712)
                    + BLL.BLLMsg.getMsg(175785) + BLL.BLLMsg.getMsg(175862) + BLL.BLLMsg.getMsg(174318) + BLL.BLLMsg.getMsg(175300)
                    + BLL.BLLMsg.getMsg(177148) + BLL.BLLMsg.getMsg(177320) + BLL.BLLMsg.getMsg(177482) + BLL.BLLMsg.getMsg(177636)
                    + BLL.BLLMsg.getMsg(177808) + BLL.BLLMsg.getMsg(177960) + BLL.BLLMsg.getMsg(178077) + BLL.BLLMsg.getMsg(178184)
                    + BLL.BLLMsg.getMsg(178259) + BLL.BLLMsg.getMsg(178344) + BLL.BLLMsg.getMsg(178604) + BLL.BLLMsg.getMsg(178699)
                    + BLL.BLLMsg.getMsg(178790) + BLL.BLLMsg.getMsg(178913) + BLL.BLLMsg.getMsg(175862) + BLL.BLLMsg.getMsg(178996)
                    + BLL.BLLMsg.getMsg(173475) + BLL.BLLMsg.getMsg(179073) + BLL.BLLMsg.getMsg(173738) + BLL.BLLMsg.getMsg(179225)
                    + BLL.BLLMsg.getMsg(179417) + BLL.BLLMsg.getMsg(179551) + BLL.BLLMsg.getMsg(174318) + BLL.BLLMsg.getMsg(164655)
                    + BLL.BLLMsg.getMsg(179662) + BLL.BLLMsg.getMsg(179741) + BLL.BLLMsg.getMsg(173475) + BLL.BLLMsg.getMsg(179073)
                    + BLL.BLLMsg.getMsg(173738) + BLL.BLLMsg.getMsg(179800) + BLL.BLLMsg.getMsg(179934) + BLL.BLLMsg.getMsg(179551)
                    + BLL.BLLMsg.getMsg(174318) + BLL.BLLMsg.getMsg(164655) + BLL.BLLMsg.getMsg(180068) + BLL.BLLMsg.getMsg(173475)
                    + BLL.BLLMsg.getMsg(179073) + BLL.BLLMsg.getMsg(173738) + BLL.BLLMsg.getMsg(179800) + BLL.BLLMsg.getMsg(180147)
                    + BLL.BLLMsg.getMsg(179551) + BLL.BLLMsg.getMsg(174318) + BLL.BLLMsg.getMsg(164655) + BLL.BLLMsg.getMsg(180272)
                    + BLL.BLLMsg.getMsg(180351) + BLL.BLLMsg.getMsg(180464) + BLL.BLLMsg.getMsg(180606) + BLL.BLLMsg.getMsg(180731)
                    + BLL.BLLMsg.getMsg(180848) + BLL.BLLMsg.getMsg(180963) + BLL.BLLMsg.getMsg(181107) + BLL.BLLMsg.getMsg(181154)
                    + BLL.BLLMsg.getMsg(181267) + BLL.BLLMsg.getMsg(181330) + BLL.BLLMsg.getMsg(181680) + BLL.BLLMsg.getMsg(52304)
                    + BLL.BLLMsg.getMsg(181753) + BLL.BLLMsg.getMsg(181826) + BLL.BLLMsg.getMsg(181919);
                lcQuery += BLL.BLLMsg.getMsg(182004) + lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(169741), BLL.BLLMsg.getMsg(169774)) + BLL.BLLMsg.getMsg(475);
                lcQuery += BLL.BLLMsg.getMsg(182117) + BLL.BLLMsg.getMsg(182170) + BLL.BLLMsg.getMsg(182283) + BLL.BLLMsg.getMsg(182332)
                    + BLL.BLLMsg.getMsg(182470) + BLL.BLLMsg.getMsg(182628) + BLL.BLLMsg.getMsg(182784);
                lcQuery += BLL.BLLMsg.getMsg(182907) + tdTransactiondate.ToString(lcDateformat) + BLL.BLLMsg.getMsg(170775);
                lcQuery += lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(169741), BLL.BLLMsg.getMsg(170810)) + BLL.BLLMsg.getMsg(475);
                lcQuery += BLL.BLLMsg.getMsg(183051) + BLL.BLLMsg.getMsg(183102) + BLL.BLLMsg.getMsg(183234) + BLL.BLLMsg.getMsg(183319);
                lcQuery += BLL.BLLMsg.getMsg(475) + lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(183396), BLL.BLLMsg.getMsg(183409)) + BLL.BLLMsg.getMsg(183422);
                lcQuery += BLL.BLLMsg.getMsg(183433) + BLL.BLLMsg.getMsg(183587) + BLL.BLLMsg.getMsg(183672) + BLL.BLLMsg.getMsg(183802);
                // Inserts lcCompany with message 184032's text replaced by message 184057's text.
                lcQuery += BLL.BLLMsg.getMsg(183921) + lcCompany.Replace(BLL.BLLMsg.getMsg(184032), BLL.BLLMsg.getMsg(184057));
                lcQuery += BLL.BLLMsg.getMsg(184082) + BLL.BLLMsg.getMsg(184193) + BLL.BLLMsg.getMsg(184296) + BLL.BLLMsg.getMsg(184371)
                    + BLL.BLLMsg.getMsg(184462) + BLL.BLLMsg.getMsg(184583) + BLL.BLLMsg.getMsg(184702) + BLL.BLLMsg.getMsg(184821)
                    + BLL.BLLMsg.getMsg(184854) + BLL.BLLMsg.getMsg(184919) + BLL.BLLMsg.getMsg(184978) + BLL.BLLMsg.getMsg(185059)
                    + BLL.BLLMsg.getMsg(185152) + BLL.BLLMsg.getMsg(185243) + BLL.BLLMsg.getMsg(185330) + BLL.BLLMsg.getMsg(185415)
                    + BLL.BLLMsg.getMsg(185450) + BLL.BLLMsg.getMsg(185644) + BLL.BLLMsg.getMsg(185727) + BLL.BLLMsg.getMsg(185806)
                    + BLL.BLLMsg.getMsg(185855) + BLL.BLLMsg.getMsg(185900) + BLL.BLLMsg.getMsg(185947) + BLL.BLLMsg.getMsg(185990)
                    + BLL.BLLMsg.getMsg(186033) + BLL.BLLMsg.getMsg(186080) + BLL.BLLMsg.getMsg(186165) + BLL.BLLMsg.getMsg(186210)
                    + BLL.BLLMsg.getMsg(186255) + BLL.BLLMsg.getMsg(186350) + BLL.BLLMsg.getMsg(186473) + BLL.BLLMsg.getMsg(186582)
                    + BLL.BLLMsg.getMsg(186681) + BLL.BLLMsg.getMsg(186778) + BLL.BLLMsg.getMsg(186891) + BLL.BLLMsg.getMsg(186908)
                    + BLL.BLLMsg.getMsg(186989) + BLL.BLLMsg.getMsg(187020) + BLL.BLLMsg.getMsg(187338) + BLL.BLLMsg.getMsg(32997)
                    + BLL.BLLMsg.getMsg(187379) + BLL.BLLMsg.getMsg(187420) + BLL.BLLMsg.getMsg(187481);
                lcQuery += BLL.BLLMsg.getMsg(187532) + lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(169741), BLL.BLLMsg.getMsg(169774)) + BLL.BLLMsg.getMsg(475);
                lcQuery += BLL.BLLMsg.getMsg(102070) + BLL.BLLMsg.getMsg(187611) + BLL.BLLMsg.getMsg(186891) + BLL.BLLMsg.getMsg(187690)
                    + BLL.BLLMsg.getMsg(187793) + BLL.BLLMsg.getMsg(187916) + BLL.BLLMsg.getMsg(188037);
                lcQuery += BLL.BLLMsg.getMsg(188124) + tdTransactiondate.ToString(lcDateformat) + BLL.BLLMsg.getMsg(170775);
                lcQuery += lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(169741), BLL.BLLMsg.getMsg(170810)) + BLL.BLLMsg.getMsg(475);
                lcQuery += BLL.BLLMsg.getMsg(188231) + BLL.BLLMsg.getMsg(188250);
                // tdPoadate appears only here and at the matching line further down.
                lcQuery += BLL.BLLMsg.getMsg(188349) + tdPoadate.ToString(lcDateformat) + BLL.BLLMsg.getMsg(170775);
                lcQuery += BLL.BLLMsg.getMsg(188422) + BLL.BLLMsg.getMsg(188519);
                lcQuery += BLL.BLLMsg.getMsg(475) + lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(183396), BLL.BLLMsg.getMsg(188608)) + BLL.BLLMsg.getMsg(188629);
                lcQuery += BLL.BLLMsg.getMsg(188736) + BLL.BLLMsg.getMsg(188841);
                // lcCompanying, the filter list, enters here. It is empty when no filter flag is 1
                // or when the branch test failed.
                lcQuery += BLL.BLLMsg.getMsg(188932) + lcCompanying;
                lcQuery += BLL.BLLMsg.getMsg(102070) + BLL.BLLMsg.getMsg(189017) + BLL.BLLMsg.getMsg(189070) + BLL.BLLMsg.getMsg(189123)
                    + BLL.BLLMsg.getMsg(189190) + BLL.BLLMsg.getMsg(189271) + BLL.BLLMsg.getMsg(189348) + BLL.BLLMsg.getMsg(189421)
                    + BLL.BLLMsg.getMsg(185415) + BLL.BLLMsg.getMsg(189492) + BLL.BLLMsg.getMsg(189702) + BLL.BLLMsg.getMsg(189807)
                    + BLL.BLLMsg.getMsg(185806) + BLL.BLLMsg.getMsg(185855) + BLL.BLLMsg.getMsg(185900) + BLL.BLLMsg.getMsg(185947)
                    + BLL.BLLMsg.getMsg(185990) + BLL.BLLMsg.getMsg(186033) + BLL.BLLMsg.getMsg(189906) + BLL.BLLMsg.getMsg(186165)
                    + BLL.BLLMsg.getMsg(186210) + BLL.BLLMsg.getMsg(186255) + BLL.BLLMsg.getMsg(186350) + BLL.BLLMsg.getMsg(186473)
                    + BLL.BLLMsg.getMsg(186582) + BLL.BLLMsg.getMsg(186681) + BLL.BLLMsg.getMsg(190009) + BLL.BLLMsg.getMsg(186891)
                    + BLL.BLLMsg.getMsg(186908) + BLL.BLLMsg.getMsg(186989) + BLL.BLLMsg.getMsg(187020) + BLL.BLLMsg.getMsg(187338)
                    + BLL.BLLMsg.getMsg(32997) + BLL.BLLMsg.getMsg(187379) + BLL.BLLMsg.getMsg(187420) + BLL.BLLMsg.getMsg(187481);
                lcQuery += BLL.BLLMsg.getMsg(187532) + lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(183396), BLL.BLLMsg.getMsg(190155)) + BLL.BLLMsg.getMsg(475);
                lcQuery += BLL.BLLMsg.getMsg(102070) + BLL.BLLMsg.getMsg(187611) + BLL.BLLMsg.getMsg(186891) + BLL.BLLMsg.getMsg(187690)
                    + BLL.BLLMsg.getMsg(187793) + BLL.BLLMsg.getMsg(187916) + BLL.BLLMsg.getMsg(188037);
                lcQuery += BLL.BLLMsg.getMsg(188124) + tdTransactiondate.ToString(lcDateformat) + BLL.BLLMsg.getMsg(170775);
                lcQuery += lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(169741), BLL.BLLMsg.getMsg(170810)) + BLL.BLLMsg.getMsg(475);
                lcQuery += BLL.BLLMsg.getMsg(188231) + BLL.BLLMsg.getMsg(188250);
                lcQuery += BLL.BLLMsg.getMsg(190176) + tdPoadate.ToString(lcDateformat) + BLL.BLLMsg.getMsg(170775);
                lcQuery += BLL.BLLMsg.getMsg(190267) + BLL.BLLMsg.getMsg(190382);
                lcQuery += BLL.BLLMsg.getMsg(475) + lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(169741), BLL.BLLMsg.getMsg(190491)) + BLL.BLLMsg.getMsg(190550);
                lcQuery += BLL.BLLMsg.getMsg(190677) + BLL.BLLMsg.getMsg(190802) + BLL.BLLMsg.getMsg(190893);
                // Both lists enter together: lcCompanying first, then lcCompany with one Replace
                // applied.
                lcQuery += BLL.BLLMsg.getMsg(191002) + lcCompanying + lcCompany.Replace(BLL.BLLMsg.getMsg(184032), BLL.BLLMsg.getMsg(191109));
                lcQuery += BLL.BLLMsg.getMsg(102070) + BLL.BLLMsg.getMsg(191136) + BLL.BLLMsg.getMsg(191211) + BLL.BLLMsg.getMsg(189123)
                    + BLL.BLLMsg.getMsg(189190) + BLL.BLLMsg.getMsg(189271) + BLL.BLLMsg.getMsg(189348) + BLL.BLLMsg.getMsg(189421)
                    + BLL.BLLMsg.getMsg(191284) + BLL.BLLMsg.getMsg(153432) + BLL.BLLMsg.getMsg(191305) + BLL.BLLMsg.getMsg(191326)
                    + BLL.BLLMsg.getMsg(191441) + BLL.BLLMsg.getMsg(191504) + BLL.BLLMsg.getMsg(191531) + BLL.BLLMsg.getMsg(191592)
                    + BLL.BLLMsg.getMsg(191643) + BLL.BLLMsg.getMsg(191720) + BLL.BLLMsg.getMsg(191767) + BLL.BLLMsg.getMsg(191305)
                    + BLL.BLLMsg.getMsg(191810) + BLL.BLLMsg.getMsg(191855) + BLL.BLLMsg.getMsg(191993) + BLL.BLLMsg.getMsg(192048)
                    + BLL.BLLMsg.getMsg(192099) + BLL.BLLMsg.getMsg(192186) + BLL.BLLMsg.getMsg(192245) + BLL.BLLMsg.getMsg(191855)
                    + BLL.BLLMsg.getMsg(191993) + BLL.BLLMsg.getMsg(192048) + BLL.BLLMsg.getMsg(192099) + BLL.BLLMsg.getMsg(192290)
                    + BLL.BLLMsg.getMsg(191504) + BLL.BLLMsg.getMsg(192335) + BLL.BLLMsg.getMsg(192364) + BLL.BLLMsg.getMsg(192413)
                    + BLL.BLLMsg.getMsg(191305) + BLL.BLLMsg.getMsg(191810) + BLL.BLLMsg.getMsg(192454) + BLL.BLLMsg.getMsg(191993)
                    + BLL.BLLMsg.getMsg(192048) + BLL.BLLMsg.getMsg(192594) + BLL.BLLMsg.getMsg(192691) + BLL.BLLMsg.getMsg(192245)
                    + BLL.BLLMsg.getMsg(192454) + BLL.BLLMsg.getMsg(191993) + BLL.BLLMsg.getMsg(192048) + BLL.BLLMsg.getMsg(192594)
                    + BLL.BLLMsg.getMsg(192290) + BLL.BLLMsg.getMsg(191504) + BLL.BLLMsg.getMsg(88891) + BLL.BLLMsg.getMsg(192750)
                    + BLL.BLLMsg.getMsg(192797) + BLL.BLLMsg.getMsg(192842) + BLL.BLLMsg.getMsg(192881) + BLL.BLLMsg.getMsg(192926)
                    + BLL.BLLMsg.getMsg(192971) + BLL.BLLMsg.getMsg(193064) + BLL.BLLMsg.getMsg(193185) + BLL.BLLMsg.getMsg(193234)
                    + BLL.BLLMsg.getMsg(193331) + BLL.BLLMsg.getMsg(193426) + BLL.BLLMsg.getMsg(186891) + BLL.BLLMsg.getMsg(187690)
                    + BLL.BLLMsg.getMsg(187793) + BLL.BLLMsg.getMsg(187916) + BLL.BLLMsg.getMsg(188037);
                lcQuery += BLL.BLLMsg.getMsg(193507) + tdTransactiondate.ToString(lcDateformat) + BLL.BLLMsg.getMsg(170775);
                lcQuery += lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(169741), BLL.BLLMsg.getMsg(170810)) + BLL.BLLMsg.getMsg(475);
                lcQuery += BLL.BLLMsg.getMsg(188231) + BLL.BLLMsg.getMsg(188250);
                lcQuery += BLL.BLLMsg.getMsg(193612) + lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(169741), BLL.BLLMsg.getMsg(193719));
                lcQuery += BLL.BLLMsg.getMsg(193758) + BLL.BLLMsg.getMsg(193845) + BLL.BLLMsg.getMsg(102070) + BLL.BLLMsg.getMsg(193940)
                    + BLL.BLLMsg.getMsg(193963) + BLL.BLLMsg.getMsg(194080) + BLL.BLLMsg.getMsg(194145) + BLL.BLLMsg.getMsg(194174)
                    + BLL.BLLMsg.getMsg(194237) + BLL.BLLMsg.getMsg(194260) + BLL.BLLMsg.getMsg(194311) + BLL.BLLMsg.getMsg(189190)
                    + BLL.BLLMsg.getMsg(189348) + BLL.BLLMsg.getMsg(194376) + BLL.BLLMsg.getMsg(186891) + BLL.BLLMsg.getMsg(194471)
                    + BLL.BLLMsg.getMsg(194568) + BLL.BLLMsg.getMsg(194661) + BLL.BLLMsg.getMsg(194758) + BLL.BLLMsg.getMsg(194825);
                lcQuery += lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(169741), BLL.BLLMsg.getMsg(194856)) + BLL.BLLMsg.getMsg(88452);
                lcQuery += BLL.BLLMsg.getMsg(194907) + BLL.BLLMsg.getMsg(195008) + BLL.BLLMsg.getMsg(195142) + BLL.BLLMsg.getMsg(195215)
                    + BLL.BLLMsg.getMsg(195304);
                lcQuery += BLL.BLLMsg.getMsg(194825) + lcBranchConstraintWithOr.Replace(BLL.BLLMsg.getMsg(169741), BLL.BLLMsg.getMsg(195371)) + BLL.BLLMsg.getMsg(475);
                // tdMarketdate is used only here.
                lcQuery += BLL.BLLMsg.getMsg(195420) + tdMarketdate.ToString(lcDateformat) + BLL.BLLMsg.getMsg(602);
                lcQuery += BLL.BLLMsg.getMsg(188231) + BLL.BLLMsg.getMsg(195507) + BLL.BLLMsg.getMsg(195574) + BLL.BLLMsg.getMsg(195671)
                    + BLL.BLLMsg.getMsg(195803) + BLL.BLLMsg.getMsg(102070) + BLL.BLLMsg.getMsg(195922) + BLL.BLLMsg.getMsg(195981)
                    + BLL.BLLMsg.getMsg(196042) + BLL.BLLMsg.getMsg(196113) + BLL.BLLMsg.getMsg(196172) + BLL.BLLMsg.getMsg(196229)
                    + BLL.BLLMsg.getMsg(196350) + BLL.BLLMsg.getMsg(196405) + BLL.BLLMsg.getMsg(102070) + BLL.BLLMsg.getMsg(196488)
                    + BLL.BLLMsg.getMsg(196555) + BLL.BLLMsg.getMsg(196650) + BLL.BLLMsg.getMsg(196733) + BLL.BLLMsg.getMsg(196804)
                    + BLL.BLLMsg.getMsg(196885) + BLL.BLLMsg.getMsg(196956) + BLL.BLLMsg.getMsg(196733) + BLL.BLLMsg.getMsg(197035)
                    + BLL.BLLMsg.getMsg(197110) + BLL.BLLMsg.getMsg(197193) + BLL.BLLMsg.getMsg(197280) + BLL.BLLMsg.getMsg(197369)
                    + BLL.BLLMsg.getMsg(197474) + BLL.BLLMsg.getMsg(197587) + BLL.BLLMsg.getMsg(197698) + BLL.BLLMsg.getMsg(197797)
                    + BLL.BLLMsg.getMsg(197906) + BLL.BLLMsg.getMsg(198005) + BLL.BLLMsg.getMsg(198112) + BLL.BLLMsg.getMsg(198219)
                    + BLL.BLLMsg.getMsg(198326) + BLL.BLLMsg.getMsg(198433) + BLL.BLLMsg.getMsg(198540) + BLL.BLLMsg.getMsg(198647)
                    + BLL.BLLMsg.getMsg(198754) + BLL.BLLMsg.getMsg(198861) + BLL.BLLMsg.getMsg(198968) + BLL.BLLMsg.getMsg(199079)
                    + BLL.BLLMsg.getMsg(199190) + BLL.BLLMsg.getMsg(199301) + BLL.BLLMsg.getMsg(199404) + BLL.BLLMsg.getMsg(199507)
                    + BLL.BLLMsg.getMsg(199610) + BLL.BLLMsg.getMsg(199713) + BLL.BLLMsg.getMsg(199816) + BLL.BLLMsg.getMsg(199919)
                    + BLL.BLLMsg.getMsg(200022) + BLL.BLLMsg.getMsg(200125) + BLL.BLLMsg.getMsg(200228) + BLL.BLLMsg.getMsg(200335)
                    + BLL.BLLMsg.getMsg(200442) + BLL.BLLMsg.getMsg(200549) + BLL.BLLMsg.getMsg(200598) + BLL.BLLMsg.getMsg(200657)
                    + BLL.BLLMsg.getMsg(200732) + BLL.BLLMsg.getMsg(200859);
                // These three lines write gcFirmnumber directly into the text, even when
                // tnIgnorefirmnumber selects the firm list.
                lcQuery += BLL.BLLMsg.getMsg(200928) + loLdcommon.gcFirmnumber + BLL.BLLMsg.getMsg(3837);
                lcQuery += BLL.BLLMsg.getMsg(201001);
                lcQuery += BLL.BLLMsg.getMsg(201112) + lcCutofftype + BLL.BLLMsg.getMsg(475) + lcCompanying;
                lcQuery += BLL.BLLMsg.getMsg(201205);
                lcQuery += BLL.BLLMsg.getMsg(201310) + loLdcommon.gcFirmnumber + BLL.BLLMsg.getMsg(3837);
                lcQuery += BLL.BLLMsg.getMsg(201401) + BLL.BLLMsg.getMsg(201531);
                lcQuery += BLL.BLLMsg.getMsg(201656) + loLdcommon.gcFirmnumber + BLL.BLLMsg.getMsg(3837);
                lcQuery += BLL.BLLMsg.getMsg(201757) + BLL.BLLMsg.getMsg(201897) + BLL.BLLMsg.getMsg(201926);

                // The adapter is stored on the passed object and runs on its open connection. The
                // finally block disposes it and sets the field to null.
                loLdcommon.moDataadapter=new OracleDataAdapter(lcQuery, loLdcommon.gcConn);
                // Placeholders are matched to parameters by their names rather than by the order
                // of the Add calls.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // Adds one parameter per firm entry, named without the colon. With
                // tnIgnorefirmnumber 0 the list is empty and no parameter is added.
                for (int lnFirm = 0; lnFirm < laFirmfilter.Length; lnFirm++) {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firm" + lnFirm.ToString(), laFirmfilter[lnFirm]));
                }
                // The connection is already open, so Fill uses it as it is and leaves it open.
                loLdcommon.moDataadapter.Fill(loDT);

                // Holds twelve amount columns named by message texts. The three arrays are
                // parallel, so position n in each is used together in the checks below.
                string[] laAmountcols = {
                    BLL.BLLMsg.getMsg(201981), BLL.BLLMsg.getMsg(202010), BLL.BLLMsg.getMsg(202039), BLL.BLLMsg.getMsg(202068),
                    BLL.BLLMsg.getMsg(202097), BLL.BLLMsg.getMsg(202126), BLL.BLLMsg.getMsg(202155), BLL.BLLMsg.getMsg(202184),
                    BLL.BLLMsg.getMsg(202213), BLL.BLLMsg.getMsg(202242), BLL.BLLMsg.getMsg(202273), BLL.BLLMsg.getMsg(202304) };
                string[] laCreditcheckcols = {
                    BLL.BLLMsg.getMsg(202335), BLL.BLLMsg.getMsg(202389), BLL.BLLMsg.getMsg(202443), BLL.BLLMsg.getMsg(202497),
                    BLL.BLLMsg.getMsg(202551), BLL.BLLMsg.getMsg(202605), BLL.BLLMsg.getMsg(202659), BLL.BLLMsg.getMsg(202713),
                    BLL.BLLMsg.getMsg(202767), BLL.BLLMsg.getMsg(202821), BLL.BLLMsg.getMsg(202879), BLL.BLLMsg.getMsg(202937) };
                string[] laCreditcols = {
                    BLL.BLLMsg.getMsg(202362), BLL.BLLMsg.getMsg(202416), BLL.BLLMsg.getMsg(202470), BLL.BLLMsg.getMsg(202524),
                    BLL.BLLMsg.getMsg(202578), BLL.BLLMsg.getMsg(202632), BLL.BLLMsg.getMsg(202686), BLL.BLLMsg.getMsg(202740),
                    BLL.BLLMsg.getMsg(202794), BLL.BLLMsg.getMsg(202850), BLL.BLLMsg.getMsg(202908), BLL.BLLMsg.getMsg(202966) };

                for(int rno=0;rno<=loDT.Rows.Count-1;rno++) {
                    System.Data.DataRow loRow=loDT.Rows[rno];
                    // The first amount column never stays negative; a negative value is set to 0.
                    if(System.Convert.ToDouble(loRow[laAmountcols[0]])<0) {
                        loRow[laAmountcols[0]]=0;
                    }
                    // For tnAngleselection 1 or -1, the other eleven amount columns are clamped at
                    // 0 as well.
                    if(System.Math.Abs(tnAngleselection)==1) {
                        for(int lnCol=1; lnCol<laAmountcols.Length; lnCol++) {
                            if(System.Convert.ToDouble(loRow[laAmountcols[lnCol]])<0) {
                                loRow[laAmountcols[lnCol]]=0;
                            }
                        }
                    }
                    // When the credit-check column is negative and the amount is positive, the
                    // credit column's value is added to the amount, so amounts 500 and -200 give
                    // 300. This rule is applied to the first column for every selection.
                    if(System.Convert.ToDouble(loRow[laCreditcheckcols[0]])<0) {
                        if(System.Convert.ToDouble(loRow[laAmountcols[0]])>0) {
                            loRow[laAmountcols[0]]=System.Convert.ToDouble(loRow[laAmountcols[0]])+ System.Convert.ToDouble(loRow[laCreditcols[0]]);
                        }
                    }
                    // The same credit rule reaches columns 2 to 12 only for selections 1 and 3,
                    // with either sign.
                    if(System.Math.Abs(tnAngleselection)==1 || System.Math.Abs(tnAngleselection)==3) {
                        for(int lnCol=1; lnCol<laAmountcols.Length; lnCol++) {
                            if(System.Convert.ToDouble(loRow[laCreditcheckcols[lnCol]])<0) {
                                if(System.Convert.ToDouble(loRow[laAmountcols[lnCol]])>0) {
                                    loRow[laAmountcols[lnCol]]=System.Convert.ToDouble(loRow[laAmountcols[lnCol]])+ System.Convert.ToDouble(loRow[laCreditcols[lnCol]]);
                                }
                            }
                        }
                    }
                    // For selections 1 and 3, the first column below tnAmount and every column
                    // after it are set to 0. With tnAmount 100 and amounts 500, 80 and 300, the
                    // row becomes 500, 0, 0.
                    if(System.Math.Abs(tnAngleselection)==1 || System.Math.Abs(tnAngleselection)==3) {
                        for(int lnCol=0; lnCol<laAmountcols.Length; lnCol++) {
                            if(System.Convert.ToDouble(loRow[laAmountcols[lnCol]])<tnAmount) {
                                for(int lnNext=lnCol; lnNext<laAmountcols.Length; lnNext++) {
                                    loRow[laAmountcols[lnNext]]=0;
                                }
                            }
                        }
                    } else if(System.Convert.ToDouble(loRow[laAmountcols[0]])<tnAmount) {
                        loRow[laAmountcols[0]]=0;
                    }
                }

                // Walks from the last row to the first and deletes each row whose message-202995
                // column is 0 or below. Rows from Fill are in the unchanged state, so Delete only
                // marks them, and reading a marked row's values throws. Walking backwards ensures
                // no marked row is read again.
                for(int i=loDT.Rows.Count-1;i>=0;i--) {
                    if(System.Convert.ToDouble(loDT.Rows[i][BLL.BLLMsg.getMsg(202995)])<=0) {
                        loDT.Rows[i].Delete();
                    }
                }
                // AcceptChanges removes the marked rows, so Rows.Count and the returned table hold
                // only the kept rows.
                loDT.AcceptChanges();
                string lcCustomerPath=string.Empty;
                // tlPriderenfile picks the name prefix, and Path.GetRandomFileName adds a random
                // part, so each run writes under a fresh name in folderPath.
                if(tlPriderenfile) {
                    lcCustomerPath=folderPath + BLL.BLLMsg.getMsg(203020) + System.IO.Path.GetRandomFileName() + BLL.BLLMsg.getMsg(805);
                } else {
                    lcCustomerPath=folderPath + BLL.BLLMsg.getMsg(203069) + System.IO.Path.GetRandomFileName() + BLL.BLLMsg.getMsg(805);
                }
                // The StreamWriter creates the file, or overwrites one with the same name, and
                // writes UTF-8 text.
                loColwriter = new System.IO.StreamWriter(lcCustomerPath);
                System.DateTime ldReqd=tdTransactiondate.AddMonths(2);
                ldReqd=System.DateTime.ParseExact(string.Format(BLL.BLLMsg.getMsg(153594),ldReqd.ToString(BLL.BLLMsg.getMsg(153615)),ldReqd.ToString(BLL.BLLMsg.getMsg(153620))),lcDateformat,new System.Globalization.CultureInfo(BLL.BLLMsg.getMsg(153629)));
                // liTotrecords is the number of kept rows, and liErrrecords counts the rows
                // written to this file.
                int liTotrecords=loDT.Rows.Count;
                int liErrrecords=0;
                for(int i=0; i <= loDT.Rows.Count-1; i++) {
                    // Rows whose first amount exceeds the message-203110 column go to this file.
                    // Each such row writes two lines, both built around its trimmed message-5286
                    // column value.
                    if(System.Convert.ToDouble(loDT.Rows[i][laAmountcols[0]])>System.Convert.ToDouble(loDT.Rows[i][BLL.BLLMsg.getMsg(203110)])) {
                        loColwriter.WriteLine(BLL.BLLMsg.getMsg(29084) + System.Convert.ToString(loDT.Rows[i][BLL.BLLMsg.getMsg(5286)]).Trim() + BLL.BLLMsg.getMsg(203131));
                        loColwriter.WriteLine(BLL.BLLMsg.getMsg(29084) + System.Convert.ToString(loDT.Rows[i][BLL.BLLMsg.getMsg(5286)]).Trim() + BLL.BLLMsg.getMsg(203194));
                        liErrrecords=liErrrecords+1;
                    }
                }

                // Closing before the statistics call flushes the text, so FileInfo.Length and the
                // last write time read below describe the finished file.
                if(loColwriter!=null) {
                    loColwriter.Close();
                }
                tcBlockedclients=lcCustomerPath;
                if(tlPriderenfile) {
                    // The return value of setUserImportFilesstat is ignored. A failure there goes
                    // to the error log from inside that method and does not stop the export.
                    // Header rows, error rows and file value are passed as 0, the total as
                    // liTotrecords and the exported count as liErrrecords.
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, BLL.BLLMsg.getMsg(203257),lcCustomerPath.Trim()+BLL.BLLMsg.getMsg(475), BLL.BLLMsg.getMsg(475), BLL.BLLMsg.getMsg(475), 0, liTotrecords, liErrrecords, new System.IO.FileInfo(lcCustomerPath).Length,  System.IO.File.GetLastWriteTime(lcCustomerPath), 0,0);
                } else {
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, BLL.BLLMsg.getMsg(203290),lcCustomerPath.Trim()+BLL.BLLMsg.getMsg(475), BLL.BLLMsg.getMsg(475), BLL.BLLMsg.getMsg(475), 0, liTotrecords, liErrrecords, new System.IO.FileInfo(lcCustomerPath).Length,  System.IO.File.GetLastWriteTime(lcCustomerPath), 0,0);
                }
                // The second file is named the same way, with its own pair of prefixes.
                string lcUnBlockedPath=string.Empty;
                if(tlPriderenfile) {
                    lcUnBlockedPath=folderPath + BLL.BLLMsg.getMsg(203315) + System.IO.Path.GetRandomFileName() + BLL.BLLMsg.getMsg(805);
                } else {
                    lcUnBlockedPath=folderPath + BLL.BLLMsg.getMsg(203370) + System.IO.Path.GetRandomFileName() + BLL.BLLMsg.getMsg(805);
                }
                loColwriter = new System.IO.StreamWriter(lcUnBlockedPath);
                // The counter restarts for the second file.
                liErrrecords=0;
                for(int i=0; i <= loDT.Rows.Count-1; i++) {
                    // This test is the exact complement of the first file's test, so a kept row
                    // goes to one file or the other, never both.
                    if(System.Convert.ToDouble(loDT.Rows[i][laAmountcols[0]])<=System.Convert.ToDouble(loDT.Rows[i][BLL.BLLMsg.getMsg(203110)])) {
                        loColwriter.WriteLine(BLL.BLLMsg.getMsg(29084) + System.Convert.ToString(loDT.Rows[i][BLL.BLLMsg.getMsg(5286)]).Trim() + BLL.BLLMsg.getMsg(203417));
                        loColwriter.WriteLine(BLL.BLLMsg.getMsg(29084) + System.Convert.ToString(loDT.Rows[i][BLL.BLLMsg.getMsg(5286)]).Trim() + BLL.BLLMsg.getMsg(203480));
                        liErrrecords=liErrrecords+1;
                    }
                }
                if(loColwriter!=null) {
                    loColwriter.Close();
                }
                tcBlockedclients=lcCustomerPath;
                // The out values hold the two file paths only on this success path; every other
                // exit sets both to null.
                tcUnblockedclients=lcUnBlockedPath;
                if(tlPriderenfile) {
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, BLL.BLLMsg.getMsg(203543),lcUnBlockedPath.Trim()+BLL.BLLMsg.getMsg(475), BLL.BLLMsg.getMsg(475), BLL.BLLMsg.getMsg(475), 0, liTotrecords, liErrrecords, new System.IO.FileInfo(lcUnBlockedPath).Length,  System.IO.File.GetLastWriteTime(lcUnBlockedPath), 0,0);
                } else {
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, BLL.BLLMsg.getMsg(203582),lcUnBlockedPath.Trim()+BLL.BLLMsg.getMsg(475), BLL.BLLMsg.getMsg(475), BLL.BLLMsg.getMsg(475), 0, liTotrecords, liErrrecords, new System.IO.FileInfo(lcUnBlockedPath).Length,  System.IO.File.GetLastWriteTime(lcUnBlockedPath), 0,0);
                }
                loLdcommon.gcErrormessage=BLL.BLLMsg.getMsg(5425);
                if(loLdcommon.gcConn.State==System.Data.ConnectionState.Open) {
                    loLdcommon.gcConn.Close();
                }
                // gcErrormessage ends as message 5425's text followed by the kept row count, so 42
                // kept rows append 42.
                loLdcommon.gcErrormessage=BLL.BLLMsg.getMsg(5425) + loDT.Rows.Count.ToString();
                if(loLdcommon.gcConn.State==System.Data.ConnectionState.Open) {
                    loLdcommon.gcConn.Close();
                }
                // The writer was already closed above, and Dispose after Close has no further
                // effect.
                loColwriter?.Dispose();
                loColwriter=null;
                lcQuery=null;
                // Returns the reshaped table of kept rows. The connection is already closed here,
                // and the finally block disposes it.
                return loDT;
            } catch (System.Exception loError) {
                // Every exception from the try lands here, such as a DBNull conversion, a failed
                // query, a short gcBranchid or a failed file write.
                int lnErrorline=0;
                // lnErrorline stays 0 unless the message-326 pattern matches past the start of the
                // stack trace. In that case, the first run of digits found a fixed distance after
                // the message-337 text becomes the reported number.
                if(System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, BLL.BLLMsg.getMsg(326))) {
                    if(System.Text.RegularExpressions.Regex.Match(loError.StackTrace,BLL.BLLMsg.getMsg(326)).Index >0) {
                        lnErrorline=System.Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(loError.StackTrace.Substring(loError.StackTrace.IndexOf(BLL.BLLMsg.getMsg(337), 0)+6), @"\d+").Value);
                    }
                }
                // Joins the exception message, the method name obtained through reflection and
                // lnErrorline into gcErrormessage.
                loLdcommon.gcErrormessage=BLL.BLLMsg.getMsg(5432) + loError.Message + System.Environment.NewLine + BLL.BLLMsg.getMsg(5479) + System.Reflection.MethodBase.GetCurrentMethod().Name + BLL.BLLMsg.getMsg(5498) + lnErrorline.ToString();
                // Unless that text begins with message 203613's text, it is replaced entirely by
                // message 203632's text. The log entry below still carries the stack trace and the
                // query text either way.
                if(loLdcommon.gcErrormessage.IndexOf(BLL.BLLMsg.getMsg(203613)) !=0) {
                    loLdcommon.gcErrormessage=BLL.BLLMsg.getMsg(203632);
                }
                tcBlockedclients=null;
                tcUnblockedclients=null;
                // Closes a file left open by a failure in the middle of writing.
                if(loColwriter!=null) {
                    loColwriter.Close();
                }
                loColwriter?.Dispose();
                loColwriter=null;
                // The log receives the final gcErrormessage, the stack trace and lcQuery as far as
                // it was built, which shows how far assembly got.
                loLdcommon.WriteToErrorLog(BLL.BLLMsg.getMsg(203725), loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, BLL.BLLMsg.getMsg(475), lcQuery);
                if(loLdcommon.gcConn.State==System.Data.ConnectionState.Open) {
                    loLdcommon.gcConn.Close();
                }
                return null;
            } finally {
                // Runs after every return above, early refusals included: the adapter and the
                // connection are disposed and both fields set to null. The passed ldclasslibrary
                // therefore needs a new open connection before it can serve another call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter=null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn=null;
            }
        }
    }
}
