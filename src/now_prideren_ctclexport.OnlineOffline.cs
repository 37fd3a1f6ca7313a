/*
 * Exports client account rows from an Oracle database to a comma-separated text file and also
 * returns the fetched rows as a DataTable. OnlineOffline checks that the connection is open and
 * the process is 64-bit, then picks the output folder and file name. It builds one SELECT from the
 * flags and binds the firm and client values by name. It fills the table, writes a header and one
 * line per row, and records the file's statistics through setUserImportFilesstat. Results and
 * errors reach the caller through the ldclasslibrary object, and once the try block is entered
 * that object's adapter and connection are always disposed and set to null, so each call needs a
 * freshly opened connection.
 */
using System;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;


namespace zalvolin
{
	public partial class now_prideren_ctclexport : BLL.BllDisposable
	{
		/// <summary>
		/// Returns the filled DataTable and sets tcProductfile to the full path of the written
		/// file. On any failure it returns null, sets tcProductfile to null and puts the reason in
		/// gcErrormessage. Only some parameters change the output: tnEntireclient,
		/// tnOnlyactiveclient, tnOnlymodified, tnTimeselection, tnBranchcode, tnInvestorclient,
		/// tnIgnoreprovider, the seven tnUserdefined flags, tnMarketwatch and the firm filter.
		/// </summary>
		public DataTable OnlineOffline(string tcFilepath, Ldcommon.ldclasslibrary loLdcommon, int tnEntireclient, string tcClientlike, int tnOnlyactiveclient, string tcFirmfilter, out string tcProductfile, string tcVersionnumber, bool tlPriderenfile, int tnTimeselection, DateTime tdStartdate, DateTime tdEnddate, int tnOnlymodified, int tnUserdefined1, int tnUserdefined2, int tnUserdefined3, int tnUserdefined4, int tnUserdefined5, int tnUserdefined6, int tnUserdefined7, int tnInvestorclient, int tnBranchcode, int tnMarketwatch, int tncodefilter, int tnIgnoreprovider)
		{
			// The connection must already be open. This exit and the 64-bit check below sit
			// outside the try block, so the finally block does not run and gcConn is left as it
			// is. If gcConn is null, the State read throws to the caller.
			if (loLdcommon.gcConn.State != ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "Failed to connect to SQL Server.";
				tcProductfile = null;
				return null;
			}

			// On a 32-bit operating system this check is skipped. A 32-bit process is rejected
			// only on a 64-bit OS, and there the connection is closed but not disposed.
			if (Environment.Is64BitOperatingSystem == true)
			{
				if (Environment.Is64BitProcess == false)
				{
					loLdcommon.gcErrormessage = "This module must run on a 64 bit process.";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					tcProductfile = null;
					return null;
				}
			}
			StreamWriter loStreamWriter = null;
			var lcSql = string.Empty;
			string lcFilepath;
			DataTable loDatatable;
			int lnTotalrowcount;
			int lnWrittenrowcount;


			try
			{
				// A null tcFilepath throws here, inside the try block, so it ends in the general
				// catch and returns null.
				if (tcFilepath.Trim() == "")
				{
					lcFilepath = Path.GetTempPath();
				}
				else
				{
					// TrimEnd strips every trailing separator and exactly one is added back, so "
					// C:\out\\ " becomes "C:\out\". The file name can then be appended directly.
					lcFilepath = tcFilepath.Trim().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
				}

				if (Directory.Exists(lcFilepath) == false)
				{
					try
					{
						Directory.CreateDirectory(lcFilepath);
					}
					catch (Exception ex)
					{
						string lcCustStepstack = string.Empty;
						// Takes the trace text after the first ":line " only when a line number
						// appears after the start of the trace.
						if (Regex.IsMatch(ex.StackTrace, "(?<=:line )(\\d+)"))
						{
							if (Regex.Match(ex.StackTrace, "(?<=:line )(\\d+)").Index > 0)
							{
								lcCustStepstack = System.Convert.ToString(ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line ", 0) + 6));
							}
						}
						// Report error message at messages pane.
						loLdcommon.gcErrormessage = "Production directory not found : " + lcFilepath + ". Program will create one for you.";
						// At this point lcSql is still empty, and the firm and user arguments are
						// passed as empty strings. This return is inside the try block, so the
						// finally block disposes the connection.
						loLdcommon.WriteToErrorLog("now_prideren_ctclexport_OnlineOffline", ex.StackTrace, loLdcommon.gcErrormessage, "", "", lcSql);
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						tcProductfile = null;
						return null;
					}
				}

				var lcTimeselection = string.Empty;
				if (tnTimeselection == 1)
				{
					if (tnOnlymodified == 0)
					{
						// Converts the start date to Unix seconds as 86400 times the days since 1
						// Jan 1970. For example, 2024-01-02 is 19724 days, which gives 1704153600.
						// The creation date (datein) in seconds must lie between the start and end
						// days. This is only built when the time selection is 1 and the
						// modified-only flag is 0.
						lcTimeselection = lcTimeselection + " AND ((cttc.datein) - to_date('01-01-1970', 'dd-mm-yyyy')) * 24 * 60 * 60 >= (86400 * (TRUNC((TO_DATE(" + tdStartdate.ToString("yyyyMMdd") + ",'YYYYmmdd'))) - TO_DATE('01-JAN-70')))";
						// The upper bound adds one day and uses a strict less-than, so the whole
						// end day is included. An end date of 2024-01-02 gives a bound at the
						// first second of 2024-01-03.
						lcTimeselection = lcTimeselection + " AND ((cttc.datein) - to_date('01-01-1970', 'dd-mm-yyyy')) * 24 * 60 * 60 < (86400 * (TRUNC((TO_DATE(" + tdEnddate.ToString("yyyyMMdd") + ",'YYYYmmdd'))) - TO_DATE('01-JAN-70') + 1))";
					}
				}
				var lcFilename = string.Empty;
				if (tlPriderenfile == true)
				{
					// The folder path ends with a separator (added above where it is missing). The
					// stamp has one-second resolution, and StreamWriter overwrites an existing
					// file. So two runs by the same user within the same second and mode write to
					// the same name.
					lcFilename = lcFilepath + "Priderentwist_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
				}
				else
				{
					// The file goes into the folder resolved above. Only the prefix differs
					// between the two modes.
					lcFilename = lcFilepath + "Prideren_" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt";
				}
					
				loDatatable = new DataTable();


				// ORACLE
				lcSql = "SELECT * FROM (SELECT NVL(cttc.profitloss,0) as profitloss,NVL(cttc.totvalue,0) AS totvalue,NVL(cttc.convfactor,0) as convfactor ,NVL(cttc.pamount,0) as pamount, NVL(cttc.account,'') as account, NVL(cttc.name,'') as name,NVL(cttc.mktval,0) as mktval, NVL(cttc.scode,'') as scode,NVL(sfcn.scode,'') as scode2, NVL(cttc.sname,'') as sname, NVL(cttc.price,0) as price, NVL(cttc.sname,'') as sname2, NVL(cttc.price,0) as price2, NVL(cttc.tranmode,0) as tranmode, NVL(cttc.quantity,0) as quantity, NVL(cttc.transamount,0) as transamount, NVL(cttc.scode,'') as scode3, NVL(sfcn.sname,'') as sname3, NVL(cttc.price,0) as price3, NVL(EXTRACT(YEAR FROM cttc.datein), 0) AS dateinyear, NVL(EXTRACT(MONTH FROM cttc.datein), 0) AS dateinmonth, NVL(EXTRACT(DAY FROM cttc.datein), 0) dateinday,  NVL(((cttc.datein) - to_date('01-01-1970', 'dd-mm-yyyy')) * 24 * 60 * 60, 0) as datein ,NVL(EXTRACT(YEAR FROM cttc.datestr), 0) AS datestryear, NVL(EXTRACT(MONTH FROM cttc.datestr), 0) AS datestrmonth, NVL(EXTRACT(DAY FROM cttc.datestr), 0) datestrday, NVL( ((cttc.datestr) - to_date('01-01-1970', 'dd-mm-yyyy')) * 24 * 60 * 60,0) as datestr,NVL(cttc.blockquan,0) as blockquan,NVL(EXTRACT(YEAR FROM cttc.printdate), 0) AS printdateyear, NVL(EXTRACT(MONTH FROM cttc.printdate), 0) AS printdatemonth, NVL(EXTRACT(DAY FROM cttc.printdate), 0) printdateday, NVL( ((cttc.printdate) - to_date('01-01-1970', 'dd-mm-yyyy')) * 24 * 60 * 60,0) as printdate,NVL(cttc.printamount,0) as printamount,cttc.browse as browse,NVL(cttc.ldiscount,0) as ldiscount,cttc.suite as suite, cttc.email as email, NVL(cttc.entryperc,0) as entryperc, cttc.statewith as statewith, NVL(cttc.corabove,0) as corabove, NVL(cttc.coramount,0) as coramount, NVL(cttc.corrperc,0) as corrperc, ";

				// The column is always present so the result has the same shape either way. When
				// tnBranchcode is not 1, every row gets an empty value.
				if (tnBranchcode == 1)
				{
					lcSql += "cttc.branchcode as branchcode,";
				}
				else
				{
					lcSql += "'' as branchcode,";
				}

				// Each flag is mapped to a one-character text. A 0 gives '0' and any other value
				// gives '1'. For a NULL flag the comparison "=0" is unknown, so the inner CASE
				// falls to ELSE and also gives '1'; the outer IS NULL test never matches.
				lcSql += "CASE WHEN CASE WHEN cttc.lconsigned=0 THEN '0' ELSE '1' END IS NULL THEN '0' ELSE CASE WHEN cttc.lconsigned=0 THEN '0' ELSE '1' END END,cttc.undercorr as undercorr,NVL(cttc.ptaxperc,0) as ptaxperc, cttc.streetname as streetname,cttc.promptpermit as promptpermit,cttc.position as position,0 as cashact,cttc.nounits as nounits,cttc.groupallocation as groupallocation, cttc.groupname as groupname,cttc.investprofile as investprofile, cttc.nolptranfee as nolptranfee,cttc.callmode as callmode,cttc.riskprof as riskprof,cttc.acctcode as acctcode,cttc.custlevel as custlevel,cttc.promotion as promotion,cttc.agentcode as agentcode,cttc.commission as commission,cttc.rationalenotes as rationalenotes,cttc.cutorderinstr as cutorderinstr,cttc.agreementdate as agreementdate,cttc.statktkbai as statktkbai,cttc.gsttax as gsttax,cttc.staxperc as staxperc,cttc.idType as idType,cttc.idNo as idNo,cttc.cbssmsno as cbssmsno,cttc.blockacct as blockacct,cttc.broker as broker,CASE WHEN CASE WHEN cttc.lreference1=0 THEN '0' ELSE '1' END IS NULL THEN '0' ELSE CASE WHEN cttc.lreference1=0 THEN '0' ELSE '1' END END as lreference1,cttc.douserdef1 as douserdef1,cttc.douserdef2 as douserdef2,cttc.douserdef3 as douserdef3,cttc.douserdef4 as douserdef4,cttc.douserdef5 as douserdef5,CASE WHEN CASE WHEN cttc.lfonline=0 THEN '0' ELSE '1' END IS NULL THEN '0' ELSE CASE WHEN cttc.lfonline=0 THEN '0' ELSE '1' END END as lfonline,cttc.dwebsite as dwebsite,cttc.cbroutstkmode as cbroutstkmode , NVL(EXTRACT(YEAR FROM cttc.openedon), 0) as openedonyear, NVL(EXTRACT(MONTH FROM cttc.openedon), 0) AS openedonmonth,  NVL(EXTRACT(DAY FROM cttc.openedon), 0) AS openedonday, NVL( ((cttc.openedon) - to_date('01-01-1970', 'dd-mm-yyyy')) * 24 * 60 * 60,0) as  openedon, NVL(EXTRACT(YEAR FROM cttc.closedon), 0) as closedonyear, NVL(EXTRACT(MONTH FROM cttc.closedon), 0) as closedonmonth, NVL(EXTRACT(DAY FROM cttc.closedon), 0) as closedonday,NVL(((cttc.closedon) - to_date('01-01-1970', 'dd-mm-yyyy')) * 24 * 60 * 60,0) as closedon,cttc.debtor as debtor,cttc.groupcode as groupcode,";

				// The flag is written into the SQL as an integer literal. When it is not 1, the
				// CASE has no ELSE, so udfN is NULL for every row but the column still exists.
				lcSql = lcSql + "CASE WHEN " + tnUserdefined1.ToString() + " = 1 THEN cttc.udf1 END as udf1,";
				lcSql = lcSql + "CASE WHEN " + tnUserdefined2.ToString() + " = 1 THEN cttc.udf2 END as udf2,";
				lcSql = lcSql + "CASE WHEN " + tnUserdefined3.ToString() + " = 1 THEN cttc.udf3 END as udf3,";
				lcSql = lcSql + "CASE WHEN " + tnUserdefined4.ToString() + " = 1 THEN cttc.udf4 END as udf4,";
				lcSql = lcSql + "CASE WHEN " + tnUserdefined5.ToString() + " = 1 THEN cttc.udf5 END as udf5,";
				lcSql = lcSql + "CASE WHEN " + tnUserdefined6.ToString() + " = 1 THEN cttc.udf6 END as udf6,";
				lcSql = lcSql + "CASE WHEN " + tnUserdefined7.ToString() + " = 1 THEN cttc.udf7 END as udf7,";

				lcSql += "NVL(cttc.knockoff,0) as knockoff,cttc.lastrem as lastrem,cttc.bank as bank,cttc.pbranch as pbranch,cttc.paccount as paccount, cttc.clitype as clitype,cttc.priority as priority,cttc.lgroup as lgroup,NVL(cttc.grpctrltyp,0) as grpctrltyp,NVL(cttc.grpfinlimt,0) as grpfinlimt, cttc.memocode as memocode, cttc.orderid as orderid,cttc.blocklist as blocklist,cttc.speccust as speccust,cttc.dauthcurr as dauthcurr,cttc.lcashact as lcashact,CASE WHEN CASE WHEN cttc.lbilch=0 THEN '0' ELSE '1' END IS NULL THEN '0' ELSE CASE WHEN cttc.lbilch=0 THEN '0' ELSE '1' END END as lbilch,CASE WHEN CASE WHEN cttc.lvatnet=0 THEN '0' ELSE '1' END IS NULL THEN '0' ELSE CASE WHEN cttc.lvatnet=0 THEN '0' ELSE '1' END END as lvatnet,cttc.dvatsum as dvatsum, cttc.caseref as caseref,NVL(cttc.cashbal,0) as cashbal,cttc.cashgl as cashgl,cttc.openuser as openuser,cttc.dalstupdt as dalstupdt, cttc.activedate as activedate,NVL(cttc.novatproc,0) as novatproc,cttc.dvatproc as dvatproc,cttc.celatr as celatr,cttc.divclose as divclose,cttc.distrules as distrules,CASE WHEN CASE WHEN cttc.ckyc=0 THEN '0' ELSE '1' END IS NULL THEN '0' ELSE CASE WHEN cttc.ckyc=0 THEN '0' ELSE '1' END END as ckyc,cttc.kycstatus as kycstatus,NVL(cttc.iKYCScore,'') as iKYCScore,cttc.DKYCUPDATE as DKYCUPDATE,cttc.DAMLUPDATE as DAMLUPDATE, cttc.NCALLMODE as NCALLMODE, cttc.SACCTCODE AS SACCTCODE, cttc.forpoint,cttc.cinvestorty as cinvestorty,cttc.lbalearnings as lbalearnings, cttc.lcalcearnings as lcalcearnings,cttc.dopenearnings as dopenearnings,cttc.lsharebonus as lsharebonus,cttc.ndpsrate as ndpsrate,cttc.dearnsoap as dearnsoap,cttc.nvatrate as nvatrate FROM acctabc cttc";

				// The join clauses follow the column list and end the inner SELECT's FROM part.
				lcSql += " LEFT JOIN ACTTXT CTIF ON cttc.ACCOUNT = CTIF.ACCOUNT";

				// SECTRAN is joined twice on the account, as SFC1 and as sfcn. An account with
				// several matching transactions therefore yields several rows, one per
				// combination. Rows created by 'RCMS_LSE_ONLINE' are left out of the joins, but
				// their accounts are not removed. ccnt is acctabc joined to itself on the account
				// and supplies the branchcode used in the filters.
				lcSql += " LEFT JOIN SECTRAN SFC1 ON cttc.account = SFC1.account AND SFC1.Createdby != 'RCMS_LSE_ONLINE' LEFT JOIN  SYSCONFIG SC1 ON SC1.Id=1 LEFT JOIN SPECTXT SPC1 ON SC1.UDF1 = SPC1.SPECCODE and SFC1.tranmode='01' INNER JOIN acctabc ccnt ON ccnt.account=cttc.account LEFT JOIN SECMASTER SFC2 ON SC1.UDF2=SFC2.SCODE LEFT JOIN SPECTXT SPC2 ON SC1.UDF2 = SPC2.SPECCODE and SFC1.tranmode='01' LEFT JOIN SPECTXT SPC3 ON SC1.UDF2 = SPC3.SPECCODE and SFC1.tranmode='01' LEFT JOIN sectran sfcn ON sfcn.account = ccnt.account AND sfcn.createdby != 'RCMS_LSE_ONLINE' LEFT JOIN secmaster sfcm ON sfcm.scode = sfcn.scode LEFT JOIN SPECTXT SPC4 ON SC1.UDF2 = SPC4.SPECCODE and SFC1.tranmode='01'";

				var lcFirmlist = string.Empty;
				string[] laFirmfilter = null;
				if (!string.IsNullOrEmpty(tcFirmfilter))
				{
					// Each firm gets its own bind placeholder. For example, "'01'||'02'" gives
					// ["01","02"] and lcFirmlist ":firm0,:firm1", so no firm text goes into the
					// SQL string.
					laFirmfilter = SplitFirmfilterPipes(tcFirmfilter);
					for (var i = 0; i < laFirmfilter.Length; i++)
					{
						lcFirmlist += (i > 0 ? "," : "") + ":firm" + i.ToString();
					}
				}

				lcSql += " WHERE";

				// With no firm filter, the single firm comes from gcFirmnumber, which is bound
				// below as :firmnumber.
				if (string.IsNullOrEmpty(tcFirmfilter))
				{
					lcSql = lcSql + " ccnt.branchcode = :firmnumber ";
				}
				else
				{
					lcSql = lcSql + " ccnt.branchcode in (" + lcFirmlist + ") ";
				}

				if (tnOnlymodified == 1)
				{
					if (string.IsNullOrEmpty(tcFirmfilter))
					{
						lcSql = lcSql + " AND ccnt.branchcode = :firmnumber ";
					}
					else
					{
						lcSql = lcSql + " AND ccnt.branchcode IN (" + lcFirmlist + ") ";
					}
					// Both bounds are written into the SQL as 14-digit text literals, and both are
					// inclusive. A start of 2024-01-02 00:00:00 becomes '20240102000000'.
					lcSql = lcSql + " AND (cttc.dalstupdt>='" + tdStartdate.ToString("yyyyMMddHHmmss") + "'";
					lcSql = lcSql + " AND cttc.dalstupdt<='" + tdEnddate.ToString("yyyyMMddHHmmss") + "')";
				}

				if (tlPriderenfile == true)
				{
					// The Prideren file takes only accounts flagged for online access. Otherwise,
					// unless tnIgnoreprovider is set, a clitype 'B' account is kept only when
					// lbalearnings is non-zero.
					lcSql = lcSql + " AND (CASE WHEN cttc.lfonline=0 THEN '0' ELSE '1' END = '1') ";
				}
				else if (tnIgnoreprovider == 0)
				{
					lcSql = lcSql + " AND (CASE WHEN CASE WHEN cttc.clitype='B' THEN 1 ELSE 0 END IS NULL THEN 0 ELSE CASE WHEN cttc.clitype='B' THEN 1 ELSE 0 END END =0 or (CASE WHEN cttc.clitype='B' THEN 1 ELSE 0 END =1  AND CASE WHEN cttc.lbalearnings=0 THEN '0' ELSE '1' END=1)) ";
				}

				lcSql = lcSql + lcTimeselection;

				// The LIKE pattern is bound exactly as the caller passes it. Any % or _ wildcards
				// must already be in tcClientlike.
				if (tnEntireclient == 0)
				{
					lcSql = lcSql + " AND cttc.account LIKE :clientlike ";
				}


				if (string.IsNullOrEmpty(tcFirmfilter))
				{
					lcSql = lcSql + " AND ccnt.branchcode = :firmnumber ";
				}
				else
				{
					lcSql = lcSql + " AND ccnt.branchcode IN (" + lcFirmlist + ") ";
				}

				// Keeps only accounts whose divclose is 0. A NULL divclose also fails this test.
				if (tnOnlyactiveclient == 1)
				{
					lcSql = lcSql + " AND cttc.divclose=0 ";
				}

				if (tnOnlymodified == 1)
				{
					lcSql = lcSql + " AND cttc.dalstupdt IS NOT NULL ";
				}

				// The export includes either only 'CIS' accounts or only non-'CIS' accounts, never
				// both. Accounts whose acctcode is NULL fail both tests and are never exported.
				if (tnInvestorclient == 1)
				{
					lcSql = lcSql + " and cttc.acctcode = 'CIS' ";
				}
				else
				{
					lcSql = lcSql + " and cttc.acctcode <> 'CIS' ";
				}

				// The outer SELECT sorts the whole result by name, so the file lines follow that
				// order.
				lcSql = lcSql + " )lnresult order by name ";


				var loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
				// Binding by name lets :firmnumber or each :firmN appear several times in the SQL
				// with one parameter each. It also lets parameters be added in any order. ODP.NET
				// binds by position unless this is set.
				loCommand.BindByName = true;
				if (tnEntireclient == 0)
				{
					loCommand.Parameters.Add("clientlike", OracleDbType.Varchar2).Value = tcClientlike;
				}
				// laFirmfilter is null exactly when tcFirmfilter is null or empty. That is the
				// same test that chose :firmnumber or the :firmN list in the SQL, so every
				// placeholder gets a value.
				if (laFirmfilter == null)
				{
					loCommand.Parameters.Add("firmnumber", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber;
				}
				else
				{
					for (var i = 0; i < laFirmfilter.Length; i++)
					{
						loCommand.Parameters.Add("firm" + i.ToString(), OracleDbType.Varchar2).Value = laFirmfilter[i];
					}
				}
				// The adapter is stored on loLdcommon, and the finally block disposes it and
				// clears it.
				loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
				loLdcommon.moDataadapter.Fill(loDatatable);

				// Create new file.
				loStreamWriter = new StreamWriter(lcFilename);
				// First header row.
				loStreamWriter.WriteLine("Profit,NetAssetValue,PriceFactor,CashBalance,Login,Name,PreviousCloseValue,Symbol,Symbol2,Symbol2Name,Symbol2PrevClose,Symbol3,Symbol3Name,Symbol3PrevClose,Status,Quantity,TradeValue,Symbol4,Symbol4Name,Symbol4PrevClose,CreationYear,CreationMonth,CreationDay,CreationDate,DateStr,DateStrYear,DateStrMonth,DateStrDay,BlockQuantity,PrintDateYear,PrintDateMonth,PrintDateDay,PrintDate,PrintValue,PrintContent,Discount,Suite,EMail,EntrancePercentage,StateWithholdingCalculated,STACalcAmount,STApercentage,WitholdingCalcMethod,ConsignedAccount,STAUndercorrection,TaxPercentage,Streetname,TrusteeResponsibility,Position,CashAccount,ShareCount,PositionAccount,InvestorProfile,DoNotCalcCharges,AccountStatus,RiskProfile,AccountCode,CustomerLevel,Promotion,AgentCode,Commission,RationalizationNotes,CutOrderValue,MandateExpiryDate,StampDuty,GSTTaxRegister,GSTTaxPercentage,IDType,IDNumber,SMSNotificationList,TradingIndicator,Broker,HasReferredFriend,UserDefinedField1,UserDefinedField3,UserDefinedField4,UserDefinedField5,UserDefinedField6,HasOnlineAccess,WebsiteAddress,BroadridgePlatform,OpeningYear,OpeningMonth,OpeningDay,OpeningYearDate,ClosingYear,ClosingMonth,ClosingDay,ClosingDate,Debtor,AccountGroupCode,UserDefinedField1Text,UserDefinedField2Text,UserDefinedField3Text,UserDefinedField4Text,UserDefinedField5Text,UserDefinedField6Text,UserDefinedField7Text,OffsetSettlement,LastRemindDate,Bank,PeerBroker,PeerAccount,CounterPartyType,Priority,AccountGroup,GroupControl,GroupLimit,MemoCode,OrderPad2,BlockList,SpecialCustomer,DefaultCurrency,CashClient,ConsolidatedBilling,VatNet,TotalVatIssued,CaseReference,CashBalance2,CashGL,Openuser,DateLastActivity,CeasedStatus,DateActivated,VatIndicator,VatPercentage,CeasedStatusStockHeld,DividendWarrant,CreditRules,CustomerKYCManaged,KYCStatus,KYCRiskScore,DateLastKYCUpdate,DateLastAMLUpdate,CallMode,AccountType,InvestorClient,BalanceHistoryTrace,DPSCalculation,EarningsOpenDate,IssueBonusShares,DividendPayoutRate,AnnualDividendEarnigs,VATPercentage"  );
				// lnTotalrowcount is the number of fetched rows, which the join can make larger
				// than the number of accounts.
				lnTotalrowcount = loDatatable.Rows.Count;
				lnWrittenrowcount = 0;


				for (var cnt = 0; cnt <= loDatatable.Rows.Count - 1; cnt++)
				{
					// A data line is written for every row in the non-Prideren file. In the Prideren
					// file, a line is written only when tcVersionnumber is "OB1", so
					// lnWrittenrowcount can be lower than lnTotalrowcount and may be 0.
					if (tlPriderenfile == false)
					{
						// Each line has eight fields. The third is dalstupdt when tnUserdefined5
						// is non-zero, and otherwise mktval. scode is padded to 50 characters, cut
						// to 50, then trimmed, so a 60-character code keeps its first 50. The
						// sixth field is tnMarketwatch and is the same on every line. A DBNull
						// value becomes an empty field through Convert.ToString.
						loStreamWriter.WriteLine(Convert.ToString(loDatatable.Rows[cnt]["account"]).Trim() + "," + Convert.ToString(loDatatable.Rows[cnt]["name"]).Trim() + "," + (tnUserdefined5 != 0 ? Convert.ToString(loDatatable.Rows[cnt]["dalstupdt"]).Trim() : Convert.ToString(loDatatable.Rows[cnt]["mktval"]).Trim()) + "," + Convert.ToString(loDatatable.Rows[cnt]["scode"]).PadRight(50).Substring(0, 50).Trim() + "," + Convert.ToString(loDatatable.Rows[cnt]["sname"]).Trim() + "," + tnMarketwatch.ToString().Trim() + "," + Convert.ToString(loDatatable.Rows[cnt]["streetname"]).Trim() + "," + Convert.ToString(loDatatable.Rows[cnt]["promptpermit"]).Trim());
						lnWrittenrowcount++;
					}
					else if (tcVersionnumber.Trim() == "OB1")
					{
						// This writes the same line format as the non-Prideren branch, and it does
						// so only for version "OB1".
						loStreamWriter.WriteLine(Convert.ToString(loDatatable.Rows[cnt]["account"]).Trim() + "," + Convert.ToString(loDatatable.Rows[cnt]["name"]).Trim() + "," + (tnUserdefined5 != 0 ? Convert.ToString(loDatatable.Rows[cnt]["dalstupdt"]).Trim() : Convert.ToString(loDatatable.Rows[cnt]["mktval"]).Trim()) + "," + Convert.ToString(loDatatable.Rows[cnt]["scode"]).PadRight(50).Substring(0, 50).Trim() + "," + Convert.ToString(loDatatable.Rows[cnt]["sname"]).Trim() + "," + tnMarketwatch.ToString().Trim() + "," + Convert.ToString(loDatatable.Rows[cnt]["streetname"]).Trim() + "," + Convert.ToString(loDatatable.Rows[cnt]["promptpermit"]).Trim());
						lnWrittenrowcount++;
					}
				}


				if (loStreamWriter != null)
				{
					// The writer is closed before FileInfo reads the length below, so all buffered
					// text is flushed and counted.
					loStreamWriter.Close();
				}
				tcProductfile = lcFilename;
				if (tlPriderenfile == true)
				{
					// Both branches make the identical call. It passes the total and written row
					// counts, the file size and the last write time.
					loLdcommon.setUserImportFilesstat(DateTime.Now, "CTCLIENTRECYCLEBIN", lcFilename.Trim() + "", "", "", 0, lnTotalrowcount, lnWrittenrowcount, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);
				}
				else
				{
					loLdcommon.setUserImportFilesstat(DateTime.Now, "CTCLIENTRECYCLEBIN", lcFilename.Trim() + "", "", "", 0, lnTotalrowcount, lnWrittenrowcount, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);
				}

				// This message reports the fetched row count, which can differ from
				// lnWrittenrowcount.
				loLdcommon.gcErrormessage = "Export file generated with " + loDatatable.Rows.Count;

				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				// Clearing lcSql here means a failure after this point is logged with a null
				// statement.
				lcSql = null;

				loStreamWriter.Dispose();
				loStreamWriter = null;


				// The finally block still runs after this return. The caller gets the table, but
				// loLdcommon's connection is gone.
				return loDatatable;

			}
			catch (Exception ex)
			{
				var lnStepstack = 0;
				// Index > 0 requires the line number to come after the start of the trace.
				// Otherwise the step stays 0.
				if (Regex.IsMatch(ex.StackTrace, "(?<=:line )(\\d+)"))
				{
					if (Regex.Match(ex.StackTrace, "(?<=:line )(\\d+)").Index > 0)
					{
						// Convert.ToInt32 parses only the digits after the first ":line ", so a
						// trace with several frames still gives a number.
						lnStepstack = Convert.ToInt32(Regex.Match(ex.StackTrace, "(?<=:line )(\\d+)").Value);
					}
				}

				// Report error message at messages pane.
				loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "Method : " + System.Reflection.MethodBase.GetCurrentMethod().Name + ". Step : " + lnStepstack;

				// lcSql holds the statement as far as it was built when the failure happened, or
				// is empty if nothing was built yet.
				loLdcommon.WriteToErrorLog("now_prideren_ctclexport_OnlineOffline", ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				// Closing releases the file handle. Any partly written file is left on disk, and
				// tcProductfile is not set to its path.
				if (loStreamWriter != null)
				{
					loStreamWriter.Close();
				}
				loStreamWriter?.Dispose();
				loStreamWriter = null;
				tcProductfile = null;
				return null;

			}
			finally
			{
				// This runs after every return inside the try block, including the
				// directory-creation failure, the catch and success. It disposes both the adapter
				// and the connection and sets both to null, so the next call needs a new open
				// connection.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
		}

		/// <summary>
		/// This trims surrounding whitespace and the outer quotes, splits on "||", then strips
		/// quotes from each piece. For example, "'01'||'02'" becomes "01'||'02", then
		/// ["01'","'02"], then ["01","02"]. Empty pieces are kept, so "01||" gives ["01",""].
		/// Spaces inside pieces are not removed.
		/// </summary>
		private static string[] SplitFirmfilterPipes(string tcFirmfilter)
		{
			var laParts = tcFirmfilter.Trim().Trim('\'').Split(new[] { "||" }, StringSplitOptions.None);
			for (var i = 0; i < laParts.Length; i++)
			{
				laParts[i] = laParts[i].Trim('\'');
			}
			return laParts;
		}
	}
}
