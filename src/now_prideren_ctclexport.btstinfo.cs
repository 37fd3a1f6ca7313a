/*
 * Exports client rows from an Oracle query into a text file and also returns them as a DataTable.
 * btstinfo first checks that the connection held by loLdcommon is open and that the process is not
 * 32-bit on a 64-bit OS. It then picks an output folder and builds one SELECT, whose column list
 * and WHERE filters depend on the flags. It fills a table through loLdcommon.moDataadapter and
 * writes one §-separated line per row, then records the file in the user's import statistics and
 * reports status through loLdcommon.gcErrormessage. Once the try is entered, the adapter and the
 * connection in loLdcommon are disposed and set to null on every path, so a new open connection
 * must be assigned before the next call.
 */
using System;
using System.Data;
using System.IO;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
namespace zalvolin
{
    public partial class now_prideren_ctclexport : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table and sets tcbtstfile to the written path, or returns null with
        /// tcbtstfile null on failure and leaves the reason in gcErrormessage. tcClientlike is a
        /// LIKE pattern used only when tnEntireclient is 0. The firm filter binds gcFirmnumber only
        /// when tnIgnorefirm is 0.
        /// </summary>
        public DataTable btstinfo(Ldcommon.ldclasslibrary loLdcommon, int tnEntireclient, string tcClientlike, string tcFilepath, int tnTimeselection, DateTime tdStartdate, DateTime tdEnddate, string tcVersioncontrol, int tnOnlyactiveclient, int tnIgnorefirm, string tcFirmfilter, out string tcbtstfile, bool tlPriderenfile, int tnIgnoreProvider)
        {
            // These two checks run before the try, so their early returns skip the finally block
            // and leave gcConn assigned rather than disposed.
            if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
            { loLdcommon.gcErrormessage = "구글과 연결되어 있지 않습니다."; tcbtstfile = null;  return null; }
            // A 32-bit process on a 64-bit OS is refused. The connection is closed here but not
            // disposed.
            if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
            {
                loLdcommon.gcErrormessage = "x64 Platform (Target Architecture) 옵션을 x86으로 변경하시기 바랍니다.";
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                tcbtstfile = null;
                return null;
            }
            // Declared outside the try so the general catch can close a writer that was opened
            // before a failure.
            StreamWriter SW = null;
            // Kept outside the try so both catch blocks can log the SQL built so far. It is still
            // empty if the folder cannot be created.
            string tcSQL = string.Empty;
            try
            {
                string tcDefaultPath;
                // An empty or whitespace-only path falls back to the user's temp folder. A
                // non-empty one is trimmed, so " D:\out " becomes "D:\out". A null tcFilepath
                // throws inside the try and ends in the general catch.
                if (tcFilepath.Trim() == "")
                {
                    tcDefaultPath = System.IO.Path.GetTempPath();
                }
                else
                {
                    tcDefaultPath = tcFilepath.Trim();
                }
                // A failure to create the folder returns at once. Because this sits inside the
                // outer try, the finally block still disposes the connection.
                if (!Directory.Exists(tcDefaultPath))
                {
                    try
                    {
                        Directory.CreateDirectory(tcDefaultPath);
                    }
                    catch (Exception em)
                    {
                        string _x64 = string.Empty;
                        var regex = new Regex("<PID>(.*)</PID>");
                        if (regex.IsMatch(em.StackTrace))
                        {
                            Match match = regex.Match(em.StackTrace);
                            if (match.Index > 0) { _x64 = em.StackTrace.Substring(em.StackTrace.IndexOf("<PID>", 0) + 6); };
                        }
                        // The message names the folder that could not be created. The log call
                        // passes empty firm and user fields, unlike the general catch below.
                        loLdcommon.gcErrormessage = "지정한 폴더를 생성할 수 없습니다. path=" + tcDefaultPath + "\r\nAccess is denied";
                        loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, em.StackTrace, loLdcommon.gcErrormessage, string.Empty, "", tcSQL);
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        tcbtstfile = null;
                        return null;
                    }
                }
                string tcBTSTFileName = string.Empty;
                // The name is the folder, "btst_", the trimmed user id and a local timestamp to
                // the second. tlPriderenfile picks the .json extension and otherwise .js, but the
                // content is the same delimited text either way. Two calls by the same user within
                // one second produce the same name, and the later file overwrites the earlier one.
                if (tlPriderenfile) { tcBTSTFileName = tcDefaultPath + @"\btst_" + loLdcommon.gcUserid.Trim() + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".json"; }
                else { tcBTSTFileName = tcDefaultPath + @"\btst_" + loLdcommon.gcUserid.Trim() + "_" + System.DateTime.Now.ToString("yyyyMMddHHmmss") + ".js"; }
                System.Data.DataTable loDta = new System.Data.DataTable();
                // The base column list is selected on every call. The branches below append
                // further columns to it.
                tcSQL = "SELECT   A.ta_userid, A.tc_clientid, A.tc_clientname, A.tc_memcl, A.tc_mempb, A.tc_mempk, A.tc_memag, A.tc_memsw, A.tc_memfin, A.tc_memplf, A.tc_memetc, A.tc_setclient, A.tc_setpb, A.tc_setpk, A.tc_setag, A.tc_setsw, A.tc_setfin, A.tc_setplf, A.tc_setetc";
                tcSQL = tcSQL + ", A.tc_taxbizr, A.tc_taxbizk, A.tc_taxbizk1, A.tc_taxbizk2, A.tc_taxbizk3, A.tc_taxbizj, A.tc_taxbizj1, A.tc_taxbizj2, A.tc_taxbizj3, A.tc_taxbizp, A.tc_taxbizp1, A.tc_taxbizp2";
                tcSQL = tcSQL + ", A.tc_taxhomet, A.tc_taxhometelno, A.tc_taxhomezip, A.tc_taxhomeaddr1, A.tc_taxhomeaddr2, A.tc_taxhomeaddr3, A.tc_taxhomeeml, A.tc_taxhometelno, A.tc_taxhomezip, A.tc_taxhomeaddr1, A.tc_taxhomeaddr2, A.tc_taxhomeaddr3";
                tcSQL = tcSQL + ", A.tc_taxbizctt, A.tc_taxbizctt_telno, A.tc_taxbizctt_eml, A.tc_taxbizctt_mobileno, A.tc_taxbizctt_zip, A.tc_taxbizctt_addr1, A.tc_taxbizctt_addr2, A.tc_taxbizctt_addr3";
                tcSQL = tcSQL + ", A.tc_stddt_issueimpossible, A.tc_stddt_issueimpossibleyn, A.tc_grd_etcchk00_cd, A.tc_grd_etcchk01_cd, A.tc_grd_etcchk02_cd, A.tc_grd_etcchk03_cd, A.tc_grd_etcchk04_cd, A.tc_grd_etcchk05_cd, A.tc_grd_etcchk06_cd, A.tc_grd_etcchk07_cd, A.tc_grd_etcchk08_cd";
                tcSQL = tcSQL + ", A.tc_generalin1c1, A.tc_generalin1c2, A.tc_generalin1c3, A.tc_generalin1c4, A.tc_generalin1c5, A.tc_generalin1etcc1, A.tc_generalin1etcc2, A.tc_generalin1etcc3, A.tc_generalin1etcc4";
                tcSQL = tcSQL + ", A.tc_generalin2c1, A.tc_generalin2c2, A.tc_generalin2c3, A.tc_generalin2c4, A.tc_generalin2c5, A.tc_generalin2etcc1, A.tc_generalin2etcc2, A.tc_generalin2etcc3, A.tc_generalin2etcc4";
                tcSQL = tcSQL + ", A.tc_generalin3c1, A.tc_generalin3c2, A.tc_generalin3c3, A.tc_generalin3c4, A.tc_generalin3c5, A.tc_generalin3etcc1, A.tc_generalin3etcc2, A.tc_generalin3etcc3, A.tc_generalin3etcc4";
                tcSQL = tcSQL + ", A.tc_generalin4c1, A.tc_generalin4c2, A.tc_generalin4c3, A.tc_generalin4c4, A.tc_generalin4c5, A.tc_generalin4etcc1, A.tc_generalin4etcc2, A.tc_generalin4etcc3, A.tc_generalin4etcc4";
                tcSQL = tcSQL + ", A.tc_generalin5c1, A.tc_generalin5c2, A.tc_generalin5c3, A.tc_generalin5c4, A.tc_generalin5c5, A.tc_generalin5etcc1, A.tc_generalin5etcc2, A.tc_generalin5etcc3, A.tc_generalin5etcc4";
                tcSQL = tcSQL + ", A.tc_generalin6c1, A.tc_generalin6c2, A.tc_generalin6c3, A.tc_generalin6c4, A.tc_generalin6c5, A.tc_generalin6etcc1, A.tc_generalin6etcc2, A.tc_generalin6etcc3, A.tc_generalin6etcc4";

                tcSQL = tcSQL + ", A.tc_taxcorpagmt_stplandt, A.tc_taxcorpagmt_endplandt, A.tc_ebill_yn_yesorno";
                // These columns come from the outer joins added later, so a client with no
                // matching MIN4429 or P row gets 0 here instead of NULL.
                tcSQL += ", NVL(MIN4429.tc_taxbizt,0) as tc_taxbizt, NVL(MIN4429.tc_taxbizk,0) as tc_taxbizk, NVL(MIN4429.tc_taxbizsttax,0) as tc_taxbizsttax, NVL(MIN4429.tc_taxbizsttaxetc,0) as tc_taxbizsttaxetc, NVL(MIN4429.tc_taxbizdocu,0) as tc_taxbizdocu, NVL(MIN4429.tc_taxbizdocuetc,0) as tc_taxbizdocuetc, NVL(MIN4429.tc_taxbizaddr,0) as tc_taxbizaddr, NVL(p.tc_taxbizsttax,0) as tc_taxbizsttax, NVL(p.tc_taxbizsttaxetc,0) as tc_taxbizsttaxetc";

                // With tlPriderenfile the provider columns are all typed NULLs, so the result has
                // the same column names as the joined branch but no provider data.
                if (tlPriderenfile)
                {
                    tcSQL = tcSQL + " ,cast(null as VARCHAR2(4000)) AS tc_provider_domain, cast(null as VARCHAR2(4000)) AS tc_receiver_domain, cast(null as VARCHAR2(4000)) tc_receiver_yn, cast(null as VARCHAR2(4000)) AS tc_carrier_domain";
                    tcSQL = tcSQL + ", cast(null as VARCHAR2(4000)) as tc_carrier_link1_domain,cast(null as VARCHAR2(4000)) as tc_carrier_link2_domain,cast(null as VARCHAR2(4000)) as tc_rcvr_link1_domain,cast(null as VARCHAR2(4000)) as tc_rcvr_link2_domain";
                    tcSQL = tcSQL + ", cast(null as VARCHAR2(4000)) as tc_regno2, cast(null as int) as tn_Providerno, cast(null as number) as tn_bizr, cast(null as VARCHAR2(4000)) as tc_cp_name, cast(null as VARCHAR2(4000)) tc_cp_corpno, cast(null as VARCHAR2(4000)) tc_cp_util";
                    tcSQL = tcSQL + ", cast(null as VARCHAR2(4000)) as tc_cp_type, cast(null as VARCHAR2(4000)) as tc_ep_name, cast(null as VARCHAR2(4000)) as tc_ep_corpno, cast(null as VARCHAR2(4000)) tc_ep_util, cast(null as VARCHAR2(4000)) as tc_ep_type";
                    tcSQL = tcSQL + ", cast(null as VARCHAR2(4000)) as tc_el_name, cast(null as VARCHAR2(4000)) as tc_el_corpno, cast(null as VARCHAR2(4000)) tc_el_util, cast(null as VARCHAR2(4000)) as tc_el_type";
                    tcSQL = tcSQL + ", cast(null as VARCHAR2(4000)) as tc_carrier_bizr, cast(null as VARCHAR2(4000)) as tc_carrier_name, cast(null as VARCHAR2(4000)) as tc_carrier_corpno, cast(null as VARCHAR2(4000)) as tc_carrier_util, cast(null as VARCHAR2(4000)) as tc_carrier_type";
                    tcSQL = tcSQL + ", cast(null as nvarchar2(2000)) as tc_parent_clientid, cast(null as VARCHAR2(4000)) as tc_parent_clientname, cast(null as VARCHAR2(4000)) as tc_parent_corpno, cast(null as VARCHAR2(4000)) as tc_parent_util, cast(null as VARCHAR2(4000)) as tc_parent_type";
                }
                else if (tnIgnoreProvider == 0)
                {
                    // Adds the provider, receiver and carrier columns. A NULL MIN20 domain becomes
                    // 'N' in tc_receiver_yn. A missing MIN4429 client id falls back to
                    // MIN20.tc_uniqsecu and then to a fixed value. When tlPriderenfile is false
                    // and tnIgnoreProvider is nonzero, neither branch runs, and the result has
                    // none of these columns.
                    tcSQL = tcSQL + @",      MIN08.tc_link1_domain AS tc_provider_domain
                                            ,MIN15.tc_link1_domain AS tc_receiver_domain
                                            ,(case 
                                            when MIN20.tc_link1_domain is not null then 'Y'
                                            else 'N'
                                            end) tc_receiver_yn
                                            ,MIN23.tc_link1_domain AS tc_carrier_domain
,MIN102.tc_link1_domain as tc_carrier_link1_domain,MIN102.tc_link2_domain as tc_carrier_link2_domain,MIN105.tc_link1_domain as tc_rcvr_link1_domain,MIN105.tc_link2_domain as tc_rcvr_link2_domain
, MIN4314.tc_regno2, cast(null as int) as tn_Providerno, cast(null as number) as tn_bizr, MIN08.tc_name as tc_cp_name, cast(null as VARCHAR2(4000)) tc_cp_corpno, NVL(MIN8864.tc_provider_util,0) tc_cp_util
, NVL(MIN4429.tc_taxbizt,0) as tc_cp_type, MIN15.tc_name as tc_ep_name, MIN15.tc_regno2 as tc_ep_corpno, NVL(MIN8864.tc_rcvr_util,0) tc_ep_util, NVL(MIN4429.tc_taxbizt,0) as tc_ep_type
,MIN20.tc_name as tc_el_name, MIN20.tc_regno2 as tc_el_corpno, NVL(MIN8864.tc_specrcvr_util,0) as tc_el_util, NVL(MIN4429.tc_taxbizt,0) as tc_el_type
, NVL(MIN23.tc_bizr,0) as tc_carrier_bizr, MIN23.tc_name as tc_carrier_name, MIN23.tc_regno2 as tc_carrier_corpno 
, NVL(MIN8864.tc_carrier_util,0) as tc_carrier_util, NVL(MIN4429.tc_taxbizt,0) as tc_carrier_type, NVL(MIN4429.tc_clientid,nvl(MIN20.tc_uniqsecu,'9999999999998')) as tc_parent_clientid, MIN105.tc_name as tc_parent_clientname, MIN105.tc_regno2 as tc_parent_corpno, cast(null as int) as tc_parent_util, NVL(MIN4429.tc_taxbizt,0) as tc_parent_type";
                }
                // The client rows are filtered in a derived table A, closed before the joins below; every
                // filter starts with AND, so the WHERE is opened here whether or not the firm is filtered.
                tcSQL = tcSQL + " FROM (SELECT * FROM mfdata.mcm_client a WHERE 1 = 1";
                // Both values are bound parameters, not concatenated text. The placeholder names
                // must match the Parameters.Add calls below, which are guarded by the same
                // conditions.
                if (tnIgnorefirm.Equals(0)) { tcSQL = tcSQL + " AND   a.tc_userid = :tcFirmnumber"; }
                if (tnEntireclient.Equals(0)) { tcSQL = tcSQL + " AND   a.tc_clientid like :tcClientlike"; }
                // Only a tnTimeselection of 1 filters by tc_stddt_issueimpossible. The dates are
                // formatted into the SQL text as yyyy-MM-dd, so their time of day is dropped.
                if (tnTimeselection.Equals(1))
                {
                    tcSQL = tcSQL + " AND a.tc_stddt_issueimpossible >= To_date('" + tdStartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd')";
                    // The end date is inclusive: rows up to midnight after the end day are in the
                    // range, whatever their time of day.
                    tcSQL = tcSQL + " AND a.tc_stddt_issueimpossible < To_date('" + tdEnddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') + 1";
                }
                // Blocked clients are excluded on every call. A NULL tc_blockyn also fails the <>
                // test in SQL, so those rows are excluded too.
                tcSQL = tcSQL + " AND A.tc_blockyn <> 'Y'";
                // The joins are appended after the WHERE filters and the blocked-client test, which
                // stay inside the derived table A that the joins are made to.
                tcSQL = tcSQL + @") A left outer join   (
select A.tn_clientkey,A.tc_clientid,A.tc_name,A.tc_taxbizt,A.tc_taxbizk,A.tc_taxbizsttax,A.tc_taxbizsttaxetc,A.tc_taxbizdocu,A.tc_taxbizdocuetc,A.tc_taxbizaddr,A.tc_userid
from MFDATA.MIN4429 A 
where A.td_date=(select MAX(B.td_date) from MFDATA.MIN4429 B where B.tc_clientid=A.tc_clientid and B.tc_taxbizt not in ('1', '2'))
) MIN4429 on A.tc_clientid=MIN4429.tc_clientid
left outer join 
(
select TC_USERID,TC_CLIENTID, TC_CLIENTTPKEY, TC_BIZR,TC_TAXBIZ, TC_CARRIER, TC_CARRIERSUPP, TC_MECLID, TC_MECLFRDT, TC_MECLTODT, TC_MECLACCT, 
       TC_BILLCYCLE, TC_BILLBASISDT, TC_LOGOFILE, TC_SETDEF, TC_DUANAMT, TC_DUANAMT_MAXYY, TC_DUANAMT_MAXMM, TC_DUANAMT_MAXDD, TC_PAYPLANSTDT, TC_BILLSEQCBASIC, TC_BILLSEQCDUA, TC_BILLSEQE, TC_TAX, TC_TAXBILLIMP, TC_TAXBILLTPL, TC_TAXBILLTYPE, 
       TC_TAXBASISDT, TC_ETCCHK00, TC_ETCCHK00YN, TC_ETCCHK01, TC_ETCCHK01YN, TC_ETCCHK02, TC_ETCCHK02YN, TC_ETCCHK03, TC_ETCCHK03YN, TC_ETCCHK04, TC_ETCCHK04YN, 
       TC_ETCCHK05, TC_ETCCHK05YN, TC_ETCCHK06, TC_ETCCHK06YN, TC_ETCCHK07, TC_ETCCHK07YN, TC_MEM1, TC_MEM2, TC_MEM3, TC_MEM4, TC_MEM5, TC_MEM6, TC_MEM7, 
       TC_MEMETC, TC_SET1, TC_SET2, TC_SET3, TC_SET4, TC_SET5, TC_SET6, TC_SET7, TC_ETCNO, TN_DUANAMT, TN_DUANAMT_MON, TN_DUANAMT_TUE, 
       TN_DUANAMT_WED, TN_DUANAMT_THU, TN_DUANAMT_FRI, TN_DUANAMT_SAT, TN_DUANAMT_SUN, TN_CHARGEAMT_QTY, TN_CHARGEAMT_YR, TN_CHARGEAMT_MM, 
       TN_CHARGEAMT_DD, TN_CHARGEAMT_MON, TN_CHARGEAMT_TUE, TN_CHARGEAMT_WED, TN_CHARGEAMT_THU, TN_CHARGEAMT_FRI, TN_CHARGEAMT_SAT, 
       TN_CHARGEAMT_SUN, TC_DEFINE1, TC_DEFINE2, TC_DEFINE3, TC_DEFINE4, TC_DEFINE5, TC_DEFINE6, TC_DEFINE7, TC_DEFINE8, TN_DEFINERATE1, 
       TN_DEFINERATE2, TN_DEFINERATE3, TN_DEFINERATE4, TN_DEFINERATE5, TN_DEFINERATE6, TN_DEFINERATE7, TN_DEFINERATE8, TC_FEEPAYNO, TC_DOCU, TC_DOCUETC, 
       TC_ACTTRRPT, TC_ACTTRRPTETC, TC_TAXBILLRCV, TC_TAXBILLETC, TC_ADDR1, TC_ADDR2, TC_ADDR3, TC_BILLSTDT, TC_SETETC, TC_TAXBIZSTTAX, TC_TAXBIZSTTAXETC
       from mfdata.mbm_client

      ) P on P.tc_clientid = A.tc_clientid
left outer join (select tn_providerkey,tn_Providerno,(case when tn_regel3not52in22=2 then '영세' when tn_RegEL3NOT5225GER40='2' then '감면' else '일반' end) tc_provider_util,(case when tn_regel5not524030=2 then '영세' when tn_regel5not524030='2' then '감면' else '일반' end) tc_rcvr_util,(case when tn_regel8not0112229=2 then '영세' when tn_regel8not0112229='2' then '감면' else '일반' end) tc_specrcvr_util,(case when tn_regel10not1129=2 then '영세' when tn_regel10not1129='2' then '감면' else '일반' end) tc_carrier_util,(case when tn_regel10not1129=2 then '영세' when tn_regel10not1129='2' then '감면' else '일반' end) tc_parent_util,tc_userid,tc_clientid,tc_bizr,tc_docunumber,td_taxdate from MFDATA.MBM_CLIENT_ETC) MIN8864 ON MIN4429.tc_userid=MIN8864.tc_userid AND MIN4429.tc_clientid = MIN8864.tc_clientid
                    ";

