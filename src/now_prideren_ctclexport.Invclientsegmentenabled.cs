/*
 * Exports code-detail rows from an Oracle database into a pipe-delimited text file and also
 * returns those rows as a DataTable. The method first checks the connection and the process
 * bitness, then picks the output folder. It builds one large SQL query whose filters are switched
 * by the integer flags and fills a table from it. It then reads the latest publication date and,
 * if asked, an IPO client list, and writes a header plus one line per row, with an optional extra
 * _CGE line. On success or failure it reports through loLdcommon.gcErrormessage. On every path
 * inside the try it disposes the adapter and the connection held by loLdcommon.
 */
namespace zalvolin
{
	using System;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Text.RegularExpressions;
	using BLL;
	using Oracle.ManagedDataAccess.Client;

	public partial class now_prideren_ctclexport : BllDisposable
	{

		//create the txt code detail file for prideren or non omneys, passes gcFilepath

		public System.Data.DataTable Invclientsegmentenabled(string tcFilepath, Ldcommon.ldclasslibrary loLdcommon, int tnEntireclient, string tcClientlike, int tnOnlyactiveclient, string tcFirmfilter, out string tcProductfile, string tcVersionnumber, bool tlPriderenfile, int tnTimeselection, System.DateTime tdStartdate, System.DateTime tdEnddate, int tnOnlymodified, int tnIgnoreprovider, int tnIncludeipo)
		{
			// This check runs before the try block, so on this path neither the catch nor the
			// finally runs.
			if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "There is no database connection";
				tcProductfile = null;
				return null;
			}

			// A 32-bit process on a 64-bit OS stops here. The connection is closed, but it is not
			// disposed or set to null, because this check also sits outside the try and the
			// finally does not run.
			if (Environment.Is64BitOperatingSystem == true)
			{

				if (Environment.Is64BitProcess == false)
				{
					loLdcommon.gcErrormessage = "You are using a 32 bit version of Databridge on a 64 bit machine. Please check the documentation and install the 64 bit version of Databridge.";
					if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					tcProductfile = null;
					return null;
				}

			}

