/*
 * Reads a sixteen-field comma-separated contract file and a ban list file from one folder, checks
 * each contract row, and splits the contracts into two pipe-delimited text files with random
 * names. A contract goes to the first file when its trading symbol is in the ban list or its dd/MM
 * date is on or after the transaction date plus two months, and to the second file otherwise. The
 * method needs an open connection held by loLdcommon, reports status through its gcErrormessage
 * field ("OK" on success) and records each written file through setUserImportFilesstat. It returns
 * the loaded contract table with both file paths in the out parameters, or null when a check fails
 * or an exception is caught.
 */
using System;
using System.IO;
using System.Data;

using System.Text.RegularExpressions;
using System.Reflection;

namespace zalvolin
{
	public partial class now_prideren_ctclexport : BLL.BllDisposable
	{

		//Omnenowderivativesbanned
		/// <summary>
		/// To process the banned files
		/// </summary>
		/// <param name="t:tcFilepath">Passing file path</param>
		/// <param name="t:tcMarketfile">Market Specific file name</param>
		/// <param name="t:tcBannedfile">wide range security ban file name</param>
		/// <param name="t:loLdcommon">Object of ldcommon</param>
		/// <param name="t:tcOperation">C-Commodity,E-Multi segment(equity,derivatives,bond)</param>
		/// <param name="t:tcBannedscrips">banned security </param>
		/// <param name="t:tdTransactiondate">transaction date of the banned file</param>
		/// <param name="tcUnbannedscrips">unbanned security </param>
		/// <param name="tlPriderenfile">true for equity and false for derivative</param>
		/// <param name="tcExchangecode"> exchange code of the banned file</param>
		/// <param name="t:loLdAddon">Object of Ldaddon</param>
		/// <returns></returns>
		/// <Development>
		/// <Date>11/7/2018</Date>
		/// <Reason>PB-75/513(removing the ds)-Comman File</Reason>
		/// </Development>
		/// <Development>
		/// <Date>16/7/2018</Date>
		/// <Reason>Code modification for getting the user exchange code for Commodity</Reason>
		/// </Development>
		/// <Development>
		/// <Date>06/6/2018</Date>
		/// <Reason>Code Modified to Bypass the Return from OS Check</Reason>
		/// </Development>
		public DataTable Omnenowderivativesbanned(string tcFilepath, string tcMarketfile,string tcBannedfile,
            Ldcommon.ldclasslibrary loLdcommon, string tcOperation,out string tcBannedscrips,DateTime tdTransactiondate,
            out string tcUnbannedscrips,bool tlPriderenfile,string tcExchangecode,LdAddon.ldclasslibrary loLdAddon)
		{
            #region connection check
            // These opening checks run before the try block, so their early returns skip the
            // finally block that disposes the connection.
            if (loLdcommon.gcConn.State != ConnectionState.Open)
            {
                loLdcommon.gcErrormessage = "Connection ClosE";
                tcBannedscrips = null;
                tcUnbannedscrips = null;
                return null;
            }
			// Only a 32-bit process on a 64-bit operating system is refused; on a 32-bit operating
			// system the check passes.
			if(System.Environment.Is64BitOperatingSystem)
				if(!System.Environment.Is64BitProcess)
				{
					loLdcommon.gcErrormessage="Exchange Software Requires 64 Bit Operating system. Please Contact Back Office.";

					if(loLdcommon.gcConn.State==ConnectionState.Open)
					{
						loLdcommon.gcConn.Close();
					}

					tcBannedscrips=null;
					tcUnbannedscrips=null;
					return null;
				}
            #endregion
            StreamWriter loWriter = null;
            string lcSql = string.Empty;
            try
            {
            // The comparison is exact and case-sensitive after trimming, and any other operation
            // value ends the import here.
            if (tcOperation.Trim() != "[operation]")
            {
                loLdcommon.gcErrormessage = "Invalid Operation";
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                tcBannedscrips = null;
                tcUnbannedscrips = null;
                return null;
            }
            // The market file path is built from the folder, a literal backslash and the file
            // name, with no trimming of either part.
            string lcFilepath = tcFilepath + @"\" + tcMarketfile;
            if (!File.Exists(lcFilepath))
            {
                loLdcommon.gcErrormessage = "The File to be imported `" + lcFilepath + "` not found.";
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                tcBannedscrips = null;
                tcUnbannedscrips = null;
                return null;
            }

            // The call reports its outcome through gcErrormessage rather than an exception, and
            // the lMarketType column of this table's first row starts every output line written
            // below.
            DataTable lodtExchange = loLdAddon.getExchangeparameter(1, 1, "", "", "Operation", "N", tcExchangecode, tcOperation, loLdcommon);
            // Only the first two characters are compared, so a message such as "OK saved" passes.
            // A message shorter than two characters makes Substring throw, and the catch below
            // turns that into a null return.
            if (loLdcommon.gcErrormessage.Substring(0, 2) != "OK")
            {
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                tcBannedscrips = null;
                tcUnbannedscrips = null;
                if (lodtExchange != null)
                {
                    lodtExchange.Dispose();
                }
                lodtExchange = null;
                return null;
            }

            string lcBans = tcFilepath + @"\" + tcBannedfile;
            if (!File.Exists(lcBans))
            {
                loLdcommon.gcErrormessage = "The Banned File to be imported `" + lcBans + "` not found.";
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                tcBannedscrips = null;
                tcUnbannedscrips = null;
                if (lodtExchange != null)
                {
                    lodtExchange.Dispose();
                }
                lodtExchange = null;
                return null;
            }
            
            string lcFilepaths = string.Empty;
            // The output folder is the temp folder when tcFilepath is blank, and otherwise the
            // trimmed folder; both output files are written there.
            if (tcFilepath.Trim() == "")
            {
                lcFilepaths = Path.GetTempPath();
            }
            else
            {
                lcFilepaths = tcFilepath.Trim();
            }
            if (!Directory.Exists(lcFilepaths))
            {
                try
                {
                    Directory.CreateDirectory(lcFilepaths);
                }
                catch (Exception e)
                {
                    string lcInnerline = string.Empty;
                    if (Regex.IsMatch(e.StackTrace, "ldclasslibrary.cs"))
                    {
                        if (Regex.Match(e.StackTrace, "ldclasslibrary.cs").Index > 0)
                        {
                            lcInnerline =
                                e.StackTrace.Substring(e.StackTrace.IndexOf("(", 0) + 6);
                        }
                    }
                    // The failure is logged under "TClH2H" with lcSql, which is still empty at
                    // this point.
                    loLdcommon.gcErrormessage = "Could not Create FileHandle,Path: " + lcFilepaths + "`";
                    loLdcommon.WriteToErrorLog("TClH2H", e.StackTrace,
                                             loLdcommon.gcErrormessage, "",
                                             "", lcSql);

                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tcBannedscrips = null;
                    tcUnbannedscrips = null;
                    return null;
                }
            }
            // Only the column layout of scripenom is read; the rows come from the file alone.
            DataTable dtBan = new DataTable();
            lcSql = "select nvl(lSegmentCode,' ') as lSegmentCode ,nvl(cInstrument,' ') as cInstrument, nvl(ctradingSymbol,' ') as ctradingSymbol, nvl(strikePrice,' ') as strikePrice, nvl(coptionType,' ') as coptionType, ";
            lcSql = lcSql + "nvl(lmultiplier,' ') as lmultiplier, nvl(nVolumeFreezeSize,' ') as nVolumeFreezeSize, nvl(lValidGTT,' ') as lValidGTT, nvl(coe,' ') as coe,nvl(cdpr,' ') as cdpr, ";
            // The column types returned by this query decide how the file text is converted on
            // assignment, and a value that cannot convert raises an exception that the outer catch
            // handles.
            lcSql = lcSql + "nvl(d__Rate_r,0) as d__Rate_r, nvl(c_Rate,0) as c_Rate, nvl(l_Rate,0) as l_Rate, nvl(vol_Rate,0) as vol_Rate, nvl(lcom,0) as lcom, nvl(qty_froz,' ') as qty_froz ";
            lcSql = lcSql + "from scripenom where 1 = 0 ";
			// The adapter is stored on loLdcommon so the finally block can dispose it whichever
			// way the method exits.
			loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
            loLdcommon.moDataadapter.Fill(dtBan);

            #region importing the CSv file
            StreamReader reader = null;
            reader = File.OpenText(lcFilepath);
            // The first line is treated as a header and skipped, so a file with only a header
            // gives an empty table and two empty output files.
            reader.ReadLine();

            string[] HeaderFields;

            double tmp = 0;    
            // Peek returns -1 at end of stream, so each remaining line is read as one contract.
            while (reader.Peek() != -1)
            {
                DataRow dr = dtBan.NewRow();
                // This is a plain comma split with no quote handling, so a field that contains a
                // comma becomes two fields and changes the count checked next.
                HeaderFields = reader.ReadLine().Split(',');
			// Exactly sixteen fields are required. A blank trailing line splits into one field and
			// also stops the import here, after the reader is closed.
			if(HeaderFields.Length!=16)
			{
				reader.Close();
				loLdcommon.gcErrormessage = "File Format Has Changed (Column Count Mismatch) Contact Commodity Back Office";
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				tcBannedscrips = null;
				tcUnbannedscrips = null;
				if (lodtExchange != null)
				{
					lodtExchange.Dispose();
				}
				lodtExchange = null;
				if (dtBan != null)
				{
					dtBan.Dispose();
				}
				dtBan = null;
				return null;
			}
                // Fields 0, 1, 3 and 4 are copied unchecked into segment, symbol, strike price and
                // option type.
                dr["lSegmentCode"] = HeaderFields[0];
                dr["ctradingsymbol"] = HeaderFields[1];
                dr["lValidGTT"] = Convert.ToString(HeaderFields[2]);
                dr["strikePrice"] = HeaderFields[3];
                dr["coptionType"] = HeaderFields[4];
				
					// Each numeric column must pass double.TryParse under the current culture, and
					// lValidGTT (field 7) must be a "dd/MM" date, as the writing below reads it. The
					// original text is stored, not the parsed value, and the first bad value
					// aborts the import and names the symbol from field 1.
					if (double.TryParse(Convert.ToString(HeaderFields[5]), out tmp))
					{
						dr["lmultiplier"] = HeaderFields[5];
					}
					else
					{
						loLdcommon.gcErrormessage = "Import file has non Numeric val '" + Convert.ToString(HeaderFields[5]) + "'for field lmultiplier for Symbol:  " + Convert.ToString(HeaderFields[1]) + " ";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						tcBannedscrips = null;
						tcUnbannedscrips = null;
						if (lodtExchange != null)
						{
							lodtExchange.Dispose();
						}
						lodtExchange = null;
						if (dtBan != null)
						{
							dtBan.Dispose();
						}
						dtBan = null;
						return null;
					}
					if (double.TryParse(Convert.ToString(HeaderFields[6]), out tmp))
					{
						dr["nVolumeFreezeSize"] = HeaderFields[6];
					}
					else
					{
						loLdcommon.gcErrormessage = "Import file has non Numeric val '" + Convert.ToString(HeaderFields[6]) + "'for field nVolumeFreezeSize for Symbol:  " + Convert.ToString(HeaderFields[1]) + " ";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						tcBannedscrips = null;
						tcUnbannedscrips = null;
						if (lodtExchange != null)
						{
							lodtExchange.Dispose();
						}
						lodtExchange = null;
						if (dtBan != null)
						{
							dtBan.Dispose();
						}
						dtBan = null;
						return null;
					}
					// The year is missing from the text, so parsing uses the current year, and
					// "29/02" fails in a year that is not a leap year.
					if (DateTime.TryParseExact(Convert.ToString(HeaderFields[7]), "dd/MM", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime ldtValidgtt))
					{
						dr["lValidGTT"] = HeaderFields[7];
					}
					else
					{
						// A value that is not a dd/MM date ends up here, with the same wording as
						// the numeric checks.
						loLdcommon.gcErrormessage = "Import file has non Numeric val '" + Convert.ToString(HeaderFields[7]) + "'for field lValidGTT for Symbol:  " + Convert.ToString(HeaderFields[1]) + " ";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						tcBannedscrips = null;
						tcUnbannedscrips = null;
						if (lodtExchange != null)
						{
							lodtExchange.Dispose();
						}
						lodtExchange = null;
						if (dtBan != null)
						{
							dtBan.Dispose();
						}
						dtBan = null;
						return null;
					}

					if (double.TryParse(Convert.ToString(HeaderFields[8]), out tmp))
					{
						dr["cdpr"] = HeaderFields[8];
					}
					else
					{
						loLdcommon.gcErrormessage = "Import file has non Numeric val '" + Convert.ToString(HeaderFields[8]) + "'for field cdpr for Symbol:  " + Convert.ToString(HeaderFields[1]) + " ";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						tcBannedscrips = null;
						tcUnbannedscrips = null;
						if (lodtExchange != null)
						{
							lodtExchange.Dispose();
						}
						lodtExchange = null;
						if (dtBan != null)
						{
							dtBan.Dispose();
						}
						dtBan = null;
						return null;
					}

					if (double.TryParse(Convert.ToString(HeaderFields[9]), out tmp))
					{
						dr["D__Rate_r"] = HeaderFields[9];
					}
					else
					{
						loLdcommon.gcErrormessage = "Import file has non Numeric val '" + Convert.ToString(HeaderFields[9]) + "'for field d_Rater for Symbol:  " + Convert.ToString(HeaderFields[1]) + " ";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						tcBannedscrips = null;
						tcUnbannedscrips = null;
						if (lodtExchange != null)
						{
							lodtExchange.Dispose();
						}
						lodtExchange = null;
						if (dtBan != null)
						{
							dtBan.Dispose();
						}
						dtBan = null;
						return null;
					}
					if (double.TryParse(Convert.ToString(HeaderFields[10]), out tmp))
					{
						dr["c_Rate"] = HeaderFields[10];
					}
					else
					{
						loLdcommon.gcErrormessage = "Import file has non Numeric val '" + Convert.ToString(HeaderFields[10]) + "'for field c_Rate for Symbol:  " + Convert.ToString(HeaderFields[1]) + " ";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						tcBannedscrips = null;
						tcUnbannedscrips = null;
						if (lodtExchange != null)
						{
							lodtExchange.Dispose();
						}
						lodtExchange = null;
						if (dtBan != null)
						{
							dtBan.Dispose();
						}
						dtBan = null;
						return null;
					}
					if (double.TryParse(Convert.ToString(HeaderFields[11]), out tmp))
					{
						dr["l_Rate"] = HeaderFields[11];
					}
					else
					{
						loLdcommon.gcErrormessage = "Import file has non Numeric val '" + Convert.ToString(HeaderFields[11]) + "'for field l_Rate for Symbol:  " + Convert.ToString(HeaderFields[1]) + " ";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						tcBannedscrips = null;
						tcUnbannedscrips = null;
						if (lodtExchange != null)
						{
							lodtExchange.Dispose();
						}
						lodtExchange = null;
						if (dtBan != null)
						{
							dtBan.Dispose();
						}
						dtBan = null;
						return null;
					}
					if (double.TryParse(Convert.ToString(HeaderFields[12]), out tmp))
					{
						dr["vol_Rate"] = HeaderFields[12];
					}
					else
					{
						loLdcommon.gcErrormessage = "Import file has non Numeric val '" + Convert.ToString(HeaderFields[12]) + "'for field vol_Rate for Symbol:  " + Convert.ToString(HeaderFields[1]) + " ";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						tcBannedscrips = null;
						tcUnbannedscrips = null;
						if (lodtExchange != null)
						{
							lodtExchange.Dispose();
						}
						lodtExchange = null;
						if (dtBan != null)
						{
							dtBan.Dispose();
						}
						dtBan = null;
						return null;
					}
					if (double.TryParse(Convert.ToString(HeaderFields[13]), out tmp))
					{
						dr["lcom"] = HeaderFields[13];
					}
					else
					{
						loLdcommon.gcErrormessage = "Import file has non Numeric val '" + Convert.ToString(HeaderFields[13]) + "'for field lcom for Symbol:  " + Convert.ToString(HeaderFields[1]) + " ";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						tcBannedscrips = null;
						tcUnbannedscrips = null;
						if (lodtExchange != null)
						{
							lodtExchange.Dispose();
						}
						lodtExchange = null;
						if (dtBan != null)
						{
							dtBan.Dispose();
						}
						dtBan = null;
						return null;
					}
				
                    // Field 14 is stored without a check, so only the column type from the schema
                    // limits what it may hold.
                    dr["qty_froz"] = HeaderFields[14];



                // A row is added only after all its checks pass. On a failed line, earlier rows
                // are thrown away with the disposed table.
                dtBan.Rows.Add(dr);
            }
            reader.Close();
            #endregion

            #region wide range
            DataTable dtBanned = new DataTable();
            // Only the column layout matters here; the rows come from the ban file alone.
            lcSql = "select nvl(ctradingSymbol,' ') as ctradingSymbol from scripenom where 1 = 0 ";
			loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcSql, loLdcommon.gcConn);
            loLdcommon.moDataadapter.Fill(dtBanned);

            reader = File.OpenText(lcBans);
            reader.ReadLine();
            tmp = 0;
            while (reader.Peek() != -1)
            {
                DataRow dr = dtBanned.NewRow();
                string[] WideRangeHeaderFields = reader.ReadLine().Split(',');
                // When a ban line has exactly two fields the symbol is taken from the second, and
                // otherwise from the first.
                if (WideRangeHeaderFields.Length == 2)
                {
                    // Symbols are padded or cut to ten characters: "ABC" becomes "ABC" plus seven
                    // spaces, and a twelve-character symbol keeps its first ten characters.
                    dr["ctradingsymbol"] = WideRangeHeaderFields[1].PadRight(10, ' ').Substring(0, 10);
                }
                else
                {
                    dr["ctradingsymbol"] = WideRangeHeaderFields[0].PadRight(10, ' ').Substring(0, 10);
                }

                dtBanned.Rows.Add(dr);
            }
            reader.Close();
            reader = null;
            // The key is set only after loading because Rows.Find needs a primary key. Duplicate
            // symbols in the ban file make this assignment throw.
            dtBanned.PrimaryKey = new DataColumn[] { dtBanned.Columns["ctradingsymbol"] };
            #endregion

            string lcOutputFile = string.Empty;
            if (tlPriderenfile)
            {
                // GetRandomFileName gives each run a new name, so earlier output files in the
                // folder are not overwritten. tlPriderenfile selects the prefix.
                lcOutputFile = lcFilepaths + @"\omnelog_" + Path.GetRandomFileName() + ".txt";
            }
            else
            {
				lcOutputFile = lcFilepaths + @"\ommelog_" + Path.GetRandomFileName() + ".txt";
            }
            loWriter = new StreamWriter(lcOutputFile);
            // The allowed date is the transaction date moved two months ahead, cut to day and
            // month and then parsed again, which gives it the current year. For example, 20/06
            // becomes 20/08. When AddMonths lands on 29/02, the reparse throws in a year that is
            // not a leap year, and the catch returns null.
            DateTime dtAllow = tdTransactiondate.AddMonths(2);
            dtAllow = DateTime.ParseExact(String.Format("{0}/{1}", dtAllow.ToString("dd"), dtAllow.ToString("MM")), "dd/MM", new System.Globalization.CultureInfo("en-GB"));

            int lnReadRowCount = dtBan.Rows.Count;
            int lnLogCount = 0;
            for (int lnCounter = 0; lnCounter <= dtBan.Rows.Count - 1; lnCounter++)
            {
                bool filecompare = false;
                #region Wide range matching check
                // The contract symbol is used exactly as read from the file as the search key
                // against the ten-character padded ban symbols.
                if (dtBanned.Rows.Find(dtBan.Rows[lnCounter]["cTradingSymbol"]) != null)
                {
                    filecompare = true;
                }
                #endregion

                #region file writing

                // Convert.ToDateTime reads both dd/MM texts with the current culture, while the
                // checks above used invariant dd/MM parsing. The single | evaluates both sides, so
                // the date conversion runs even for a banned symbol.
                if ((DateTime.Compare(Convert.ToDateTime(dtBan.Rows[lnCounter]["lValidGTT"]), Convert.ToDateTime(dtAllow.ToString("dd/MM"))) >= 0) | (filecompare == true))
                {
                    // ldtCompare is the contract date in the current year, used only to format the
                    // last field.
                    DateTime ldtCompare = DateTime.ParseExact(dtBan.Rows[lnCounter]["lValidGTT"].ToString(), "dd/MM", System.Globalization.CultureInfo.InvariantCulture);

                    loWriter.WriteLine(Convert.ToString(lodtExchange.Rows[0]["lMarketType"]) + "|" +
                      Convert.ToString(dtBan.Rows[lnCounter]["ctradingsymbol"]).Trim() + "|" +
                       Convert.ToString(dtBan.Rows[lnCounter]["lSegmentCode"]).Trim() + "|" +
                       (Convert.ToString(dtBan.Rows[lnCounter]["cOPtiontype"]).Trim() == "00" ? "" : Convert.ToString(dtBan.Rows[lnCounter]["cOPtiontype"])) + "|" +
                       (Convert.ToDouble(dtBan.Rows[lnCounter]["strikePrice"]) == 0 ? "" : Convert.ToString(dtBan.Rows[lnCounter]["strikePrice"])) + "|" +
                        (Convert.ToDouble(dtBan.Rows[lnCounter]["strikePrice"]) == 0 ? ldtCompare.ToString("yyyyMMdd") : ldtCompare.ToString("dd/MM/yyyy"))+ "|");
                    lnLogCount = lnLogCount + 1;
                }
                #endregion

            }
            if (loWriter != null)
            {
                loWriter.Close();
            }
            // The first path is set here and set again with the second path before the method
            // returns.
            tcBannedscrips = lcOutputFile;
            //log file

            if (tlPriderenfile)
            {
                // The statistics record the full loaded row count together with the number of
                // lines written to this file.
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "NmDerivBan", lcOutputFile.Trim(), "", "", 0, lnReadRowCount, lnLogCount, new FileInfo(lcOutputFile).Length, File.GetLastWriteTime(lcOutputFile), 0, 0.000);
            }
            else
            {
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "NmEqDerBan", lcOutputFile.Trim(), "", "", 0, lnReadRowCount, lnLogCount, new FileInfo(lcOutputFile).Length, File.GetLastWriteTime(lcOutputFile), 0, 0.000);
            }
            string lcUnbannedfilepath = string.Empty;
            if (tlPriderenfile)
            {
                lcUnbannedfilepath = lcFilepaths + @"\omcomLog_" + Path.GetRandomFileName() + ".txt";
            }
            else
            {
                lcUnbannedfilepath = lcFilepaths + @"\omcomLog_" + Path.GetRandomFileName() + ".txt";
            }
            // The writer is reopened on the second file, and lnLogCount restarts so the second
            // statistics call counts only this file's lines.
            loWriter = new StreamWriter(lcUnbannedfilepath);
            //unban file
            lnLogCount = 0;
          