                // In the joins above, MIN4429 keeps, for each client, the rows dated at that
                // client's latest td_date among rows whose tc_taxbizt is not '1' or '2'. Several
                // rows on that date would each join and repeat the client. MIN8864 is joined
                // through MIN4429, so a client without a MIN4429 row also gets NULLs from MIN8864.
                loLdcommon.moDataadapter = new OracleDataAdapter(tcSQL, loLdcommon.gcConn);
                // Binding by name ties each added parameter to its :name placeholder rather than
                // to its position in the text.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                if (tnIgnorefirm.Equals(0)) { loLdcommon.moDataadapter.SelectCommand.Parameters.Add("tcFirmnumber", loLdcommon.gcFirmnumber); }
                if (tnEntireclient.Equals(0)) { loLdcommon.moDataadapter.SelectCommand.Parameters.Add("tcClientlike", tcClientlike); }
                // Fill runs the query on the shared connection and creates one table column for
                // each selected column.
                loLdcommon.moDataadapter.Fill(loDta);

                int tnQty = 0;
                // Counts the lines written. It is passed to the statistics call and ends equal to
                // loDta.Rows.Count, since the loop adds one per row.
                int tnQty_summary = 0;
                // The file is opened only after the query succeeds, so a failed query creates no
                // file. An existing file with the same name is overwritten, using StreamWriter's
                // default UTF-8 encoding.
                SW = new StreamWriter(tcBTSTFileName);

int lnCnt=0;
				// Each row becomes one line of five fields joined by §. The client id and
				// tc_taxbizj are trimmed and the other three are not. A database NULL prints as an
				// empty field, so the values C01, J, R, Contact and a NULL email give
				// "C01§J§R§Contact§".
				while (lnCnt <= loDta.Rows.Count - 1)
					{
                    SW.WriteLine(loDta.Rows[lnCnt]["tc_clientid"].ToString().Trim()
					+ "§" + loDta.Rows[lnCnt]["tc_taxbizj"].ToString().Trim() 
					+ "§" + loDta.Rows[lnCnt]["tc_taxbizr"].ToString() 
					+ "§" + loDta.Rows[lnCnt]["tc_taxbizctt"].ToString() 
					+ "§" + loDta.Rows[lnCnt]["tc_taxbizctt_eml"].ToString());
                    tnQty_summary += 1;
                    lnCnt++;
                    }

