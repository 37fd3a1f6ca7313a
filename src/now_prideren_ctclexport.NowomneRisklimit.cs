/*
 * Exports client-level ('C') risk limits from Oracle to a CSV file named RiskLimit_yyyyMMdd.csv
 * and returns the rows it exported. The method first checks the open connection, the process
 * bitness, the date order and the output folder. It then builds one of two SQL shapes, chosen by
 * tlbRMSlimit, and binds branch filters and the firm as named parameters. Each result row becomes
 * one CSV line. The file's statistics are recorded through loLdcommon, and the file name goes back
 * in the out table. All shared state lives on loLdcommon: gcConn, moDataadapter and
 * gcErrormessage. Every failure returns null with a message, and the finally block disposes the
 * connection on every path.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using System.IO;
using System.Collections.Generic;
using Oracle.ManagedDataAccess.Client;

namespace zalvolin {
    public partial class now_prideren_ctclexport: BLL.BllDisposable {
        /// <summary>
        /// On success this returns the query result and sets tblExport; on any failure it returns
        /// null and leaves tblExport null. tnUserdefined1 to 4 only affect the non-RMS query,
        /// tnUserdefined8, tnIgnorezeroTransaction and tnOnlyActiveclients only the RMS query, and
        /// tnUnrecoamountinadhoc only the non-RMS line layout.
        /// </summary>
        public DataTable NowomneRisklimit(string tcFilepath, string tcFilename, Ldcommon.ldclasslibrary loLdcommon,
                            int tnUserdefined1, int tnUserdefined2,
                            int tnUserdefined3, int tnUserdefined4,
                            DateTime tdTransactiondate, DateTime tdEnddate,
                            string tcVersioncontrol, string tcBackend,
                            bool tlPriderenfile, int tnIgnoreprovider, int tnUserdefined8, bool tlbRMSlimit,
                            out DataTable tblExport,
                            int tnUnrecoamountinadhoc, int tnIgnorezeroTransaction, int tnCashcomcombined, int tnOnlyActiveclients) {
            // An out parameter must be assigned before any return, so it is set first to cover
            // every early exit.
            tblExport = null;

            StreamWriter loWriter = null;
            string lcSqlCmd = string.Empty;
            string lcFilepath;
            string lcFilename;
            DataTable loDatatable;
            int lnCount, lnTotalrows, lnDatarow;

            // Any exception in the body, including a null tcFilepath or an empty gcBranchid, lands
            // in the catch below, which logs it and returns null.
            try {/* Test if output folder exists, if not then create */

                // The connection must already be open when this is called, because the method
                // never opens it. Even this early return runs the finally block, which disposes
                // gcConn.
                if (loLdcommon.gcConn.State != ConnectionState.Open) {
                    loLdcommon.gcErrormessage = "Database connection is not open.";
                    return null;
				}

                // Only a 32-bit process on a 64-bit OS is rejected; a 64-bit process, or any
                // process on a 32-bit OS, passes.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess) {
                    loLdcommon.gcErrormessage = "The export must run as a 64-bit process on a 64-bit operating system.";

                    if (loLdcommon.gcConn.State == ConnectionState.Open) {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                // Equal dates are rejected too, so the end date must be at least one day after the
                // transaction date.
                if (tdEnddate <= tdTransactiondate) {
                    loLdcommon.gcErrormessage = "The end date must be later than the transaction date.";

                    if (loLdcommon.gcConn.State == ConnectionState.Open) {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }

                // A blank path falls back to the temp folder. Otherwise the path is trimmed and
                // given exactly one trailing separator, so "C:\out\\" becomes "C:\out\".
                if (tcFilepath.Trim() == "") {
                    lcFilepath = Path.GetTempPath();
                } else {
                    lcFilepath = tcFilepath.Trim().TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                }

                // The folder is created on demand; a failure is logged under a fixed tag rather
                // than the method name, and the export stops.
                if (!Directory.Exists(lcFilepath)) {

                    try {
                        /* Try to create the directory.*/
                        Directory.CreateDirectory(lcFilepath);
                    } catch (Exception loError) {

                        if (Regex.IsMatch(loError.StackTrace, @":line (\d+)")) {
                            if (Regex.Match(loError.StackTrace, @":line (\d+)").Index > 0) {
                                loError.StackTrace.Substring(loError.StackTrace.IndexOf(":line") + 6);
                            }
                        }

                        // lcSqlCmd is still empty at this point, so the log gets no SQL text.
                        loLdcommon.gcErrormessage = "The export file path is invalid, directory: " + lcFilepath + " does not exists!";
                        loLdcommon.WriteToErrorLog("nowomenyssend_s_01", loError.StackTrace, loLdcommon.gcErrormessage, "", "", lcSqlCmd);

                        if (loLdcommon.gcConn.State == ConnectionState.Open) {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                lcSqlCmd = string.Empty;

                // These rows are not written to the file. They fill loDatatable, which later gains
                // a FILE_NAME column and is copied into tblExport, so the caller receives every
                // 'C' limit row with FILE_NAME unset plus one final row holding only the file
                // name.
                lcSqlCmd = " Select firmname,equityexchange,companyname,clientname,cons_type,portfolio_code,from_date,to_cond_date,cons_mon,collateral_type,trigger_percentage, " +
							"  call_percentage,stop_percentage,active,last_change,Userid,risklimit_type,mainid from risklimit_current where cons_type = 'C' ";
				// The adapter is stored on loLdcommon, and the finally block disposes and clears
				// whatever adapter that field holds at the end.
				loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlCmd, loLdcommon.gcConn);
                loDatatable = new DataTable();
                loLdcommon.moDataadapter.Fill(loDatatable);

				string lcBranchHO = string.Empty;
				string lcBranch = string.Empty;
				List<OracleParameter> loParameters = new List<OracleParameter>();

				// Branch filtering applies only to branch ids starting with "9", apart from
				// "99999". For any other id the query is restricted by firm alone, and lcBranchHO
				// and lcBranch stay empty.
				if (loLdcommon.gcBranchid.Substring(0, 1) == "9" && loLdcommon.gcBranchid != "99999") {
					// With gnSubho = 1 the head-office codes come from gaSubbranchho as an OR
					// list; otherwise the single gcBranchcode is bound as :hobranchcode.
					if (loLdcommon.gnSubho == 1) {
						Int32 i = 1;
						lcBranchHO = " and (";
						// Each non-empty branch code becomes one bind variable. The list closes
						// with ")" at the first empty entry or at the end of the array. Example:
						// codes A, B, "" give " and (ho_branch_code = :hobranch0 or
						// ho_branch_code = :hobranch1)".
						for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++) {
							// The first entry is always added, even when it is blank, so an array
							// starting with "" gives "ho_branch_code = :hobranch0)" bound to an
							// empty string.
							lcBranchHO += "ho_branch_code = :hobranch" + i.ToString() + "";
							loParameters.Add(new OracleParameter("hobranch" + i.ToString(), loLdcommon.gaSubbranchho[i] ?? string.Empty));

							if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1) {
								if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty) {
									lcBranchHO += " or ";
								} else {
									lcBranchHO += ")";
									break;
								}
							} else {
								lcBranchHO += ")";
							}
						}

						// A second OR list is added only when one of the seven filter flags is 1.
						// Its column comes from the first flag set in the order family, sub
						// family, dealer, current dealer, team leader, introducer. Relationship
						// manager is used only when none of those six is set, which the condition
						// guarantees means gnRelationshipfilter is 1.
						if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1) {
							i = 0;
							lcBranch += " and (";
							// The flags do not change inside the loop, so every term uses the same
							// column. The :branchN names differ from :hobranchN, so both lists can
							// share one command.
							for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++) {
								if (loLdcommon.gnFamilyfilter == 1) {
									lcBranch += "branch_code = :branch" + i.ToString() + "";
								} else if (loLdcommon.gnSubFamilyfilter == 1) {
									lcBranch += "sub_branch = :branch" + i.ToString() + "";
								} else if (loLdcommon.gnDealerfilter == 1) {
									lcBranch += "dealer_id = :branch" + i.ToString() + "";
								} else if (loLdcommon.gnCurDealerfilter == 1) {
									lcBranch += "current_dealer = :branch" + i.ToString() + "";
								} else if (loLdcommon.gnTeamleaderfilter == 1) {
									lcBranch += "team_leader = :branch" + i.ToString() + "";
								} else if (loLdcommon.gnIntroducerfilter == 1) {
									lcBranch += "introducer = :branch" + i.ToString() + "";
								} else {
									lcBranch += "relationship_manager = :branch" + i.ToString() + "";
								}
								loParameters.Add(new OracleParameter("branch" + i.ToString(), loLdcommon.gaSubbranchcode[i] ?? string.Empty));

								// The list closes the same way as the head-office list: at the
								// first blank entry or at the end of the array.
								if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1) {
									if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty) {
										lcBranch += " or ";
									} else {
										lcBranch += ")";
										break;
									}
								} else {
									lcBranch += ")";
								}
							}

						}
					} else {
						lcBranchHO = lcBranchHO + " and ho_branch_code = :hobranchcode" + "";
						loParameters.Add(new OracleParameter("hobranchcode", loLdcommon.gcBranchcode ?? string.Empty));
					}
				}

				lcSqlCmd = string.Empty;
				// One firmname parameter serves both :firmname placeholders in either query,
				// because the command binds by name.
				loParameters.Add(new OracleParameter("firmname", loLdcommon.gcFirmnumber ?? string.Empty));

				// The RMS query excludes positions matching tnUserdefined8, can drop zero
				// recoverable summaries and picks its active filter from tnOnlyActiveclients. The
				// other query excludes four user-defined values, selects finyear and always uses
				// the same active filter.
				if (tlbRMSlimit) {
                    lcSqlCmd += "select A.firmname, A.equityexchange, A.clientname, A.portfolio_code, nvl(B.user_def_int_1,0) as total_user_def_int_1, nvl(B.user_def_int_2,0) as total_user_def_int_2, ";
                    lcSqlCmd += "sum(nvl(B.tr_amount,0)) as openpositionvalue, nvl(c.total_collateral_value,0) as collateralvalue, ";
                    lcSqlCmd += "'C' as cons_type, min(A.from_date) as from_date , min(A.to_cond_date) as to_cond_date, A.cons_mon , A.collateral_type, ";
                    lcSqlCmd += "A.trigger_percentage, ";
                    lcSqlCmd += " A.call_percentage, A.stop_percentage, ";
					// With tnCashcomcombined = 0 this is abs(ceil(summary)). Otherwise margin cash
					// positions are added. For example, tr_amount 100, selling 12, cost 10 gives
					// 100*(12-11.0) = 100, so a summary of 250 yields 350. Negative tr_amount -50
					// with wac_cost 80 gives 50-80 = -30.
					if (tnCashcomcombined == 0) {
						lcSqlCmd += " abs (nvl(ceil(d.recoverable_amount),0)) as recoverable_amount ,";
					} else { /* For 1, combined cash with collateral to check for providing DP shortage */
						lcSqlCmd += " abs (nvl(ceil(d.recoverable_amount),0) + sum(case when B.margin = 1 and B.dp = 0 and nvl(B.user_def_int_4,0) = 0 and nvl(B.SETTLEMENT, 'ZZZ') = 'Cash' then " +
						" case when b.wac_cost = 0 or b.tr_amount = 0 then 0 When B.tr_amount <0 and B.tr_amount < abs(B.WAC_COST) THEN (ABS(B.TR_AMOUNT) - ABS(B.WAC_COST)) "+
						" ELSE case when b.tr_amount < 0 then  b.tr_amount * (b.selling_price - b.cost_price) else b.tr_amount * (b.selling_price - 1.1 * b.cost_price) end end else 0 end))  as recoverable_amount ,";
					}
					lcSqlCmd += " E.wef_user_def_date";
                    lcSqlCmd += ", t1.AllowOverdraw ";
                    lcSqlCmd += " from risklimit_current A ";
                    lcSqlCmd += " left outer join multi_master_tran_data M on ";
                    lcSqlCmd += " A.firmname = M.firmname and A.equityexchange = M.primary_exchange and A.clientname = M.clientname and A.portfolio_code = M.portfolio_code ";
                    lcSqlCmd += " left outer join tran_position_current B on ";
                    lcSqlCmd += " A.firmname = B.firmname and A.equityexchange = B.primary_exchange and A.clientname = B.clientname and A.portfolio_code = B.portfolio_code ";
                    lcSqlCmd += " and B.tran_status = 1 ";
                    // The value sits in the join condition, so matching position rows are dropped
                    // from B, not from A. Because the WHERE clause tests B.tran_date, however, a
                    // limit left with no position rows produces no output row.
                    lcSqlCmd = lcSqlCmd + " and nvl(B.user_def_int_8,0) <> " + tnUserdefined8.ToString();
                    lcSqlCmd += " left outer join temp_margin_current E ";
                    lcSqlCmd += " on A.firmname = E.firmname and A.equityexchange = E.primary_exchange and A.clientname = E.clientname and A.portfolio_code = E.portfolio_code ";
                    lcSqlCmd += " left outer join ";
                    // C sums the market value of SHARES collateral per firm, exchange, client and
                    // portfolio; nvl turns a missing sum into 0.
                    lcSqlCmd += " (Select firmname, primary_exchange, clientname, portfolio_code,  sum(market_value) as total_collateral_value from temp_margin_current ";
					lcSqlCmd += " where cons_type='C' and tran_type = 'SHARES' group by firmname, primary_exchange, clientname, portfolio_code) C ";
					lcSqlCmd += " on C.firmname = A.firmname and C.primary_exchange = A.equityexchange AND C.clientname = A.clientname and C.portfolio_code = A.portfolio_code ";
                    lcSqlCmd += " left outer join ";
                    // d ceils the summed recoverable amount per key. A non-zero
                    // tnIgnorezeroTransaction drops zero-amount summary rows before the grouping.
                    lcSqlCmd += " (select firmname, primary_exchange, clientname, portfolio_code, cons_type, ceil(sum(recoverable_amount)) as recoverable_amount from tran_recoverable_summary ";
					if (tnIgnorezeroTransaction == 0) {
						lcSqlCmd += " where cons_type='C' ";
					} else {
						lcSqlCmd += " where cons_type='C' and recoverable_amount <> 0";
					}
					lcSqlCmd += " group by firmname, primary_exchange, clientname, portfolio_code, cons_type) d  ";
                    lcSqlCmd += " on A.firmname = D.firmname and A.equityexchange = D.primary_exchange and A.clientname = D.clientname and A.portfolio_code = D.portfolio_code  ";
					// t1 sums AllowOverdraw over 'limitamount' options whose end date is on or
					// after the transaction date. A client with no such option gets null here,
					// which the writer treats as blank. Dates are formatted to match the
					// 'MM-dd-yyyy' mask.
					lcSqlCmd += " left outer join (select firmname,primary_exchange,clientname,portfolio_code,sum(nvl(AllowOverdraw,0)) as AllowOverdraw from riskoption where riskoption_type='limitamount' and cons_type = 'C' and end_date >= to_date('" + tdTransactiondate.ToString("MM-dd-yyyy") + "','MM-dd-yyyy') ";
					lcSqlCmd += " group by firmname,primary_exchange,clientname,portfolio_code) t1 on t1.firmname = a.firmname and t1.primary_exchange = a.equityexchange ";
					lcSqlCmd += " and t1.clientname = a.clientname and t1.portfolio_code = a.portfolio_code ";
                    lcSqlCmd += " where A.firmname = :firmname";
                    lcSqlCmd = lcSqlCmd + " and A.finyear = " + loLdcommon.gnFinancialyear.ToString() + "";
					lcSqlCmd += " and B.tran_date <= to_date('" + tdEnddate.ToString("MM-dd-yyyy") + "','MM-dd-yyyy')";
					lcSqlCmd += " and A.clientname in (select clientname from client_master where firmname = :firmname ";
					// The branch fragments go inside the client_master subquery, so their columns
					// refer to client_master.
					lcSqlCmd = lcSqlCmd + " " + lcBranchHO + "" + lcBranch + "";
					lcSqlCmd += ")";

					// With tnOnlyActiveclients = 1 the filter asks for active 0 or ''. Otherwise
					// it keeps active 1, 3 or null and, when tnIgnorezeroTransaction is 0, only
					// limits whose to_cond_date is today or later, a null date counting as today.
					if (tnOnlyActiveclients == 1) {
						lcSqlCmd += " and (A.active = 0 or A.active = '')";
					} else {
						lcSqlCmd += " and (A.active = 1 or A.active = 3 or A.active is null)";
						if (tnIgnorezeroTransaction == 0) {
							lcSqlCmd += " and nvl(A.to_cond_date, trunc(sysdate)) >= trunc(sysdate)";
						}
					}

					// An Prideren file takes only PRIDEREN limits; otherwise those limits are
					// excluded unless tnIgnoreprovider is non-zero, in which case every provider
					// is exported.
					if (tlPriderenfile) {
						lcSqlCmd += " and nvl(A.risklimit_type,' ') = 'PRIDEREN'";
					} else if (tnIgnoreprovider == 0) {
						lcSqlCmd += " and nvl(A.risklimit_type,' ') <> 'PRIDEREN'";
					}

					// Grouping by B.user_def_int_1 and _2 means one client and portfolio can give
					// several rows, one per distinct pair of those values.
					lcSqlCmd += " group by A.firmname, A.finyear, A.equityexchange, A.clientname, A.portfolio_code, nvl(B.user_def_int_1,0), nvl(B.user_def_int_2,0), A.cons_type, ";
                    lcSqlCmd += "A.cons_mon , A.collateral_type, A.trigger_percentage, A.call_percentage, A.stop_percentage, d.recoverable_amount, nvl(c.total_collateral_value,0), E.wef_user_def_date";
                    lcSqlCmd += ", t1.AllowOverdraw ";
                    lcSqlCmd += " order by A.firmname desc, A.finyear desc, A.cons_type desc, A.equityexchange desc, A.clientname desc, A.portfolio_code desc";

                } else {
                    lcSqlCmd += " select A.firmname, A.finyear, A.equityexchange, A.clientname, A.portfolio_code, nvl(B.user_def_int_1,0) as total_user_def_int_1, ";
					lcSqlCmd += " nvl(B.user_def_int_2,0) as total_user_def_int_2, sum(nvl(B.tr_amount,0)) as openpositionvalue, ";
					lcSqlCmd += " nvl(c.total_collateral_value,0) as collateralvalue, 'C' as cons_type, min(A.from_date) as from_date , ";
					lcSqlCmd += " min(A.to_cond_date) as to_cond_date, A.cons_mon , A.collateral_type, A.trigger_percentage, ";
                    lcSqlCmd += " A.call_percentage, A.stop_percentage, ";
					if (tnCashcomcombined == 0) {
						lcSqlCmd += " abs (nvl(ceil(d.recoverable_amount),0)) as recoverable_amount ,";
					} else { /* For 1, combined cash with collateral to check for providing DP shortage */
						lcSqlCmd += " abs (nvl(ceil(d.recoverable_amount),0) + sum(case when B.margin = 1 and B.dp = 0 and nvl(B.user_def_int_4,0) = 0 and nvl(B.SETTLEMENT, 'ZZZ') = 'Cash' then " +
						" case when b.wac_cost = 0 or b.tr_amount = 0 then 0 When B.tr_amount <0 and B.tr_amount < abs(B.WAC_COST) THEN (ABS(B.TR_AMOUNT) - ABS(B.WAC_COST)) " +
						" ELSE case when b.tr_amount < 0 then  b.tr_amount * (b.selling_price - b.cost_price) else b.tr_amount * (b.selling_price - 1.1 * b.cost_price) end end else 0 end))  as recoverable_amount ,";
					}
					lcSqlCmd += " E.wef_user_def_date";
                    lcSqlCmd += ", t1.AllowOverdraw ";
                    lcSqlCmd += " from risklimit_current A ";
                    lcSqlCmd += " left outer join multi_master_tran_data M on ";
                    lcSqlCmd += " A.firmname = M.firmname and A.equityexchange = M.primary_exchange and A.clientname = M.clientname and A.portfolio_code = M.portfolio_code ";
                    lcSqlCmd += " left outer join tran_position_current B on ";
                    lcSqlCmd += " A.firmname = B.firmname and A.equityexchange = B.primary_exchange and A.clientname = B.clientname and A.portfolio_code = B.portfolio_code ";
                    lcSqlCmd += " and B.tran_status = 1 ";
                    // Each value excludes matching position rows, with null read as 0. For
                    // example, tnUserdefined1 = 5 drops B rows whose user_def_int_1 is 5.
                    lcSqlCmd = lcSqlCmd + " and nvl(B.user_def_int_1,0) <> " + tnUserdefined1.ToString() + "";
                    lcSqlCmd = lcSqlCmd + " and nvl(B.user_def_int_2,0) <> " + tnUserdefined2.ToString() + "";
                    lcSqlCmd = lcSqlCmd + " and nvl(B.user_def_int_3,0) <> " + tnUserdefined3.ToString() + "";
                    lcSqlCmd = lcSqlCmd + " and nvl(B.user_def_int_4,0) <> " + tnUserdefined4.ToString() + "";
                    lcSqlCmd += " left outer join temp_margin_current E ";
                    lcSqlCmd += " on A.firmname = E.firmname and A.equityexchange = E.primary_exchange and A.clientname = E.clientname and A.portfolio_code = E.portfolio_code ";
                    lcSqlCmd += " left outer join ";
                    lcSqlCmd += " (Select firmname, cons_type, primary_exchange, clientname, portfolio_code, sum(market_value) as total_collateral_value from temp_margin_current ";
					lcSqlCmd += " where cons_type='C' and tran_type = 'SHARES' group by firmname, cons_type, primary_exchange, clientname, portfolio_code) C ";
					lcSqlCmd += " on C.firmname = A.firmname and C.primary_exchange = A.equityexchange AND C.clientname = A.clientname and C.portfolio_code = A.portfolio_code ";
                    lcSqlCmd += " left outer join ";
                    lcSqlCmd += " (select firmname, primary_exchange, clientname, portfolio_code, cons_type, ceil(sum(recoverable_amount)) as recoverable_amount from tran_recoverable_summary ";
					// Unlike the RMS query, zero recoverable summaries are kept here.
					lcSqlCmd += " where cons_type='C' ";
					lcSqlCmd += " group by firmname, primary_exchange, clientname, portfolio_code, cons_type) d  ";
                    lcSqlCmd += " on A.firmname = D.firmname and A.equityexchange = D.primary_exchange and A.clientname = D.clientname and A.portfolio_code = D.portfolio_code  ";
                    lcSqlCmd += " left outer join (select firmname,primary_exchange,clientname,portfolio_code,sum(nvl(AllowOverdraw,0)) as AllowOverdraw from riskoption where riskoption_type='limitamount' and cons_type = 'C' ";
					lcSqlCmd += " and end_date >= to_date('" + tdTransactiondate.ToString("MM-dd-yyyy") + "','MM-dd-yyyy') ";
					lcSqlCmd += " group by firmname,primary_exchange,clientname,portfolio_code) t1 on t1.firmname = a.firmname and t1.primary_exchange = a.equityexchange ";
					lcSqlCmd += " and t1.clientname = a.clientname and t1.portfolio_code = a.portfolio_code ";
                    lcSqlCmd += " where A.firmname = :firmname";
					lcSqlCmd += " and A.clientname in (select clientname from client_master where firmname = :firmname ";
					lcSqlCmd = lcSqlCmd + " " + lcBranchHO + "" + lcBranch + "";
					lcSqlCmd += ")";
                    lcSqlCmd = lcSqlCmd + " and A.finyear = " + loLdcommon.gnFinancialyear.ToString() + "";
					lcSqlCmd += " and B.tran_date <= to_date('" + tdEnddate.ToString("MM-dd-yyyy") + "','MM-dd-yyyy')";
					// This query uses a fixed active filter and does not check to_cond_date.
					lcSqlCmd += " and (A.active = 1 or A.active = 3 or A.active is null)";

					if (tlPriderenfile) {
						lcSqlCmd += " and nvl(A.risklimit_type,' ') = 'PRIDEREN'";
					} else if (tnIgnoreprovider == 0) {
						lcSqlCmd += " and nvl(A.risklimit_type,' ') <> 'PRIDEREN'";
					}

					lcSqlCmd += " group by A.firmname, A.finyear, A.equityexchange, A.clientname, A.portfolio_code, nvl(B.user_def_int_1,0), nvl(B.user_def_int_2,0), A.cons_type, ";
                    lcSqlCmd += " A.cons_mon, A.collateral_type, A.trigger_percentage, A.call_percentage, A.stop_percentage, d.recoverable_amount, ";
                    lcSqlCmd += " nvl(c.total_collateral_value,0), E.wef_user_def_date";
                    lcSqlCmd += ", t1.AllowOverdraw ";
                    lcSqlCmd += " order by A.firmname desc, A.finyear desc, A.cons_type desc, A.equityexchange desc, A.clientname desc, A.portfolio_code desc";
                }

                OracleCommand loCommand = new OracleCommand(lcSqlCmd, loLdcommon.gcConn);
                // BindByName makes ODP.NET match parameters to placeholders by name instead of by
                // position, which both the repeated :firmname and the variable-length branch lists
                // rely on.
                loCommand.BindByName = true;
                foreach (OracleParameter loParameter in loParameters) {
                    loCommand.Parameters.Add(loParameter);
                }

                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                DataTable loExportdata = new DataTable();
				loLdcommon.moDataadapter.Fill(loExportdata);

                // With no rows, no file is created. The method closes the connection and returns
                // null, leaving the message for the caller.
                if (loExportdata.Rows.Count == 0) {

                    loLdcommon.gcErrormessage = "No data found to export up to date: " + tdTransactiondate.ToString("MM-dd-yyyy");

                    if (loLdcommon.gcConn.State == ConnectionState.Open) {
                        loLdcommon.gcConn.Close();
                    }

                    if (loDatatable != null) {
                        loDatatable.Dispose();
                    }
                    loDatatable = null;

                    if (tblExport != null) {
                        tblExport.Dispose();
                    }
                    tblExport = null;


                    if (loExportdata != null) {
                        loExportdata.Dispose();
                    }
                    loExportdata = null;

                    return null;
                }

                lcFilename = string.Empty;
                // lcFilepath ends with a separator (GetTempPath already ends with one).
                lcFilename = lcFilepath + "RiskLimit_" + tdTransactiondate.ToString("yyyyMMdd") + ".csv";

                // StreamWriter(path) creates or overwrites the file, so a second run for the same
                // transaction date replaces the earlier file.
                loWriter = new StreamWriter(lcFilename);

                // The file starts with a single header line, "No", before the data lines.
                loWriter.WriteLine("No");

                // loDatatable comes from the risklimit_current query, whose select list has no
                // FILE_NAME column, so the column is added here for the file-name row.
                loDatatable.Columns.Add("FILE_NAME");
                DataRow dr = loDatatable.NewRow();
                dr["FILE_NAME"] = lcFilename;
                loDatatable.Rows.Add(dr);

                // lnTotalrows and lnDatarow both end equal to the row count, because lnDatarow
                // also counts RMS rows that are skipped.
                lnTotalrows = loExportdata.Rows.Count;
                lnDatarow = 0;
                lnCount = 0;

                bool llResultwrite = true;


				for (int i = 0; i <= loExportdata.Rows.Count - 1; i++) {
					// Non-RMS lines have seven fields: cons_type, client, an empty field, the
					// negated open position, the recoverable amount (only when
					// tnUnrecoamountinadhoc is 1), the exchange, and the negated recoverable
					// amount (otherwise). For example, 1500 and 200 with the flag at 0 give
					// "C,client,,-1500,,exch,-200".
					if (!tlbRMSlimit) {
						loWriter.WriteLine(Convert.ToString(loExportdata.Rows[i]["cons_type"]).Trim() + ","
							+ (Convert.ToString(loExportdata.Rows[i]["clientname"]).Trim() != "" ? Convert.ToString(loExportdata.Rows[i]["clientname"]).Trim() : "") + ","
							+ (Convert.ToString(loExportdata.Rows[i]["clientname"]).Trim() == "" ? Convert.ToString(loExportdata.Rows[i]["clientname"]).Trim() : "") + ","
							+ Convert.ToString(Convert.ToDouble(loExportdata.Rows[i]["openpositionvalue"]) * -1) + ","
							+ (tnUnrecoamountinadhoc == 1 ? Convert.ToDouble(loExportdata.Rows[i]["recoverable_amount"]).ToString() : "") + ","
							+ Convert.ToString(loExportdata.Rows[i]["equityexchange"]).Trim() + ","
							+ (tnUnrecoamountinadhoc == 1 ? "" : Convert.ToString(Convert.ToDouble(loExportdata.Rows[i]["recoverable_amount"]) * -1)));
					} else {
						// Convert.ToString turns DBNull into "", so an ADHOC row with a null
						// exchange is skipped entirely; rows of every other collateral type always
						// pass.
						if ((Convert.ToString(loExportdata.Rows[i]["collateral_type"]).Trim() == "ADHOC" && Convert.ToString(loExportdata.Rows[i]["equityexchange"]) != "")
							|| Convert.ToString(loExportdata.Rows[i]["collateral_type"]).Trim() != "ADHOC") { 
							string lcFirstfield = string.Empty;
							// An ADHOC row is dropped when it has no AllowOverdraw and both
							// amounts are zero. Otherwise its first field joins cons_type and
							// exchange with no separator, so "C" and "X" give "CX".
							if (Convert.ToString(loExportdata.Rows[i]["collateral_type"]).Trim() == "ADHOC") {
								llResultwrite = true;
								if (string.IsNullOrWhiteSpace(loExportdata.Rows[i]["AllowOverdraw"].ToString().Trim())) {
									if (Convert.ToDouble(loExportdata.Rows[i]["recoverable_amount"]) == 0 && Convert.ToDouble(loExportdata.Rows[i]["openpositionvalue"]) == 0) {
										llResultwrite = false;
									}
								}
								if (llResultwrite) {
									lcFirstfield = Convert.ToString(loExportdata.Rows[i]["cons_type"]).Trim()
										+ Convert.ToString(loExportdata.Rows[i]["equityexchange"]);
								}
							} else {
								lcFirstfield = Convert.ToString(loExportdata.Rows[i]["cons_type"]).Trim();
								llResultwrite = true;
							}

							if (llResultwrite) {
                                // RMS lines have seven fields: first field, client, empty, negated
                                // open position, empty, AllowOverdraw, negated recoverable amount.
                                // For example, 1500, 300 and 200 give "C,client,,-1500,,300,-200".
                                loWriter.WriteLine(lcFirstfield
									+ ","
									+ (Convert.ToString(loExportdata.Rows[i]["clientname"]).Trim() != "" ? Convert.ToString(loExportdata.Rows[i]["clientname"]).Trim() : "")
									+ ","
									+ (Convert.ToString(loExportdata.Rows[i]["clientname"]).Trim() == "" ? Convert.ToString(loExportdata.Rows[i]["clientname"]).Trim() : "")
									+ ","
									+ ((Convert.ToString(loExportdata.Rows[i]["collateral_type"]) == "ADHOC" && Convert.ToString(loExportdata.Rows[i]["equityexchange"]) == "") ? "" : Convert.ToString(Convert.ToDouble(loExportdata.Rows[i]["openpositionvalue"]) * -1))
									+ ",,"
									+ Convert.ToString(loExportdata.Rows[i]["AllowOverdraw"]).Trim()
									+ ","
									+ ((Convert.ToString(loExportdata.Rows[i]["collateral_type"]) == "ADHOC" && Convert.ToString(loExportdata.Rows[i]["equityexchange"]) == "") ? "" : Convert.ToString(Convert.ToDouble(loExportdata.Rows[i]["recoverable_amount"]) * -1)));
                            }
						}
					}
					lnCount = (lnCount + 1);
					lnDatarow = (lnDatarow + 1);
				}

                // The writer is closed before FileInfo reads the length, so the recorded size
                // includes all buffered lines.
                if (loWriter != null) {
                    loWriter.Close();
                }

                if (loWriter != null) {
                    loWriter.Dispose();
                }
                loWriter = null;

                if (tlPriderenfile) {
                    // Records the export with the current time, status "Y", the file name, total
                    // and data row counts, the file size and its last write time.
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Y", lcFilename.Trim() + @"", "", "", 0, lnTotalrows, lnDatarow, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);
                } else {
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "Y", lcFilename.Trim() + @"", "", "", 0, lnTotalrows, lnDatarow, new FileInfo(lcFilename).Length, File.GetLastWriteTime(lcFilename), 0, 0);
                }

                // The caller receives a copy so that loDatatable can be disposed below without
                // affecting the out table; tblExport holds the file-name row added above.
                tblExport = loDatatable.Copy();

                // The success message carries the count with no separator, so 12 rows give "Total
                // rows exported12".
                loLdcommon.gcErrormessage = "Total rows exported" + loExportdata.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open) {
                    loLdcommon.gcConn.Close();
                }

                if (loDatatable != null) {
                    loDatatable.Dispose();
                }
                loDatatable = null;
                dr = null;

                // The returned table is not disposed here; the caller owns it.
                return loExportdata;
            } catch (Exception loError) {

                // lnErrorline stays 0 when the stack trace has no ":line" entry, or only has one
                // at its very start.
                int lnErrorline = 0;
                // The digits after the first ":line " of the stack trace give the line number
                // for the message.
                if (Regex.IsMatch(loError.StackTrace, @":line (\d+)")) {
                    if (Regex.Match(loError.StackTrace, @":line (\d+)").Index > 0) {
                        lnErrorline = Convert.ToInt32(Regex.Match(loError.StackTrace, @":line (\d+)").Groups[1].Value);
                    }
                }

                loLdcommon.gcErrormessage = "Error occurred in class nowomensys." + loError.Message + Environment.NewLine +
                    "Method: " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", # Line: " + lnErrorline.ToString();
				// The log receives the method name, trace, message, firm, user and whatever SQL
				// text had been built before the failure.
				loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlCmd);

                if (loLdcommon.gcConn.State == ConnectionState.Open) {
                    loLdcommon.gcConn.Close();
                }

                // A writer opened before the failure is closed, releasing the file handle; the
                // partly written file stays on disk.
                if (loWriter != null) {
                    loWriter.Close();
                }
                if (loWriter != null) {
                    loWriter.Dispose();
                }
                loWriter = null;

                return null;
            } finally {

                // This finally runs after every return path, including the early validation
                // returns, where moDataadapter is still null.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                // The connection object is disposed and cleared on every path, including success,
                // so loLdcommon needs a new open connection before this method is called again.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
