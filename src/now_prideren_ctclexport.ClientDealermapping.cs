/*
 * Exports client-to-dealer mappings from an Oracle database to a tilde-delimited text file and
 * returns the queried rows. The public method checks the shared connection and process bitness,
 * then picks or creates an output folder. It builds one of two SELECT statements from its flag
 * arguments, binds firm and client values as named parameters, fills a DataTable, and writes one
 * line per row under a fixed header. Afterwards it records file statistics through the shared
 * library object and leaves a row count in its error-message field. The connection and data
 * adapter held by that object are disposed and nulled on every exit from the try block, so each
 * call needs a freshly opened connection.
 */
using System;
using System.IO;
using System.Data;
using Ldcommon;
using System.Reflection;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using BLL;

namespace zalvolin
{
	public partial class now_prideren_ctclexport : BllDisposable
	{
		/// <summary>
		/// Returns the filled table and sets tcDealerclfile to the written path on success. On
		/// failure it returns null, sets tcDealerclfile to null and leaves the reason in
		/// loLdcommon.gcErrormessage. A nonzero tnUserdefinedfield1 both switches to the second
		/// query and is pasted into a column name, so 3 selects f.account_value3.
		/// </summary>
		public DataTable ClientDealermapping(ldclasslibrary loLdcommon, string tcFilepath, int tnEntirefirm, string tcFirmfilter, int tnEntiredate, DateTime tdStartdate, DateTime tdEnddate, int tnEntireclient, string tcClientlike, int tnActiveclient, int tnEntireDealer, string tcVersionnumber, out string tcDealerclfile, bool tlPriderenfile, int tnIgnoreprovider, int tnUserdefinedfield1, int tnOnlymodified, int tnDealerexchangeselection, int tnDealerHomapping, int tnUserDealerfrontcode)
		{
			// Refuses to run unless the caller already opened the connection; this early exit
			// neither closes nor disposes anything.
			if (loLdcommon.gcConn.State != ConnectionState.Open)
			{
				loLdcommon.gcErrormessage = "ldmysql connection";
				tcDealerclfile = null;
				return null;
			}

			// On a 64-bit OS a 32-bit process is rejected with its own message, and the connection
			// is closed but not disposed before returning.
			if (Environment.Is64BitOperatingSystem)
			{
				if (Environment.Is64BitProcess == false)
				{
					loLdcommon.gcErrormessage = "ldmysql connection32";
					if (loLdcommon.gcConn.State == ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}
					tcDealerclfile = null;
					return null;
				}
			}

			StreamWriter loStream = null;
			string lcSql = string.Empty;
			try
			{
				string lcPath;
				// A blank or whitespace path falls back to the user's temp folder; a null
				// tcFilepath throws on Trim and lands in the catch block.
				if (tcFilepath.Trim() == "")
				{
					lcPath = Path.GetTempPath();
				}
				else
				{
					lcPath = tcFilepath.Trim();
				}

				// A folder that cannot be created is reported and logged with the SQL still empty,
				// then the method returns null; the finally block still disposes the connection.
				if (Directory.Exists(lcPath) == false)
				{
					try
					{
						Directory.CreateDirectory(lcPath);
					}
					catch (Exception e)
					{
						loLdcommon.gcErrormessage = "Can not create folder : " + lcPath + " please create folder and give write access to Server";
						loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, e.StackTrace, loLdcommon.gcErrormessage, "", "$", lcSql);
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						tcDealerclfile = null;
						return null;
					}
				}

				string lcFilename = String.Empty;
				// The name joins the folder, a prefix chosen by tlPriderenfile, the trimmed user
				// id and the current time as month, day, year, unpadded hour, minutes, seconds and
				// AM/PM.
				if (tlPriderenfile)
				{
					lcFilename = lcPath + @"\DealerClient" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString(@"MMddyyyyhmmsstt") + @".Txt";
				}
				else
				{
					lcFilename = lcPath + @"\ClientDealerStd" + loLdcommon.gcUserid.Trim() + "_" + DateTime.Now.ToString(@"MMddyyyyhmmsstt") + @".Txt";
				}
				DataTable myDataTable = new DataTable();
				// Each comma-separated firm gets its own placeholder, so "'01', 02" becomes values
				// 01 and 02 and lcFirmlist reads ":firm0,:firm1"; an empty filter gives an empty
				// list.
				string[] laFirmfilter = SplitFirmfilterComma(tcFirmfilter);
				string[] laFirmparams = new string[laFirmfilter.Length];
				for (int lnFirm = 0; lnFirm < laFirmfilter.Length; lnFirm++)
				{
					laFirmparams[lnFirm] = ":firm" + lnFirm.ToString();
				}
				string lcFirmlist = string.Join(",", laFirmparams);
				// Set only where an IN clause using lcFirmlist is appended, so the firm values are
				// bound just when the SQL names them.
				bool llFirmfilter = false;

				// A value of 0 selects the query without an account value column; any other value
				// uses the second branch.
				if (tnUserdefinedfield1 == 0)
				{
					lcSql = @"SELECT DISTINCT (c.userdef2 || c.userdef3) AS dealer,";
					lcSql = lcSql + @"cl.custno";
					// The master account falls back to the account number when masteracct is null
					// or empty.
					lcSql = lcSql + @",(CASE WHEN f.masteracct IS NULL OR f.masteracct = '' THEN f.acctno ELSE f.masteracct END) AS masteracct ";
					lcSql = lcSql + @"FROM lddealerxref c ";
					// With both the entire-dealer and front-code flags at 1, the dealer id is
					// matched on userdef2 alone; otherwise it is matched on userid joined with
					// userdef3.
					if (tnEntireDealer == 1)
					{
						if (tnUserDealerfrontcode == 1)
						{
							lcSql = lcSql + @"INNER JOIN dealerassignment d ON TRIM(c.userdef2) = TRIM(d.dealerid) ";
						}
						else
						{
							lcSql = lcSql + @"INNER JOIN dealerassignment d ON TRIM(c.userid) || TRIM(c.userdef3) = TRIM(d.dealerid) ";
						}
					}
					else
					{
						lcSql = lcSql + @"INNER JOIN dealerassignment d ON TRIM(c.userid) || TRIM(c.userdef3) = TRIM(d.dealerid) ";
					}
					lcSql = lcSql + @"INNER JOIN client cl ON c.firm_id || c.custno = cl.firm_id || cl.custno ";
					lcSql = lcSql + @"INNER JOIN firmacct f ON cl.firm_id || cl.acctid = f.firm_id || f.acctid ";
					if (tnEntireDealer == 1)
					{
						lcSql = lcSql + @"WHERE c.firm_id IS NOT NULL ";
					}

					// Only-modified mode keeps cross-reference rows updated no earlier than their
					// client and by the same user. When no filter is given it restricts firms to
					// gcFirmnumber, and it requires the dealer assignment to cover today.
					if (tnOnlymodified == 1)
					{
						lcSql = lcSql + @"AND c.updated_at >= cl.updated_at ";
						lcSql = lcSql + @"AND c.userid = cl.userid ";
						lcSql = lcSql + @"AND cl.userid IS NOT NULL ";
						if (string.IsNullOrEmpty(tcFirmfilter))
						{
							lcSql = lcSql + @"AND cl.firm_id ='" + loLdcommon.gcFirmnumber + @"' ";
						}
						else
						{
							lcSql = lcSql + @"AND cl.firm_id in (" + lcFirmlist + @") ";
							llFirmfilter = true;
						}
						if (tnEntiredate == 0)
						{
							// The end date is moved one day forward and compared with less-than,
							// so the whole end day is included; an end of day 10 yields updated_at
							// < day 11.
							lcSql = lcSql + @"AND c.updated_at >= '" + tdStartdate.ToString("yyyy-MM-dd") + @"' ";
							lcSql = lcSql + @"AND c.updated_at < '" + tdEnddate.AddDays(1).ToString("yyyy-MM-dd") + @"' ";
						}
						lcSql = lcSql + @"AND CURRENT_DATE >=d.start_date AND CURRENT_DATE <= d.end_date ";
					}
					lcSql = lcSql + @"AND c.custno <> '0000000000' ";
					lcSql = lcSql + @"AND c.custno IS NOT NULL ";
					lcSql = lcSql + @"AND TRIM(c.userdef2 || c.userdef3) IS NOT NULL ";
					if (tnEntireDealer == 1)
					{
						// With entire-dealer set, a dealer mapping flag of 1 keeps only
						// assignments with an empty role or role 'H0'; any other value excludes
						// 'H0'.
						lcSql = lcSql + @"AND d.entiredealer <>0 ";
						if (tnDealerHomapping == 1)
						{
							lcSql = lcSql + @"AND (trim(d.role) IS NULL OR trim(d.role) = 'H0') ";
						}
						else
						{
							lcSql = lcSql + @"AND trim(d.role) not in ('H0') ";
						}
					}
					// The first file type requires an account number; the standard file requires
					// the derived master account unless tnIgnoreprovider is nonzero.
					if (tlPriderenfile)
					{
						lcSql = lcSql + @"AND f.acctno IS NOT NULL ";
					}
					else
					{
						if (tnIgnoreprovider == 0)
						{
							lcSql = lcSql + @"AND (CASE WHEN f.masteracct IS NULL OR f.masteracct = '' THEN f.acctno ELSE f.masteracct END) IS NOT NULL ";
						}
					}
					// Matches one exact client number bound as :custno; the adapter setup further
					// down binds the value under this same condition.
					if (tnEntireclient.Equals(0))
					{
						if (!string.IsNullOrWhiteSpace(tcClientlike))
						{
							lcSql = lcSql + @"AND cl.custno = :custno ";
						}
					}
					// The firm filter can be added a second time, on c.firm_id, reusing the same
					// placeholders.
					if (tnEntirefirm.Equals(0))
					{
						if (!string.IsNullOrWhiteSpace(tcFirmfilter))
						{
							lcSql = lcSql + @"AND c.firm_id in(" + lcFirmlist + @") ";
							llFirmfilter = true;
						}
					}
					if (tnActiveclient.Equals(1))
					{
						lcSql = lcSql + @"AND cl.record_status = 'A' ";
					}
					// In this query the date range is added here only outside only-modified mode,
					// since that mode added it earlier.
					if (tnEntiredate.Equals(0))
					{
						if (tnOnlymodified.Equals(0))
						{
							lcSql = lcSql + @"AND c.updated_at >= '" + tdStartdate.ToString("yyyy-MM-dd") + @"' ";
							lcSql = lcSql + @"AND c.updated_at < '" + tdEnddate.AddDays(1).ToString("yyyy-MM-dd") + @"' ";
						}
					}
					if (tnOnlymodified == 1)
					{
						lcSql = lcSql + @"AND c.userid IS NOT NULL ";
					}
					// Rows come back grouped by master account, then dealer, then client, and the
					// file keeps that order.
					lcSql = lcSql + @"ORDER BY masteracct, c.userdef2 || c.userdef3, cl.custno";
				}
				else
				{
					// This query has the same shape but adds an accountvalue column, always joins
					// on userid with userdef3, and requires that column to be non-null. No
					// entire-dealer or role filters apply.
					lcSql = @"SELECT DISTINCT (c.userdef2 || c.userdef3) AS dealer,";
					lcSql = lcSql + @"cl.custno";
					lcSql = lcSql + @",(CASE WHEN f.masteracct IS NULL OR f.masteracct = '' THEN f.acctno ELSE f.masteracct END) AS masteracct ";
					lcSql = lcSql + @",f.account_value" + tnUserdefinedfield1.ToString() + @" AS accountvalue ";
					lcSql = lcSql + @"FROM lddealerxref c ";
					lcSql = lcSql + @"INNER JOIN dealerassignment d ON TRIM(c.userid) || TRIM(c.userdef3) = TRIM(d.dealerid) ";
					lcSql = lcSql + @"INNER JOIN client cl ON c.firm_id || c.custno = cl.firm_id || cl.custno ";
					lcSql = lcSql + @"INNER JOIN firmacct f ON cl.firm_id || cl.acctid = f.firm_id || f.acctid ";

					if (tnOnlymodified == 1)
					{
						lcSql = lcSql + @"AND c.updated_at >= cl.updated_at ";
						lcSql = lcSql + @"AND c.userid = cl.userid ";
						lcSql = lcSql + @"AND cl.userid IS NOT NULL ";
						if (string.IsNullOrEmpty(tcFirmfilter))
						{
							lcSql = lcSql + @"AND cl.firm_id ='" + loLdcommon.gcFirmnumber + @"' ";
						}
						else
						{
							lcSql = lcSql + @"AND cl.firm_id in (" + lcFirmlist + @") ";
							llFirmfilter = true;
						}
						if (tnEntiredate == 0)
						{
							lcSql = lcSql + @"AND c.updated_at >= '" + tdStartdate.ToString("yyyy-MM-dd") + @"' ";
							lcSql = lcSql + @"AND c.updated_at < '" + tdEnddate.AddDays(1).ToString("yyyy-MM-dd") + @"' ";
						}
						lcSql = lcSql + @"AND CURRENT_DATE >=d.start_date AND CURRENT_DATE <= d.end_date ";
					}
					lcSql = lcSql + @"AND c.custno <> '0000000000' ";
					if (tnOnlymodified == 1)
					{
						lcSql = lcSql + @"AND c.userid IS NOT NULL ";
					}
					lcSql = lcSql + @"AND c.custno IS NOT NULL ";
					lcSql = lcSql + @"AND TRIM(c.userdef2 || c.userdef3) IS NOT NULL ";
					lcSql = lcSql + @"AND f.account_value" + tnUserdefinedfield1.ToString() + @" IS NOT NULL ";
					if (tlPriderenfile)
					{
						lcSql = lcSql + @"AND f.acctno IS NOT NULL ";
					}
					else
					{
						if (tnIgnoreprovider == 0)
						{
							lcSql = lcSql + @"AND (CASE WHEN f.masteracct IS NULL OR f.masteracct = '' THEN f.acctno ELSE f.masteracct END) IS NOT NULL ";
						}
					}

					if (tnEntireclient.Equals(0))
					{
						if (!string.IsNullOrWhiteSpace(tcClientlike))
						{
							lcSql = lcSql + @"AND cl.custno = :custno ";
						}
					}
					if (tnEntirefirm.Equals(0))
					{
						if (!string.IsNullOrWhiteSpace(tcFirmfilter))
						{
							lcSql = lcSql + @"AND c.firm_id in(" + lcFirmlist + @") ";
							llFirmfilter = true;
						}
					}
					if (tnActiveclient.Equals(1))
					{
						lcSql = lcSql + @"AND cl.record_status = 'A' ";
					}
					// Here the date range depends only on tnEntiredate, regardless of
					// only-modified.
					if (tnEntiredate.Equals(0))
					{
						lcSql = lcSql + @"AND c.updated_at >= '" + tdStartdate.ToString("yyyy-MM-dd") + @"' ";
						lcSql = lcSql + @"AND c.updated_at < '" + tdEnddate.AddDays(1).ToString("yyyy-MM-dd") + @"' ";
					}
					lcSql = lcSql + @"ORDER BY masteracct, c.userdef2 || c.userdef3, cl.custno";
				}

				OracleCommand loCommand = new OracleCommand(lcSql, loLdcommon.gcConn);
				// Name binding lets parameters match by name rather than by position, because the
				// firm placeholders can appear twice and :custno is added after them.
				loCommand.BindByName = true;
				if (llFirmfilter)
				{
					for (int lnFirm = 0; lnFirm < laFirmfilter.Length; lnFirm++)
					{
						loCommand.Parameters.Add(new OracleParameter("firm" + lnFirm.ToString(), laFirmfilter[lnFirm]));
					}
				}
				// The adapter is stored on the shared object so the finally block can dispose it.
				loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
				if (tnEntireclient.Equals(0) && !string.IsNullOrWhiteSpace(tcClientlike))
				{
					loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("custno", tcClientlike));
				}
				loLdcommon.moDataadapter.Fill(myDataTable);