            // The second file takes the same layout for every contract the first file leaves out.
            for (int lnCounter = 0; lnCounter <= dtBan.Rows.Count - 1; lnCounter++)
            {
                bool filecompare = false;
                #region Wide range matching check

                if (dtBanned.Rows.Find(dtBan.Rows[lnCounter]["cTradingSymbol"]) != null)
                {
                    filecompare = true;
                }
                #endregion

                #region file writing
                // The condition is the exact negation of the first file's test, so each contract
                // goes to exactly one file, and the two written counts add up to lnReadRowCount.
                if (!((DateTime.Compare(Convert.ToDateTime(dtBan.Rows[lnCounter]["lValidGTT"]), Convert.ToDateTime(dtAllow.ToString("dd/MM"))) >= 0) | (filecompare == true)))
                {

                    DateTime ldtCompare = DateTime.ParseExact(dtBan.Rows[lnCounter]["lValidGTT"].ToString(), "dd/MM", System.Globalization.CultureInfo.InvariantCulture);

                    loWriter.WriteLine(Convert.ToString(lodtExchange.Rows[0]["lMarketType"]) + "|" +
                       Convert.ToString(dtBan.Rows[lnCounter]["ctradingsymbol"]).Trim() + "|" +
                     Convert.ToString(dtBan.Rows[lnCounter]["lSegmentCode"]).Trim() + "|" +
                       (Convert.ToString(dtBan.Rows[lnCounter]["cOPtiontype"]).Trim() == "00" ? "" : Convert.ToString(dtBan.Rows[lnCounter]["cOPtiontype"])) + "|" +
                       (Convert.ToDouble(dtBan.Rows[lnCounter]["strikePrice"]) == 0 ? "" : Convert.ToString(dtBan.Rows[lnCounter]["strikePrice"])) + "|" +
                         (Convert.ToDouble(dtBan.Rows[lnCounter]["strikePrice"]) == 0 ? ldtCompare.ToString("yyyyMMdd") : ldtCompare.ToString("dd/MM/yyyy")) + "|");
                    lnLogCount = lnLogCount + 1;
                }
                #endregion

            }