			// Both are declared outside the try so that the catch can close a half-written file
			// and log the SQL text that was last built.
			StreamWriter loStreamwriter = null;
			string lcCommand = String.Empty;
			try
			{


				string lcLocalfilepath;
				// A null tcFilepath throws here, inside the try, so the catch handles it and the
				// method returns null.
				if (tcFilepath.Trim() == "")
				{
					// An empty or blank path falls back to the user's temp folder.
					lcLocalfilepath = System.IO.Path.GetTempPath();
				}
				else
				{
					lcLocalfilepath = tcFilepath.Trim();
				}

				//Create a new directory if none exists
				if (System.IO.Directory.Exists(lcLocalfilepath) == false)
				{
					// If the folder cannot be created, the method sets a message, logs it and
					// returns null. Because that return is inside the outer try, the finally still
					// disposes the adapter and the connection.
					try
					{
						System.IO.Directory.CreateDirectory(lcLocalfilepath);
					}
					catch (Exception loErr)
					{
						_ = string.Empty;
						if (Regex.IsMatch(loErr.StackTrace, "line"))
						{
							if (Regex.Match(loErr.StackTrace, "line").Index > 0)
							{

								_ = Convert.ToString(loErr.StackTrace.Substring((loErr.StackTrace.IndexOf("." + "line", 0) + 6)));
							}
						}

						loLdcommon.gcErrormessage = "Directory:- " + lcLocalfilepath + " does not exist. Please check with the Report Folder under Preference";
						loLdcommon.WriteToErrorLog("Error Stacktrace", loErr.StackTrace, loLdcommon.gcErrormessage, "", "", lcCommand);
						if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						tcProductfile = null;
						return null;
					}
				}

				string lcTimefilter = String.Empty;
				string[] laFirmfilter = null;


				// Only tnTimeselection 1 adds a date window; any other value leaves lcTimefilter
				// empty, and appending it later adds nothing.
				if (tnTimeselection == 1)
				{
					// The end bound is exclusive and one day later, so the whole end day is
					// included. For example, start 1 Mar and end 31 Mar give cgr_date >=
					// '01-Mar-…' and < '01-Apr-…'. The month text comes from the current culture
					// and is compared as a string literal that Oracle converts.
					lcTimefilter = "and ((cgr_date >= '" + tdStartdate.ToString("dd-MMM-yyyy") + "')";
					lcTimefilter = lcTimefilter + " and cgr_date < '" + tdEnddate.AddDays(1).ToString("dd-MMM-yyyy") + "')";
				}

				string lcProductfilepath = String.Empty;
				if (tlPriderenfile == true)
				{
					// The file name carries the user id and the current time down to seconds. For
					// example, user ABC at 14:05:09 on 5 Mar 2024 gives
					// PRIDEREN_CODETAIL_CTCL_ABC_05Mar2024_14050909.txt. Two runs by the same user
					// in the same second get the same name, and the second run overwrites the
					// first.
					lcProductfilepath = lcLocalfilepath + "\\PRIDEREN_CODETAIL_CTCL_" + loLdcommon.gcUserid.Trim() + "_" + System.DateTime.Now.ToString("ddMMMyyyy_HHmmssss") + ".txt";
				}
				else
				{
					// Custom-group files use the same naming scheme with a different prefix.
					lcProductfilepath = lcLocalfilepath + "\\CUSTOMGP_CODETAIL_CTCL_" + loLdcommon.gcUserid.Trim() + "_" + System.DateTime.Now.ToString("ddMMMyyyy_HHmmssss") + ".txt";
				}
				// This table is the method's result on success; the caller owns it and it is not
				// disposed here.
				System.Data.DataTable loDatatable = new System.Data.DataTable();
				lcCommand = lcCommand + "SELECT srvtype.srvt_descr as IC_SRV_SERVICE,";
				lcCommand = lcCommand + " 'CTCL'  as IC_SRV_CLIENTGROUP,";
				lcCommand = lcCommand + "  ctc_custcode as IC_SRV_CLIENT,";
				lcCommand = lcCommand + "  fsrc_firmid as IC_SRV_FIRMID,";
				lcCommand = lcCommand + "  cgr_date as IC_SRV_START_DATE,";
				lcCommand = lcCommand + "  (CASE";
				// For an active linked client, the end date is Ctcl_DBASSIGN, else ULC_ENDDATE,
				// else 01-jan-2039.
				lcCommand = lcCommand + "	       WHEN NVL(ULC_ACTIVE,0) = 1";
				lcCommand = lcCommand + "	   THEN NVL((CASE WHEN Ctcl_DBASSIGN is not null";
				lcCommand = lcCommand + "	                  THEN Ctcl_DBASSIGN";
				lcCommand = lcCommand + "	                ELSE ULC_ENDDATE";
				lcCommand = lcCommand + "	           END),to_date('01-jan-2039','dd-MON-yyyy'))";
				// For other rows without ctc_dbassign, the end date is one day before the latest
				// cgr_date among codetail rows whose refcgl matches this row's glrefno. A null
				// date counts as 31-dec-2100, so one null gives 30-dec-2100.
				lcCommand = lcCommand + "	       ELSE (CASE WHEN ctc_dbassign is  null then (select max(Nvl(cgR_date,'31-dec-2100'))-1 from codetail ctr where refcgl=codetail.ctc_glrefno)";
				lcCommand = lcCommand + "	             ELSE ctc_dbassign";
				lcCommand = lcCommand + "	        END)";
				lcCommand = lcCommand + "	     END) as IC_SRV_END_DATE,";
				lcCommand = lcCommand + "       sstt_strathput    as IC_SRV_SECTYPEUSED,";
				lcCommand = lcCommand + "  ctc_revpaystatus  as IC_SRV_REVPAYSTATUS,";
				// Rows with ctc_selopt 1 get a fixed marker text; other rows get their note, or
				// 'N.A' when it is null.
				lcCommand = lcCommand + "   (case when ctc_selopt = 1 then '***SETTLE REF MATCH***' else (CASE WHEN ctc_note is null THEN 'N.A' ELSE ctc_note END) END) as IC_SRV_UNCONFSUMMARY,";

				// The availability window comes from the sf subquery joined below and defaults to
				// 00:30–23:59 when no schedule row matches.
				lcCommand = lcCommand + " case when sf.feestarttime is not null then sf.feestarttime else '00:30' end as  IC_SRV_STARTAVAILTIME , case when sf.feeendtime is not null then sf.feeendtime else '23:59' end  as IC_SRV_ENDAVAILTIME  ,";

				lcCommand = lcCommand + "       'RTA' as IC_SRV_TYPE, ";
				lcCommand = lcCommand + "       firm_name as IC_SRV_FIRM_NAME,";
				lcCommand = lcCommand + "       ctc_custname as IC_SRV_CLIENT_NAME,";
				lcCommand = lcCommand + "       'CODETAIL' as PRODUCT_CODE_TYPE, ";
				lcCommand = lcCommand + "       SRO_firstquotedate as IC_SRV_FROM_DATE, ";
				lcCommand = lcCommand + "       SRO_lastquotedate  as IC_SRV_TO_DATE, ";
				// ctc_fcclsno is selected only for the IPO lookup in the write loop and is not
				// written to the file.
				lcCommand = lcCommand + "       (Case WHEN CGR_BILLCATEGORY =1 THEN 'SUCCESS' ELSE 'OTHER_THAN_SUCCESS' END) as IC_SRV_CLIENT_CATEGORY, ctc_fcclsno ";
				// The cross join pairs every codetail row with every feed_PRIDEREN row, and its
				// cutoff dates are used in the timestamp filters further down. An empty
				// feed_PRIDEREN yields no rows at all.
				lcCommand = lcCommand + "  FROM Codetail cross join feed_PRIDEREN ";
				lcCommand = lcCommand + " left outer join usrlinkclient on ( ulc_fcclsno = ctc_fcclsno ) ";
				lcCommand = lcCommand + " left outer join afssrv on ( afssrv.service_firmid = codetail.firmid ) ";
				lcCommand = lcCommand + " left outer join firmcode on ( firmcode.firmid = codetail.afsfirmid ) ";
				lcCommand = lcCommand + " left outer join svctypecode on ( svctypecode.servicetype_id = afssrv.service_servicetypeid ) ";
				lcCommand = lcCommand + " left outer join client on ( client.cfcl_primarykey = codetail.ctc_fcclsno ) ";
				lcCommand = lcCommand + " left outer join sectype on (SECTYPE.SECTYPE_PRIMARYKEY=codetail.CTC_SECTYPE) ";
				lcCommand = lcCommand + " left outer join secsubtyp on (SECSUBTYP.SECTYPE_id=sectype.SECTYPE_PRIMARYKEY and SECSUBTYP.SECSUBTYP_PRIMARYKEY=codetail.CTC_SECSUBTYP)";
				lcCommand = lcCommand + " left outer join strtypes on strtypes.strtype_id=secsubtyp.strtype_id ";
				lcCommand = lcCommand + " left outer join cgraph on ( cgraph.cgr_primarykey = codetail.ctc_glrefno ) ";
				//code Added on 14/07/2015 to handle Milelstone Service Details
				lcCommand = lcCommand + " left outer join SRVMILESVCDET on (SRVMILESVCDET.SRO_LINK = cgraph.cgr_fcintno) ";
				lcCommand = lcCommand + " left outer join srvtype on (SRVTYPE.SRVT_PRIMARYKEY = SRVMILESVCDET.FCSRVTYPE) ";

				lcCommand = lcCommand + " left outer join fsrcode on (fsrcode.fsrc_primarykey=codetail.CTC_FSRLNO) ";
				lcCommand = lcCommand + " left outer join contsrdetail on (contsrdetail.CSD_FCSRLNO = fsrcode.fsrc_primarykey) ";
				lcCommand = lcCommand + " left outer join conrates on (conrates.con_primarykey= contsrdetail.csd_primarykey ) ";
				lcCommand = lcCommand + " left outer join contract on (contract.con_primarykey= conrates.fccon_primarykey )";
				lcCommand = lcCommand + " left outer join conmostsrv on (contract.CON_PRIMARYKEY=conmostsrv.fccon_primarykey) ";

				lcCommand = lcCommand + " left outer join sredet on (sredet.fcsro_primarykey = CGRAPH.cgr_fcintno)";
				lcCommand = lcCommand + " left outer join SROHDR_EXTLNK on (SROHDR_EXTLNK.fcsro_primarykey = CGRAPH.cgr_fcintno)";
				lcCommand = lcCommand + " left outer join SROHDR_COMDET on (SROHDR_COMDET.fcsro_primarykey = CGRAPH.cgr_fcintno)";
				lcCommand = lcCommand + " left outer join SSTTYPE on (SSTTYPE.SSTT_PRIMARYKEY=codetail.CTC_FCSSTT)";
				// The sf subquery takes, per fsrcode key, the earliest LL_START and the latest
				// LL_END, joined through MOSTXREF, and combines them with UNION ALL. The outer min
				// and max then split them into start and end times.
				lcCommand = lcCommand + " left outer join ( SELECT min(timee) as feestarttime, max(timee) as feeendtime,ffsr_primarykey from (    SELECT min(LL_START) as timee, fsrcode.fsrc_primarykey as ffsr_primarykey    from CONSRPROGCHG    LEFT OUTER JOIN MOSTXREF ON (MOSTXREF.CON_PRIMARYKEY = CONSRPROGCHG.FCCON_PRIMARYKEY)    left outer join fsrcode on fsrcode.fsrc_primarykey=commost    group by fsrc_primarykey Union All  SELECT max(LL_END)   as timee, fsrcode.fsrc_primarykey as ffsr_primarykey    from CONSRPROGCHG     LEFT OUTER JOIN MOSTXREF ON (MOSTXREF.CON_PRIMARYKEY=CONSRPROGCHG.FCCON_PRIMARYKEY)     left outer join fsrcode on fsrcode.fsrc_primarykey=commost     group by fsrc_primarykey   ) group by ffsr_primarykey)sf on (sf.ffsr_primarykey=codetail.CTC_FSRLNO )";
				// code Addedon 27/08/7016" to fetch the PTM Code and other information for OMNESIS code enrichment

				lcCommand = lcCommand + " left outer join ptmcode on (ptmcode.ptmc_primarykey=codetail.ctc_fcptmno)";
				lcCommand = lcCommand + " left outer join ptmcode ptm on (ptm.ptmc_primarykey=codetail.ctc_ratever)";
				lcCommand = lcCommand + " left outer join ptmsrv on (ptmsrv.ORD_FCPTMNO=codetail.ctc_fcptmno)";
				lcCommand = lcCommand + " left outer join srvtype srvt on (srvt.srvt_primarykey=ptmsrv.ord_fcsrvty)";
				// These are the base filters: no '*BR*' exchange code, not user-coded, and a fixed
				// other-class number.
				lcCommand = lcCommand + " WHERE  nvl(ctc_exbr_code,'*')<>'*BR*' and ctc_usercoded=0 and ctc_othclsno = 'CTC0000000000001'";
				// The trailing \n ends the SQL line comment started by "--"; without it, every
				// clause appended later would also be commented out.
				lcCommand = lcCommand + " and (cgr_internalstatus >= 410 and cgr_internalstatus <460 )--and billingCategory = 1\n";


				// Every fragment in this block is appended without line breaks, so the "--" at its
				// start turns the rest of the block, up to the \n at its end, into one SQL
				// comment. As a result the block adds no active condition.
				if (tnOnlymodified == 1)
				{
					lcCommand = lcCommand + "--and (sro_lastquotedate >= CURR_PRIDEREN_EXT.LAST_QD or CGR_DATE  >= CURR_PRIDEREN_EXT.LAST_CD or  (CGR_BILLCATEGORY =2 and   CGR_DESPATCHDATE  >= CURR_PRIDEREN_EXT.LAST_CD))";
					lcCommand = lcCommand + "--and   CURR_PRIDEREN_EXT.FCLASSNO='" + loLdcommon.gcFirmnumber + "' ";
					lcCommand = lcCommand + "--and (xfiledate >= '" + tdStartdate.ToString("dd-MMM-yyyy") + "')";
					lcCommand = lcCommand + " and xfiledate <= '" + tdEnddate.ToString("dd-MMM-yyyy") + "')";
					//code  Added on 20/06/2014 to handle the case of new service chargecode being added to Prideren with secondary firm updates separately. Client list files needs to be resent to Prideren
					lcCommand = lcCommand + "--and (sro_lastquotedate >= CURR_PRIDEREN_EXT.LAST_QD_CS or CGR_DATE  >= CURR_PRIDEREN_EXT.LAST_CD_CS or  (CGR_BILLCATEGORY =2 and   CGR_DESPATCHDATE  >= CURR_PRIDEREN_EXT.LAST_CD_CS))";
					lcCommand = lcCommand + "--and   CURR_PRIDEREN_EXT.FCLASSNO='" + loLdcommon.gcFirmnumber + "' ";
					lcCommand = lcCommand + "--and (xfiledate >= '" + tdStartdate.ToString("dd-MMM-yyyy") + "')";
					lcCommand = lcCommand + " and xfiledate <= '" + tdEnddate.ToString("dd-MMM-yyyy") + "')";
					lcCommand = lcCommand + "--and (sro_lastquotedate >= CURR_PRIDEREN_EXT.LAST_QD_CH or CGR_DATE  >= CURR_PRIDEREN_EXT.LAST_CD_CH or  (CGR_BILLCATEGORY =2 and   CGR_DESPATCHDATE  >= CURR_PRIDEREN_EXT.LAST_CD_CH))";
					lcCommand = lcCommand + "--and   CURR_PRIDEREN_EXT.FCLASSNO='" + loLdcommon.gcFirmnumber + "' ";
					lcCommand = lcCommand + "--and (xfiledate >= '" + tdStartdate.ToString("dd-MMM-yyyy") + "')";
					lcCommand = lcCommand + " and xfiledate <= '" + tdEnddate.ToString("dd-MMM-yyyy") + "')";
					lcCommand = lcCommand + "--and (sro_lastquotedate >= CURR_PRIDEREN_EXT.LAST_QD_CH_CS or CGR_DATE  >= CURR_PRIDEREN_EXT.LAST_CD_CH_CS or  (CGR_BILLCATEGORY =2 and   CGR_DESPATCHDATE  >= CURR_PRIDEREN_EXT.LAST_CD_CH_CS))";
					lcCommand = lcCommand + "--and   CURR_PRIDEREN_EXT.FCLASSNO='" + loLdcommon.gcFirmnumber + "' ";
					lcCommand = lcCommand + "--and (xfiledate >= '" + tdStartdate.ToString("dd-MMM-yyyy") + "')";
					lcCommand = lcCommand + " and xfiledate <= '" + tdEnddate.ToString("dd-MMM-yyyy") + "')";
					lcCommand = lcCommand + "--and (sro_lastquotedate >= CURR_PRIDEREN_EXT.LAST_QD_FS or CGR_DATE  >= CURR_PRIDEREN_EXT.LAST_CD_FS or  (CGR_BILLCATEGORY =2 and   CGR_DESPATCHDATE  >= CURR_PRIDEREN_EXT.LAST_CD_FS))";
					lcCommand = lcCommand + "--and   CURR_PRIDEREN_EXT.FCLASSNO='" + loLdcommon.gcFirmnumber + "' ";
					lcCommand = lcCommand + "--and (xfiledate >= '" + tdStartdate.ToString("dd-MMM-yyyy") + "')";
					lcCommand = lcCommand + " and xfiledate <= '" + tdEnddate.ToString("dd-MMM-yyyy") + "')";
					lcCommand = lcCommand + "--and (sro_lastquotedate >= CURR_PRIDEREN_EXT.LAST_QD_FS_CS or CGR_DATE  >= CURR_PRIDEREN_EXT.LAST_CD_FS_CS or  (CGR_BILLCATEGORY =2 and   CGR_DESPATCHDATE  >= CURR_PRIDEREN_EXT.LAST_CD_FS_CS))";
					lcCommand = lcCommand + "--and   CURR_PRIDEREN_EXT.FCLASSNO='" + loLdcommon.gcFirmnumber + "' ";
					lcCommand = lcCommand + "--and (xfiledate >= '" + tdStartdate.ToString("dd-MMM-yyyy") + "')";
					lcCommand = lcCommand + " and xfiledate <= '" + tdEnddate.ToString("dd-MMM-yyyy") + "')\n";

				}


				// Only rows whose firm equals the AFS firm, whose service status is 2 and whose
				// usesrvdtl is 0 are kept, with start and commence dates no later than
				// 31-dec-2039.
				lcCommand = lcCommand + " and codetail.firmid=codetail.afsfirmid and service_servicestatusid in (2) and codetail.usesrvdtl=0 and case when  ULC_ACTIVE  = 1 then   ulc_startdate else CGR_DATE  end <= '31-dec-2039'  and CGR_COMMEDDATE <= '31-dec-2039' ";
				// These WHERE tests reject NULLs. A row with no matching sectype, strtypes,
				// secsubtyp, conrates or ssttype row therefore drops out, even though those tables
				// are outer-joined.
				lcCommand = lcCommand + " and sectype.sectype_omnesis=1 and upper(strtypes.strtype_code) in ('RETURN','RETURN_WITH_DISCOUNT')";
				lcCommand = lcCommand + " and secsubtyp.secsubtyp_admissiontype not in ('IPO','PART-PAID')";
				lcCommand = lcCommand + "  and conrates.con_primarykey is not null";


				lcCommand = lcCommand + "  and ssttype.sst_code not in ('15','30')";
				// Added on 07/12/2017 to ignore automatically created FSRCODES for Commission Manager Updation
				lcCommand = lcCommand + "  and  (CASE WHEN (fsrc_principal3party1 like '%ZZZ-%' and (fsrccode like '9999-%-D' or fsrccode like '9998-%-S')) THEN 1 ELSE 0 END)  = 0 ";
				lcCommand = lcCommand + "AND case when  ULC_ACTIVE  = 1 then   ulc_startdate else CGR_DATE  end <= '31-dec-2039' ";

				// When tnEntireclient is 0, the filter is a suffix match, because only a leading %
				// is added. For example, "ABC" matches "XABC" and "ABC", and an empty tcClientlike
				// matches every non-null code. Quotes are doubled so the value stays inside the
				// literal.
				if (tnEntireclient == 0)
				{
					lcCommand = lcCommand + " AND CTC_CUSTCODE like '%" + tcClientlike.Replace("'", "''") + "' ";
				}
				// An empty filter restricts rows to the caller's own firm number. A null filter is
				// not equal to String.Empty, reaches Split and throws into the catch.
				if (tcFirmfilter == String.Empty)
				{
					lcCommand = lcCommand + " and  FIRMCODE.firm_number='" + loLdcommon.gcFirmnumber + "' ";
				}
				else
				{
					// Each comma-separated firm gets its own bind placeholder. For example, "F1,
					// F2" gives ":firm0,:firm1", and the values are trimmed when the parameters
					// are added.
					laFirmfilter = tcFirmfilter.Split(',');
					string lcFirmbinds = String.Empty;
					for (int lnFirm = 0; lnFirm < laFirmfilter.Length; lnFirm++)
					{
						lcFirmbinds = lcFirmbinds + (lnFirm == 0 ? "" : ",") + ":firm" + lnFirm.ToString();
					}
					lcCommand = lcCommand + " and  FIRMCODE.firm_number IN (" + lcFirmbinds + ")";
				}
				// This keeps rows stamped on or after either the code or the client last-export
				// date, and a null date counts as 2004-01-01.
				if (tnOnlymodified == 1)
				{
					lcCommand = lcCommand + " and (codetail.ctc_tstamp >= case when feed_PRIDEREN.PRIDEREN_LASTDATECODE is null then to_date('2004-01-01','yyyy-mm-dd') else feed_PRIDEREN.PRIDEREN_LASTDATECODE end   or codetail.ctc_tstamp >= case when feed_PRIDEREN.PRIDEREN_LASTDATECLIENT is null then to_date('2004-01-01','yyyy-mm-dd') else feed_PRIDEREN.PRIDEREN_LASTDATECLIENT end )";
				}
				// Prideren files cap the timestamp at the code last-export date, and custom files
				// cap it at the client date unless tnIgnoreprovider is non-zero. A null cutoff
				// makes the comparison unknown, so no rows pass.
				if (tlPriderenfile == true)
				{
					lcCommand = lcCommand + " and codetail.ctc_tstamp <= feed_PRIDEREN.PRIDEREN_LASTDATECODE";
				}
				else
				{
					if (tnIgnoreprovider == 0)
					{
						lcCommand = lcCommand + " and codetail.ctc_tstamp <= feed_PRIDEREN.PRIDEREN_LASTDATECLIENT";
					}
				}

				// The file date must lie between 01-jan-2004 and the database's current time.
				lcCommand = lcCommand + " and xfiledate >= '01-jan-2004'";
				lcCommand = lcCommand + " and upper(ctc_fuudid) in ('GLTYPEFIN','GLTYPEINTRW')";
				lcCommand = lcCommand + " and nvl(fsrc_fmscode,'*')<>';'";
				lcCommand = lcCommand + " and xfiledate <= sysdate ";
				// Added on 10/10/2016 to ignore exporting codes when the job is running.

				lcCommand = lcCommand + lcTimefilter;


				if (tnOnlyactiveclient == 1)
				{
					lcCommand = lcCommand + " AND ULC_ACTIVE  = 1 ";
				}


				// This repeats the IC_SRV_END_DATE expression because Oracle does not allow a
				// select-list alias in WHERE. It keeps rows whose end date is on or after
				// xfiledate.
				lcCommand = lcCommand + " and  " + " case when " + " ULC_ACTIVE  = 1 then" + " nvl((case when Ctcl_DBASSIGN is not null then Ctcl_DBASSIGN else ULC_ENDDATE end),to_date(" + "'01-jan-2039','dd-MON-yyyy'))" + " else " + " case when ctc_dbassign is  null then (select max(Nvl(cgR_date,'31-dec-2100'))-1 from codetail ctr where refcgl=codetail.ctc_glrefno) else ctc_dbassign end  end  >= " + " xfiledate";


				// The adapter is kept in loLdcommon.moDataadapter so that the finally can dispose
				// whichever adapter was assigned there last.
				Oracle.ManagedDataAccess.Client.OracleDataAdapter loCodeadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcCommand, loLdcommon.gcConn);
				if (laFirmfilter != null)
				{
					for (int lnFirm = 0; lnFirm < laFirmfilter.Length; lnFirm++)
					{
						// Parameters are added in the same order as the :firmN placeholders, so
						// they line up even when the command binds by position.
						loCodeadapter.SelectCommand.Parameters.Add(new OracleParameter("firm" + lnFirm.ToString(), laFirmfilter[lnFirm].Trim()));
					}
				}
				loLdcommon.moDataadapter = loCodeadapter;
				loLdcommon.moDataadapter.Fill(loDatatable);