				int lnTotalrows = myDataTable.Rows.Count;
				int lnRowsExported = 0;

				// The header lists nine tilde-separated names, but each data line writes two
				// fields: the client number and a second value.
				loStream = new StreamWriter(lcFilename);
				loStream.WriteLine(@"Master_Account_Num~Broker_Id~openExchangeId~contractDateFlag~commissionAveragePrice~commissionAveragePriceDescription~primaryCustodianName~Division~special_Custodian_Institution_Num");
				for (int i = 0; i <= myDataTable.Rows.Count - 1; i++)
				{
					if (tlPriderenfile)
					{
						// With tnDealerexchangeselection at 1 this writes the untrimmed dealer
						// without '$', or the trimmed master account without '$' when the dealer
						// is empty. Any other value writes the trimmed master account with '$'
						// kept.
						loStream.WriteLine(Convert.ToString(myDataTable.Rows[i]["custno"]).Trim() + "~" + ((tnDealerexchangeselection == 1) ? (string.IsNullOrEmpty(Convert.ToString(myDataTable.Rows[i]["dealer"])) ? Convert.ToString(myDataTable.Rows[i]["masteracct"]).Trim().Replace("$", "") : Convert.ToString(myDataTable.Rows[i]["dealer"]).Replace("$", "")) : Convert.ToString(myDataTable.Rows[i]["masteracct"]).Trim()));
					}
					else
					{
						// The standard file writes the client number and the master account with
						// every '$' removed.
						loStream.WriteLine(Convert.ToString(myDataTable.Rows[i]["custno"]).Trim() + "~" + Convert.ToString(myDataTable.Rows[i]["masteracct"]).Trim().Replace("$", ""));
					}
					lnRowsExported = lnRowsExported + 1;
				}
				if (loStream != null)
					loStream.Close();