            if (loWriter != null)
            {
                loWriter.Close();
            }
            tcBannedscrips = lcOutputFile;
            // Both paths are returned only on this path; every failure sets them to null.
            tcUnbannedscrips = lcUnbannedfilepath;
            if (tlPriderenfile)
            {
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "NmDrUnBN", lcUnbannedfilepath.Trim(), "", "", 0, lnReadRowCount, lnLogCount, new FileInfo(lcUnbannedfilepath).Length, File.GetLastWriteTime(lcUnbannedfilepath), 0, 0.000);
            }
            else
            {
                loLdcommon.setUserImportFilesstat(System.DateTime.Now, "NmEqDeUB", lcUnbannedfilepath.Trim(), "", "", 0, lnReadRowCount, lnLogCount, new FileInfo(lcUnbannedfilepath).Length, File.GetLastWriteTime(lcUnbannedfilepath), 0, 0.000);
            }


            // "OK" is set only after both files are written and both statistics calls return.
            loLdcommon.gcErrormessage = "OK";

            #region object clear

            // The connection is closed here and disposed again in the finally block.
            if (loLdcommon.gcConn.State == ConnectionState.Open)
            {
                loLdcommon.gcConn.Close();
            }

            if (loWriter != null)
            {
                loWriter.Close();
            }
            loWriter = null;

            lcSql = null;

            // The exchange table's rows are cleared, and the reference is dropped before
            // returning.
            if (lodtExchange != null)
            {
                if (lodtExchange.Rows != null)
                {
                    lodtExchange.Rows.Clear();
                }
            }
            lodtExchange = null;
            if (dtBanned != null)
            {
                if (dtBanned.Rows != null)
                {
                    dtBanned.Rows.Clear();
                }
                dtBanned.Dispose();
            }
            dtBanned = null;

            // dtBan is not disposed here, so the caller receives and owns the table, with one row
            // per contract line.
            return dtBan;

            #endregion
            }

            #region caching the error
            catch (Exception loError)
            {
                // lnInnerline stays 0 unless the stack trace names ldclasslibrary.cs past its
                // start and the text six characters after the first "(" parses whole as an
                // integer.
                int lnInnerline = 0;
                if (Regex.IsMatch(loError.StackTrace, @"ldclasslibrary.cs"))
                {
                    if (Regex.Match(loError.StackTrace, @"ldclasslibrary.cs").Index > 0)
                    {
                        int.TryParse(loError.StackTrace.Substring(loError.StackTrace.IndexOf("(", 0) + 6), out lnInnerline);
                    }
                }

                // The message joins the exception text, the current method name and that number,
                // and the caller reads it from gcErrormessage.
                loLdcommon.gcErrormessage = "Error Message: " + loError.Message + Environment.NewLine +
                    "Class/Form Name: " + MethodBase.GetCurrentMethod().Name + "(" + lnInnerline.ToString();
                // lcSql still holds the last query text, so the log shows which query was prepared
                // last.
                loLdcommon.WriteToErrorLog("Prideren Ban File", loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                if (loWriter != null)
                {
                    loWriter.Close();
                }
                loWriter = null;
                tcBannedscrips = null;
                tcUnbannedscrips = null;
                return null;
            }
            finally
            {
                // The finally block runs on every return inside the try block, including
                // validation failures and success. It disposes the connection and sets gcConn to
                // null, so the next call on the same loLdcommon needs a new open connection
                // assigned first, or the State check at the top throws.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }

            #endregion

			
		}
	}
}