				//code Added on 27/09/17 to find the latest Publication that may be changed between QR and CR Publishing

				System.Data.DataTable loDatatablePublication = new System.Data.DataTable();
				string lcStartDate = String.Empty;
				lcCommand = String.Empty;
				// This query gets each AFS firm's highest sro_version, skipping status 999 and
				// '*BR*' rows, and sorts them newest first with nulls last.
				lcCommand = "select afsfirmid FIRMID, max(sro_version) SRO_VERSION";

				lcCommand = lcCommand + " from sredet";

				lcCommand = lcCommand + " LEFT OUTER JOIN SROHDR_EXTLNK ON (SROHDR_EXTLNK.fcsro_primarykey = sredet.fcsro_primarykey)";
				lcCommand = lcCommand + " where nvl(sredet.sro_status,0) <> 999  and nvl(sredet.sro_ditemid,'*') <>'*BR*' group by afsfirmid order by max(sro_version) desc nulls last";

				loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcCommand, loLdcommon.gcConn);
				loLdcommon.moDataadapter.Fill(loDatatablePublication);
				// If the newest value is still NULL, Convert.ToDateTime throws and the catch
				// returns null.
				if (loDatatablePublication.Rows.Count > 0)
				{
					// Only the first row's SRO_VERSION, the latest of all firms, is used. It becomes
					// the start date written on every Prideren line, formatted as dd-MMM-yyyy.
					lcStartDate = Convert.ToDateTime(loDatatablePublication.Rows[0]["SRO_VERSION"]).ToString("dd-MMM-yyyy");
				}
				else
				{
					// With no publication rows, Prideren lines use this fixed start date.
					lcStartDate = "01-JAN-2014";
				}
				// The table is always created, but it is filled only when tnIncludeipo is 1, which
				// is the only case in which the write loop queries it.
				System.Data.DataTable loDatatableIPO = new System.Data.DataTable();
				if (tnIncludeipo == 1)
				{
					lcCommand = String.Empty;
					// This lists distinct client numbers with an IPO service code and an IPO or
					// part-paid admission type for the caller's firm, quoted within the last 365
					// days.
					lcCommand = "select distinct xffirc_fcclsno, xffsr_fccge, xffsr_branch  from CODETAIL_EXT";
					lcCommand = lcCommand + " left outer join fsrcode on xffsr_fsrlno=fsrc_primarykey ";
					lcCommand = lcCommand + " left outer join contsrrates on contsrrates.cfsr_fcfsrno = fsrc_primarykey ";
					lcCommand = lcCommand + " left outer join secsubtyp on secsubtyp_primarykey = contsrrates.cfsr_fcsecsubty ";
					lcCommand = lcCommand + " where ctc_exbr_code<>'*BR*' and ctc_usercoded=0 and ctc_othclsno = 'CTC0000000000001'";
					lcCommand = lcCommand + " and cgr_internalstatus >= 410 and cgr_internalstatus <460 " + " AND xffirm_number = '" + loLdcommon.gcFirmnumber + "' ";
					lcCommand = lcCommand + " and upper(xfsrc_fmscode) like '%IPO%' and secsubtyp.secsubtyp_admissiontype in ('IPO','PART-PAID') and xffsr_lastquotedate >= trunc(sysdate-365)";
					loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcCommand, loLdcommon.gcConn);
					loLdcommon.moDataadapter.Fill(loDatatableIPO);

				}
				// The writer creates the file or overwrites an existing one with the same name.
				loStreamwriter = new StreamWriter(lcProductfilepath);
				//code Writing the header record

				loStreamwriter.WriteLine("IC_SRV_SERVICE|IC_SRV_CLIENTGROUP|IC_SRV_CLIENT|IC_SRV_FIRMID|IC_SRV_START_DATE|IC_SRV_END_DATE|IC_SRV_SECTYPEUSED|IC_SRV_REVPAYSTATUS|IC_SRV_UNCONFSUMMARY|IC_SRV_STARTAVAILTIME|IC_SRV_ENDAVAILTIME|IC_SRV_TYPE|IC_SRV_FIRM_NAME|IC_SRV_CLIENT_NAME|PRODUCT_CODE_TYPE|IC_SRV_FROM_DATE|IC_SRV_TO_DATE|IC_SRV_CLIENT_CATEGORY");

				// lnRowCount is the query's row count. lnCounter goes up once per source row, so
				// the extra _CGE lines do not add to it.
				long lnRowCount = loDatatable.Rows.Count;
				long lnCounter = 0;
				// Prideren lines put the shared publication start date in place of each row's own
				// start date. Custom lines write the row's own start date.
				for (int ln = 0; ln <= (loDatatable.Rows.Count - 1); ++ln)
				{
					// Every line of the row ends with the header's columns after IC_SRV_SECTYPEUSED.
					string lcLinetail = "|" + string.Join("|", new[] { "IC_SRV_REVPAYSTATUS", "IC_SRV_UNCONFSUMMARY", "IC_SRV_STARTAVAILTIME", "IC_SRV_ENDAVAILTIME", "IC_SRV_TYPE", "IC_SRV_FIRM_NAME", "IC_SRV_CLIENT_NAME", "PRODUCT_CODE_TYPE", "IC_SRV_FROM_DATE", "IC_SRV_TO_DATE", "IC_SRV_CLIENT_CATEGORY" }.Select(lcColumn => Convert.ToString(loDatatable.Rows[ln][lcColumn]).Trim()));
					if (tlPriderenfile == true)
					{
						// NULL columns become empty fields, since Convert.ToString turns DBNull
						// into "". The end date is written in the current culture's default
						// DateTime format, unlike lcStartDate.
						loStreamwriter.WriteLine(Convert.ToString(loDatatable.Rows[ln]["IC_SRV_SERVICE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_CLIENTGROUP"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_CLIENT"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_FIRMID"]).Trim() + "|" + lcStartDate + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_END_DATE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_SECTYPEUSED"]).Trim() + lcLinetail);
						if (tnIncludeipo == 1)
						{
							// Only clients named exactly DOMESTIC or INTRAWEEK are checked for an
							// extra IPO line.
							if ((Convert.ToString(loDatatable.Rows[ln]["IC_SRV_CLIENT"]).Trim() == "DOMESTIC") || (Convert.ToString(loDatatable.Rows[ln]["IC_SRV_CLIENT"]).Trim() == "INTRAWEEK"))
							{
								if ((loDatatableIPO.Select("xffirc_fcclsno = '" + Convert.ToString(loDatatable.Rows[ln]["ctc_fcclsno"]) + "'").Count() > 0))
								{
									// The extra line matches the one above except that the client
									// gets a _CGE suffix; for example, DOMESTIC becomes
									// DOMESTIC_CGE.
									loStreamwriter.WriteLine(Convert.ToString(loDatatable.Rows[ln]["IC_SRV_SERVICE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_CLIENTGROUP"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_CLIENT"]).Trim() + "_CGE|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_FIRMID"]).Trim() + "|" + lcStartDate + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_END_DATE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_SECTYPEUSED"]).Trim() + lcLinetail);
								}

							}
						}
					}
					else
					{
						loStreamwriter.WriteLine(Convert.ToString(loDatatable.Rows[ln]["IC_SRV_SERVICE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_CLIENTGROUP"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_CLIENT"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_FIRMID"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_START_DATE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_END_DATE"]).Trim() + "|" + Convert.ToString(loDatatable.Rows[ln]["IC_SRV_SECTYPEUSED"]).Trim() + lcLinetail);
					}

					lnCounter++;
				}
				if (loStreamwriter != null)
				{
					loStreamwriter.Close();
				}
				// The out path is set only once the file has been fully written and closed.
				tcProductfile = lcProductfilepath;
				//code Update file status in user_import_files
				if (tlPriderenfile == true)
				{
					// The stored name is the path with the version number appended directly, with
					// no separator. If this call or the one below throws, the catch returns null
					// even though the finished file stays on disk.
					loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Prideren_CODE_CTCL", lcProductfilepath.Trim() + "" + tcVersionnumber.Trim(), "", "", 0, lnRowCount, lnCounter, new System.IO.FileInfo(lcProductfilepath).Length, System.IO.File.GetLastWriteTime(lcProductfilepath), 0, 0.0);
				}
				else
				{
					loLdcommon.setUserImportFilesstat(System.DateTime.Now, "CUSTOMGP_CODE", lcProductfilepath.Trim() + "" + tcVersionnumber.Trim(), "", "", 0, lnRowCount, lnCounter, new System.IO.FileInfo(lcProductfilepath).Length, System.IO.File.GetLastWriteTime(lcProductfilepath), 0, 0.0);
				}


				// On success gcErrormessage carries the record count, not an error.
				loLdcommon.gcErrormessage = "Record Count :- " + loDatatable.Rows.Count.ToString();
				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}

				loStreamwriter?.Dispose();

				loStreamwriter = null;

				// The helper tables are cleared and disposed, while loDatatable is returned to the
				// caller.
				loDatatableIPO?.Rows?.Clear();
				loDatatablePublication?.Rows?.Clear();
				loDatatablePublication?.Dispose();
				loDatatableIPO?.Dispose();
				return loDatatable;
			}
			catch (Exception loErr)
			{
				// lnErrorLineNumber stays 0 unless the text cut from the stack trace parses as an
				// integer.
				int lnErrorLineNumber = 0;
				if (Regex.IsMatch(loErr.StackTrace, "line"))
				{
					if (Regex.Match(loErr.StackTrace, "line").Index > 0)
					{

						int.TryParse(loErr.StackTrace.Substring((loErr.StackTrace.IndexOf("." + "line", 0) + 6)), out lnErrorLineNumber);
					}
				}

				// The message joins the exception text, the method name and the parsed line
				// number. The log entry also records the firm, the user and the SQL text built
				// last.
				loLdcommon.gcErrormessage = "Error : " + loErr.Message + System.Environment.NewLine + "Methodname : " + System.Reflection.MethodBase.GetCurrentMethod().Name + "Linenumber : " + lnErrorLineNumber.ToString();
				loLdcommon.WriteToErrorLog("Error Stacktrace", loErr.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcCommand);
				if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				// The writer is closed so the file handle is released; any partial file is left on
				// disk.
				if (loStreamwriter != null)
				{
					loStreamwriter.Close();
				}

				loStreamwriter?.Dispose();

				loStreamwriter = null;


				// Null in both the return value and the out path signals failure; the details are
				// in gcErrormessage.
				tcProductfile = null;
				return null;
			}
			finally
			{


				// This runs on every exit from the try, including the early return after a
				// directory failure.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				// After this, gcConn is null, so another call on the same loLdcommon needs a new
				// connection assigned first; otherwise the opening check's read of gcConn.State
				// throws.
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
		}
	}
}