				// The output path is set only after the file is closed. The stats record joins
				// name and version with '$' and adds total rows, rows written, file size and last
				// write time.
				tcDealerclfile = lcFilename;
				if (tlPriderenfile)
				{
					loLdcommon.setUserImportFilesstat(DateTime.Now, @"Dealer/CLIENT PRIDEREN - NO HEADER", lcFilename.Trim() + "$" + tcVersionnumber.Trim(), "$", "$", 0, lnTotalrows, lnRowsExported, new FileInfo(lcFilename).Length, System.IO.File.GetLastWriteTime(lcFilename), 0, 0d);
				}
				else
				{
					loLdcommon.setUserImportFilesstat(DateTime.Now, @"Dealer/CLIENTDEALER STANDARD TABLE CHANGE -NO HEADER", lcFilename.Trim() + "$" + tcVersionnumber.Trim(), "$", "$", 0, lnTotalrows, lnRowsExported, new FileInfo(lcFilename).Length, System.IO.File.GetLastWriteTime(lcFilename), 0, 0d);
				}
				// On success the error field carries "Total rows N" instead of an error.
				loLdcommon.gcErrormessage = "Total rows " + myDataTable.Rows.Count.ToString();

				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				loStream?.Dispose();
				loStream = null;
				lcSql = null;
				return myDataTable;
			}
			catch (Exception pException)
			{
				int lnLinenumber = 0;
				// When the stack trace ends in ":line N", takes the number after its first ":line ".
				// It stays 0 when no line information is present.
				if (Regex.IsMatch(pException.StackTrace, @":line [0-9]+$"))
				{
					if (Regex.Match(pException.StackTrace, @":line [0-9]+$").Index > 0)
					{
						lnLinenumber = Convert.ToInt32(Regex.Match(pException.StackTrace, @":line (\d+)").Groups[1].Value);
					}
				}
				// The message joins the exception text, method name and extracted line number, and
				// is logged with firm, user and whatever SQL was built so far.
				loLdcommon.gcErrormessage = "Occured on " + pException.Message + Environment.NewLine + "Function Name : " + MethodBase.GetCurrentMethod().Name + " On line no : " + lnLinenumber.ToString();
				loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, pException.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				// Closing the stream here releases a partly written file, which stays on disk.
				if (loStream != null)
					loStream.Close();
				loStream?.Dispose();
				loStream = null;
				tcDealerclfile = null;
				return null;
			}
			finally
			{

				// Runs after both the success return and the catch return. It disposes and nulls
				// the adapter and connection on the shared object, which cannot reuse them
				// afterwards.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn?.Dispose();
				loLdcommon.gcConn = null;
			}
		}

		/// <summary>
		/// Splits on commas and strips spaces and single quotes from each item, so " '01' ,02"
		/// gives 01 and 02. Blank input yields an empty array, and empty items between commas stay
		/// as empty strings.
		/// </summary>
		private static string[] SplitFirmfilterComma(string tcFirmfilter)
		{
			if (string.IsNullOrWhiteSpace(tcFirmfilter))
			{
				return new string[0];
			}
			string[] laFirms = tcFirmfilter.Split(',');
			for (int lnFirm = 0; lnFirm < laFirms.Length; lnFirm++)
			{
				laFirms[lnFirm] = laFirms[lnFirm].Trim().Trim('\'').Trim();
			}
			return laFirms;
		}
	}
}