                // Closing before the file is measured flushes the buffer, so the FileInfo length
                // used below counts every written line.
                if (SW != null) { SW.Close(); }

                // The output path is set before the statistics call. If that call throws, the
                // catch resets tcbtstfile to null even though the file already exists on disk.
                tcbtstfile = tcBTSTFileName;
                // The statistics source label depends on tlPriderenfile; the rest of the arguments
                // are the same in both branches.
                if (tlPriderenfile) { loLdcommon.setUserImportFilesstat(System.DateTime.Now, "prideren", tcBTSTFileName.Trim() + "", "", "", 0, tnQty, tnQty_summary, new FileInfo(tcBTSTFileName).Length, System.IO.File.GetLastWriteTime(tcBTSTFileName), 0, 0); }
                else { loLdcommon.setUserImportFilesstat(System.DateTime.Now, "다산", tcBTSTFileName.Trim() + "", "", "", 0, tnQty, tnQty_summary, new FileInfo(tcBTSTFileName).Length, System.IO.File.GetLastWriteTime(tcBTSTFileName), 0, 0); }

                // The success text ends with the row count appended directly, so 12 rows add "12"
                // right after the message.
                loLdcommon.gcErrormessage = "정상 조회되었습니다." + loDta.Rows.Count.ToString(); ; ;
                // The connection is closed here and then disposed in the finally block after the
                // return value has been chosen.
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }

                // The writer was already closed above, so disposing it only releases the reference
                // before returning.
                SW?.Dispose();
                SW = null;
                tcSQL = null;
                return loDta;
            }
            catch (Exception em)
            {
                // _x64 stays 0 unless the stack trace contains a <PID> marker after its first
                // character.
                int _x64 = 0;
                var regex = new Regex("<PID>(.*)</PID>");
                if (regex.IsMatch(em.StackTrace))
                {
                    Match match = regex.Match(em.StackTrace);
                    if (match.Index > 0) { _x64 = Convert.ToInt32(em.StackTrace.Substring(em.StackTrace.IndexOf("<PID>", 0) + 6)); };
                }
                // The message combines the exception text, the method name and _x64. Unlike the
                // folder error, this log call gets the firm number, the user id and the SQL text
                // built before the failure.
                loLdcommon.gcErrormessage = "데이타 조회 오류:" + em.Message + System.Environment.NewLine + "오류가 발생한 메소드:" + System.Reflection.MethodBase.GetCurrentMethod().Name + " 원도우(x64:1/x86:0) 비트:" + _x64.ToString();
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, em.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, tcSQL);
                if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                // A writer opened before the failure is closed to release the partly written file.
                // The file itself stays on disk.
                if (SW != null) { SW.Close(); }
                SW?.Dispose();
                SW = null;
                tcbtstfile = null;
                return null;
            }
            finally
            {
                // Runs after every return inside the try, including both catch paths, so the
                // adapter and the connection in loLdcommon are released and set to null whenever
                // the try was entered.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                    loLdcommon.moDataadapter = null;
                }
                // Because gcConn is set to null here, the open-state check at the top of the next
                // call needs a newly assigned connection on loLdcommon.
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                    loLdcommon.gcConn = null;
                }
            }
        }
    }
}
