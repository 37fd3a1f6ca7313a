/*
 * Exports open holdings for one or more firms from an Oracle database to a "¬"-delimited text file
 * and returns the rows it wrote as a DataTable. The method checks the shared connection on the
 * loLdcommon object and builds a two-stage SQL query from the flags it is given. It fills a table
 * through a data adapter kept on loLdcommon, writes one file line per row, then records the file's
 * statistics through loLdcommon. On success it sets the out parameter to the file path. Every
 * failure sets loLdcommon.gcErrormessage and returns null. Once the try block starts, the finally
 * block always disposes the shared connection and sets it to null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;

namespace zalvolin
{
	public partial class now_prideren_ctclexport : BLL.BllDisposable
	{

	/// <summary>
	/// Returns the filled table, or null on failure with the reason in loLdcommon.gcErrormessage.
	/// tcClientlike, tnEntireclient and tnOnlyactiveclient are not read here. tcVersionnumber is
	/// only copied into the statistics record, and tnLastprice is only copied into every output
	/// line.
	/// </summary>
	public  DataTable InvBoholding 
		(
		string tcFilepath
		, Ldcommon.ldclasslibrary         loLdcommon
		, int tnEntireclient
		, string tcClientlike
		, int tnOnlyactiveclient
		, string tcFirmfilter
		, out string tcHoldingfile
		, string tcVersionnumber
		, bool tlPriderenfile
		, DateTime tdHoldingupto
		, int tnLastprice
		, int tnIgnoreProvider
		)
		{
			// These guard returns come before the try block, so the finally block does not run for
			// them and the connection object stays on loLdcommon.
			if (loLdcommon.gcConn.State != ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "The connection is closed! There is a connection initiation error! ";
				tcHoldingfile = null;
				return null;
			}
			else
			{
				// A 32-bit process on a 64-bit OS is rejected before any file or query work
				// starts, and the connection is closed first.
				if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
				{
					loLdcommon.gcErrormessage = "Please run Contoso BackOffice from the - Contoso 64-bit - shortcut (located at Contoso Group > Contoso).";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					tcHoldingfile = null;
					return null;
				}
			}

			StreamWriter sw = null;
			string DB_Query = string.Empty;
			string lcFolder;
			string lcFilePath;
			DataTable loDatatable;
			int lnRows;
			long totalnumber;
			List<OracleParameter> laParameters = new List<OracleParameter>();

			try
			{
				// A blank or whitespace-only path falls back to the user's temp folder; other
				// paths are used trimmed.
				if (tcFilepath.Trim() == "")
				{
					lcFolder = Path.GetTempPath();
				}
				else
				{
					lcFolder = tcFilepath.Trim();
				}



				if (!Directory.Exists(lcFolder))
				{
					try
					{
						Directory.CreateDirectory(lcFolder);
					}
					catch (Exception err)
					{
						// The extracted line text is not used further; only the message and the
						// log entry below reach the caller.
						string lcErrline = string.Empty;
						if (Regex.IsMatch(err.StackTrace, @"line\s[\d]+"))
						{
							if (Regex.Match(err.StackTrace, @"line\s[\d]+").Index > 0)
							{
								lcErrline = err.StackTrace.Substring(err.StackTrace.IndexOf(@"line", 0) + 6);
							}
						}
						loLdcommon.gcErrormessage = @"Error: Check your firewall settings or check the unc name or Drive Letter: - " + lcFolder + @" -, and/or the access rights! Please Start a new session and retry. ";
						loLdcommon.WriteToErrorLog("Error #:", err.StackTrace, loLdcommon.gcErrormessage, "", @"¬", DB_Query);
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						// This return is inside the try block, so the finally block still disposes
						// the connection.
						tcHoldingfile = null;
						return null;
					}
				}
				lcFilePath = string.Empty;

				// The name is "oh" (product-file mode) or "hf", plus the trimmed user id, "_", a
				// six-digit yyMMdd date and ".txt". A second run on the same day writes to the
				// same path.
				if (tlPriderenfile)
				{
					lcFilePath = lcFolder + @"\" + "oh" +
						loLdcommon.gcUserid.Trim() + @"_"
						+ DateTime.Now.ToString("yyMMdd") + ".txt";
				}
				else
				{
					lcFilePath = lcFolder + @"\" + "hf" +
						loLdcommon.gcUserid.Trim() + @"_"
						+ DateTime.Now.ToString("yyMMdd") + ".txt";
				}
				loDatatable = new DataTable();
				// The subtable1 CTE aggregates QUANTITY_LEFT per position, grouped by every
				// descriptive column it selects. The outer query then adds owner, entity and
				// account details to each aggregated row.
				DB_Query = DB_Query + "WITH subtable1 AS " + Environment.NewLine;
				DB_Query = DB_Query + @"(
select page_code,case when active_flag = 'Y' then 0 else 1 end isdeleted,
account,
TRIM(NVL(BR,'999')) BRANCH,
TRIM(NVL(os,'999')) OFFICER,
salesman,os,X.cusip,owners.cnumber,gnumber,sold_desc, sum(QUANTITY_LEFT) quantity_left, 
cast(X.settlementdate as date) settlementdate, 
(SELECT DISTINCT CASE WHEN years_to_maturity_yr=10 THEN 'HY' 
WHEN X.TRTYPE='N' 
OR X.SPONSOR='Y' THEN to_char(years_to_maturity_yr) 
ELSE NULL 
END  
object_code 
FROM gmft.mastersec_full ms 
WHERE ms.cusip=X.cusip 
AND ROWNUM=1
) orgd,
";
				// In product-file mode, the product code and object code come from the position's
				// reference price object. Otherwise both columns are null.
				if (tlPriderenfile)
				{
					DB_Query += "(select pm.oncode from gmft.now_prodmapping pm where pm.cvip = X.ref_price_object_code and rownum = 1) PriderenProductCode,X.ref_price_object_code object_code," + Environment.NewLine;
				}
				else
				{
					DB_Query += "null PriderenProductCode,null object_code," + Environment.NewLine;
				}
				// The report date falls back to tdHoldingupto. Here it is written into the SQL as
				// text; the :holdingupto parameter added next is the one bound in the WHERE clause
				// below.
				DB_Query = DB_Query + "nvl(cfuturereffecttime,to_date('" + tdHoldingupto.ToString("yyyyMMdd HH:mm:ss") + @"','YYYYMMDD HH24:MI:SS')) reportdate, " + Environment.NewLine;
				laParameters.Add(new OracleParameter("holdingupto", tdHoldingupto));
				// Rows are kept when their quantity is non-zero, or when their status is 'T' and
				// they settle on or after the report date.
				DB_Query += @"x.firm firmnumber,
(SELECT substr(f.frm,1,3)||' '||nvl(f.product,'Wire Group') || ' ' || nvl(D1.keyval1,'') || ' ' || nvl(d1.txt,'')
|| ' ' || nvl(d2.keyval1,'') || ' ' || nvl(d2.txt,'') Localproduct
from 
gmft.firmcode f
left join gmft.code d1 on d1.keyname='REFOBJECTPRICE' and d1.keyval1 = X.ref_price_object_code and ROWNUM = 1
left join gmft.code d2 on d2.keyname='UNITOFPRICE' and d2.keyval1 = X.fee_basis and ROWNUM = 1
where X.firm = f.frm
and rownum = 1) Localproduct,
contract,certificate contractnumber,0 externalpositionfreezed,
p.cpriceunit, p.cprice
,protectedsec.forsafekeeping ILlocation
,agent,resellprice,offeror_price,au_fee_percntage,round1,resellpriceunit,cstatus,rd,crctype,roundingfactor,acctname,certificate,frctype,procfee,frcypercent,frcydollar,yield,dpercent,cfd,mincfd,abortfactor,closeoutfactor,crcinvestorprice,crcgmfpart,crcdealerprice,ref_price_object_code,fee_basis,cputype,provider,lockedby1,lockedby2,lockedby3,lockedby4,locknr,lockprice,operationstype
from onesystem.positions X
left join onesystem.owners on X.account = owners.cnumber 
and (owners.emailaddress is not null or 
(owners.personP12nr is null and owners.companyP12nr is null)) 
left join onesystem.prices p on p.cusip = X.cusip and p.region = X.region
left join onesystem.protectedsec on protectedsec.cnumber = contract and protectedsec.snumber = certificate
where (QUANTITY_LEFT<>0 or (X.cstatus='T' and SETTLEMENTDATE >= cast(TO_CHAR(nvl(cfuturereffecttime,:holdingupto),'YYYYMMDD') as date))) 
";

		// Product-file mode keeps only positions that have a reference price object. Otherwise the
		// listed firms are excluded unless tnIgnoreProvider is non-zero.
		if (tlPriderenfile)
		{
			DB_Query += "and X.ref_price_object_code is not null" + Environment.NewLine;
		}
		else if (tnIgnoreProvider == 0)
		{
			DB_Query += "AND firm not in (3236,3238,4687)" + Environment.NewLine;
		}

		// With no filter, only the session's own firm (gcFirmnumber) is exported.
		if (string.IsNullOrEmpty(tcFirmfilter))
		{
			DB_Query = DB_Query + "and firm = :firmnumber" + Environment.NewLine;
			laParameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
		}
		else
		{
			// Each comma-separated entry becomes its own bind variable. For example, "12,34"
			// yields "and firm in (:firm0,:firm1)", bound to "12" and "34". Entries are bound
			// exactly as split, without trimming.
			string[] laFirms = tcFirmfilter.Split(',');
			string lcFirmlist = string.Empty;
			for (int n = 0; n < laFirms.Length; n++)
			{
				lcFirmlist += (n == 0 ? "" : ",") + ":firm" + n;
				laParameters.Add(new OracleParameter("firm" + n, laFirms[n]));
			}
			DB_Query = DB_Query + "and firm in (" + lcFirmlist + ")" + Environment.NewLine;
		}
		DB_Query += @"and trim(salesman) <> '''''' 
group by page_code,active_flag,account,salesman,
BR,OS,

X.cusip, owners.cnumber, gnumber, sold_desc, 
years_to_maturity_yr, X.trtype, X.sponsor, X.settlementdate, cfuturereffecttime, X.firm, contract, certificate,
agent,resellprice,offeror_price,au_fee_percntage,round1,resellpriceunit,cstatus,rd,crctype,roundingfactor,acctname,frctype,procfee,frcypercent,frcydollar,yield,dpercent,cfd,mincfd,abortfactor,closeoutfactor,crcinvestorprice,crcgmfpart,crcdealerprice,cputype,provider,lockedby1,lockedby2,lockedby3,lockedby4,locknr,lockprice,operationstype,
p.cpriceunit, p.cprice,X.ref_price_object_code, X.fee_basis,protectedsec.forsafekeeping)
";

        DB_Query = DB_Query + Environment.NewLine;  
        
	    // The price falls back from resell price to current price, then offeror price, then fee
	    // percentage, then 0. The unit falls back to the entity's primary basis: PERCENTAGE when
	    // it is 'Y', otherwise SHARE.
	    DB_Query = DB_Query + @"
select x.account,
x.BRANCH,
NVL(RTRIM(salesman),'999AI') os,
x.OFFICER,
AGENT,operationstype,
x.cusip, nvl(x.gnumber,x.cusip) gnumber," + " X.cnumber, trim(nvl(s.P12,g.P12)) P12," + @" trim(sold_desc) description_detail, x.quantity_left,
nvl(nvl(x.resellprice,nvl(x.cprice,nvl(x.offeror_price,x.au_fee_percntage))),0) priceofthesecurity, X.round1, 
nvl(x.cpriceunit,nvl(x.resellpriceunit,decode(e.primarypricebasis,'Y','PERCENTAGE','SHARE'))) priceunit,
x.settlementdate, X.cstatus,
orgd original_maturity,
(select 0 from dual) sec_type,
CAST(rd as date) " + Environment.NewLine;
		if (tlPriderenfile)
		{
			// tdtag joins account, agent, cusip, quantity, settlement date, maturity class, type,
			// firm, local product, product code and object code with "|". Null agent and cusip
			// become '0', and firm 736 is written as a fixed label.
			DB_Query += @", X.reportdate 
report_date, x.firmnumber participant, Localproduct, 1 product_type,nvl(x.PriderenProductCode,'CBOT') Priderenproductcode,
nvl(x.object_code,'ZZZ') object_code,
x.account||'|'||nvl(agent,'0')||'|'||nvl(cusip,'0')||'|'||quantity_left||'|'||to_char(settlementdate,'YYYYMMDD')||'|'||orgd||'|'||crctype||'|'||case when X.firmnumber = 736 then 'MARSH' else to_char(X.firmnumber) end||'|'||localproduct||'|'||nvl(x.PriderenProductCode,'CBOT')||'|'||nvl(x.object_code,'ZZZ')tdtag
,roundingfactor,externalpositionfreezed,contractnumber,x.acctname
,trim(nvl(rd,'1900-01-01'))effectivedate
,x.contract,x.certificate
,x.frctype,x.procfee,x.frcypercent,x.frcydollar,x.yield,x.dpercent,x.cfd,x.mincfd,x.abortfactor,x.closeoutfactor,x.crcinvestorprice,x.crcgmfpart,x.crcdealerprice,x.round1
,x.ref_price_object_code,x.fee_basis,x.priderenproductcode,x.object_code,x.cputype,x.provider
,x.lockedby1,x.lockedby2,x.lockedby3,x.lockedby4,x.locknr,x.lockprice" + Environment.NewLine;
		}
		else
		{
			// Outside product-file mode, tdtag is null, so the last field of each file line is
			// empty.
			DB_Query = DB_Query + @"     
,X.crcinvestorprice
,X.round1
,X.contract
,certificate
,X.offeror_price
,X.cfd
,au_fee_percntage
,'S' buysale_flag
,'N' leveragedinvestment
,0 externalpositionfreezerepo
,X.lockprice reoffer_rate,X.reportdate
,nvl(decode(x.cstatus,'T',TO_DATE((SYSDATE+1)),x.settlementdate),SYSDATE+1) tradedate
,null tdtag
" + @"
,nvl(x.cpriceunit,nvl(x.resellpriceunit,decode(e.primarypricebasis,'Y','PERCENTAGE','SHARE'))) reoffer_rateunit
" + Environment.NewLine;
		}
		// The s and g joins derive the P12 value: first from the owner named before ':' in the
		// account login, then from the owner that login owner's P12a points to. A blank or null
		// P12a is replaced with 'PNA' in that lookup.
		DB_Query += @"
from subtable1 X left join onesystem.entities e on X.firmnumber = e.entity left join onesystem.entityaccountofficerdetails eaod 
  on eaod.entity = e.entity and x.salesman = eaod.accountofficer and eaod.accounttype = 9 left join onesystem.protectedsec on protectedsec.cnumber = x.contract and protectedsec.snumber='0' 
  left join onesystem.owners sown on sown.cnumber = protectedsec.sponsorcnumber 
  left join onesystem.accounts al on al.cnumber=certificate and al.account = x.account
  left join onesystem.owners s on substr(al.login,0,INSTR(al.login,':')-1)=s.cnumber  
  left join onesystem.owners g on decode(s.P12a,' ','PNA',' ','PNA',null,'PNA',s.P12a)=g.cnumber
order by X.account,X.agent,X.cusip
";

				OracleDataAdapter loAdapter = new OracleDataAdapter(DB_Query, loLdcommon.gcConn);
				// The SQL uses named placeholders, so binding must be by name rather than by the
				// order in which parameters were added.
				loAdapter.SelectCommand.BindByName = true;
				foreach (OracleParameter loParameter in laParameters)
				{
					loAdapter.SelectCommand.Parameters.Add(loParameter);
				}
				// The adapter is stored on loLdcommon so the finally block can dispose it on every
				// path.
				loLdcommon.moDataadapter = loAdapter;
					loLdcommon.moDataadapter.Fill(loDatatable);

				sw = new StreamWriter(lcFilePath);

				lnRows = loDatatable.Rows.Count;
				totalnumber = 0;
				int idx = 0;
				// Each line holds account (trimmed), agent, raw operationstype, freeze flag,
				// tnLastprice, normalised operationstype and tdtag. For example, type "D" gives
				// "...¬D¬1¬price¬D¬tag", while any other value, including empty, gives freeze 0
				// and "A".
				while (idx <= loDatatable.Rows.Count - 1)
				{
				short freeze=0;
				string operationstype = string.Empty;
				if (Convert.ToString(loDatatable.Rows[idx]["operationstype"])=="D")
					{
					 freeze=1;
					 operationstype=Convert.ToString(loDatatable.Rows[idx]["operationstype"]);
					}
				else
					{
					 freeze=0;
					 operationstype="A";
					}
					sw.WriteLine(Convert.ToString(loDatatable.Rows[idx]["account"]).Trim() + "¬" + Convert.ToString(loDatatable.Rows[idx]["AGENT"]) + "¬" + Convert.ToString(loDatatable.Rows[idx]["operationstype"]) + "¬" + Convert.ToString(freeze) + "¬" + Convert.ToString(tnLastprice) + "¬" + operationstype + "¬" + Convert.ToString(loDatatable.Rows[idx]["tdtag"]));
						totalnumber += 1;
					idx += 1;
				}
            // The writer is closed before FileInfo reads the length below, so the recorded size
            // includes all flushed lines.
            if (sw != null)
            {
                sw.Close();
            }             
				
				tcHoldingfile = lcFilePath;
				// The statistics record is labelled DAILYCRCINV in product-file mode and
				// DAILYHOLDINGS otherwise. It stores "path¬version", the row count (lnRows and
				// totalnumber are always equal), the file size and the last write time.
				if (tlPriderenfile)
				{
					loLdcommon.setUserImportFilesstat(DateTime.Now, "DAILYCRCINV", lcFilePath.Trim() + @"¬" + tcVersionnumber.Trim(), @"¬", @"¬",0,lnRows, totalnumber, new FileInfo(lcFilePath).Length, File.GetLastWriteTime(lcFilePath),0,0);
				}
				else
				{
					loLdcommon.setUserImportFilesstat(DateTime.Now, "DAILYHOLDINGS", lcFilePath.Trim() + @"¬" + tcVersionnumber.Trim(), @"¬", @"¬",0, lnRows, totalnumber, new FileInfo(lcFilePath).Length, File.GetLastWriteTime(lcFilePath),0,0);
				}

				// On success this field carries a row-count summary rather than an error.
				loLdcommon.gcErrormessage = "Number of rows uploaded - " + loDatatable.Rows.Count.ToString();

				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}

				DB_Query = null;
				sw?.Dispose();
				sw = null;


				return loDatatable;

			}
			catch (Exception err)
			{
				// The first "line N" number in the stack trace is reported, or 0 when the trace
				// has none.
				int lnErrLine = 0;
				if (Regex.IsMatch(err.StackTrace, @"line\s[\d]+"))
				{
					if (Regex.Match(err.StackTrace, @"line\s[\d]+").Index > 0)
					{
						lnErrLine = Convert.ToInt32(Regex.Match(err.StackTrace, @"line\s([\d]+)").Groups[1].Value);
					}
				}
				loLdcommon.gcErrormessage = "Error in logic: " + err.Message + Environment.NewLine +
					"Subroutine: " + MethodBase.GetCurrentMethod().Name +
					" Lineof code: " + lnErrLine.ToString();
				loLdcommon.WriteToErrorLog("Error #:", err.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber,
					 loLdcommon.gcUserid, DB_Query);

				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				// Closing the writer here releases the file handle. The lines already written stay
				// in the file.
				if (sw != null)
				{
					sw.Close();
				}
				
				sw?.Dispose();
				sw = null;
				tcHoldingfile = null;
				return null;
			}
			finally
			{
				// This runs on every path inside try, so after the call gcConn is null and
				// loLdcommon needs a new connection before any further query.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;

				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}


		}
    }
}
