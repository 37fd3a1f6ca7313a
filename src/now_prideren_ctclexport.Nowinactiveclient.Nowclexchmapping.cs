/*
 * Two export routines read client rows from Oracle over the open connection held by loLdcommon and
 * write them to comma-separated text files. Each one checks the connection and the process
 * bitness, picks the target directory (tcFilepath or the temp path) and builds the SELECT text
 * with optional firm and date filters, plus a client filter in the mapping export. It then fills a
 * DataTable through loLdcommon.moDataadapter, writes the rows, records each file with
 * setUserImportFilesstat and returns the table, with the file path in an out parameter. Status and
 * error text come back in loLdcommon.gcErrormessage. Once the try block is entered, the finally
 * block disposes and nulls both the adapter and gcConn, so the caller must supply a fresh open
 * connection before the next call.
 */
using System;
using System.IO;
using System.Data;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;

namespace zalvolin
{
    public partial class now_prideren_ctclexport : BLL.BllDisposable
    {

        /// <summary>
        /// Exports Active and inactive client export file for the company - Create vbci file if option is for Prideren
        /// </summary>
        public DataTable Nowinactiveclient(Ldcommon.ldclasslibrary loLdcommon, string tcFilepath, int tnIgnorefirm,
                                                       int tnEntiredate, DateTime tdStartdate, DateTime tdEnddate, bool tlPriderenfile,  
                                                       out string tcActivefile,   out string tcInactiveclient) 
        {
            StreamWriter Activefile, InactiveFile;
            string lcSqlstmt, lcDirectory, lcActivefile;
            DataTable loNowinactive;

            string lcInactivefile;

            int lnInactiveclientcount;

            int lnrecords;

            int lnActiveclientcount;

            // Check the database connection
            if (!loLdcommon.gcConn.State.Equals(ConnectionState.Open))
            {
                // This return comes before the try block, so the finally cleanup does not run:
                // gcConn is left as it is and is not disposed. C# requires both out parameters to
                // be assigned on every return path, which is why each exit sets them.
                loLdcommon.gcErrormessage = "No valid connection established.";
                tcActivefile = null;
                tcInactiveclient = null;
                return null;
            }

            // The check refuses only a 32-bit process on a 64-bit OS. On a 32-bit OS it passes. It
            // closes the connection but, being outside the try, does not dispose it.
            if (System.Environment.Is64BitOperatingSystem)
            {
                if (!System.Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Cannot use .NET 64 bit DLL from a 32 bit application.";
                    if (loLdcommon.gcConn.State.Equals(ConnectionState.Open))
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tcActivefile = null;
                    tcInactiveclient = null;
                    return null;
                }
            }

            // The writers start as null so the catch block can tell which of them were opened
            // before a failure and close only those.
            Activefile = null;
            InactiveFile = null;
            // The SQL text starts empty so the error log receives an empty statement when a
            // failure happens before the query is built.
            lcSqlstmt = string.Empty;

            try
            {
                // An empty or all-blank path falls back to the system temp directory. A null path
                // throws at Trim and ends in the catch block below, which returns null.
                if (tcFilepath.Trim().Equals(""))
                {
                    lcDirectory = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcDirectory = tcFilepath.Trim();
                }

                // Create the directory if it doesn't exist
                if (!System.IO.Directory.Exists(lcDirectory))
                {
                    // A failure to create the directory has its own message and return. This
                    // return is inside the outer try, so the finally block still disposes the
                    // adapter and the connection.
                    try
                    {
                        System.IO.Directory.CreateDirectory(lcDirectory);
                    }
                    catch (Exception loError)
                    {
                        string lcLinerror = string.Empty;
                        
                        if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, "line [0-9][0-9]*"))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(loError.StackTrace, "line [0-9][0-9]*").Index > 0)
                            {
                                lcLinerror = loError.StackTrace
                                        .Substring(loError.StackTrace.IndexOf(":" +
                                        " line", 0) + 6);
                            }
                        }

                        loLdcommon.gcErrormessage = "Error occurred while create the directory " + lcDirectory + ", file(s) cannot be created.";
                        // This entry is logged with empty firm and user values, unlike the general
                        // catch block, which passes gcFirmnumber and gcUserid.
                        loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage,
                            "", "", lcSqlstmt);
                        if (loLdcommon.gcConn.State.Equals(ConnectionState.Open))
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcActivefile = null;
                        tcInactiveclient = null;
                        return null;
                    }
                }

                lcActivefile = string.Empty;
                lcInactivefile = string.Empty;
                // The names are the directory, a backslash, a prefix, the trimmed user id and an
                // 18-digit stamp in yyyyMMddHHmmssffff form, down to ten-thousandths of a second.
                // DateTime.Now is read separately for each name, so the two stamps can differ.
                if (tlPriderenfile)
                {
                    lcActivefile = lcDirectory + "\\ACTIVE_" + loLdcommon.gcUserid.Trim() + "_" +
                              System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".txt";
                    lcInactivefile = lcDirectory + "\\vbci" + loLdcommon.gcUserid.Trim() + "_" +
                              System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".txt";
                }
                else
                {
                    lcActivefile = lcDirectory + "\\nowactive_" + loLdcommon.gcUserid.Trim() + "_" +
                              System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".txt";
                    lcInactivefile = lcDirectory + "\\nowact" + loLdcommon.gcUserid.Trim() + "_" +
                              System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".txt";
                }
                                          
                loNowinactive = new DataTable();

                lcSqlstmt = "";

                // The query returns the client info, the email with null mapped to an empty
                // string, and the action flag. Email_address stays in the returned table but is
                // not written to either file.
                lcSqlstmt = lcSqlstmt + "select distinct zalvolin_active_inactive_client.Ldclient_info,";
                lcSqlstmt = lcSqlstmt + "decode(zalvolin_active_inactive_client.Email,null,'', zalvolin_active_inactive_client.Email ) Email_address, ";
                lcSqlstmt = lcSqlstmt + "zalvolin_active_inactive_client.Expoperactionflg ";
                lcSqlstmt = lcSqlstmt + "from zalvolin_active_inactive_client ";

                // The dates are put into the SQL as MM-dd-yyyy text and parsed back with the
                // matching Oracle mask. The two formats have to change together. Updatedate is
                // compared by its day, so the range covers the whole start day through the whole
                // end day. When tnEntiredate is 1 the date filter is left out.
                lcSqlstmt = lcSqlstmt + "where 1 = 1 ";
                // Any value other than 0, not only 1, leaves the date filter out.
                if (tnEntiredate.Equals(0))
                {
                    lcSqlstmt = lcSqlstmt + "and trunc(Updatedate) between " + "to_date('" + tdStartdate.ToString("MM-dd-yyyy") + "','mm-dd-yyyy')";
                    lcSqlstmt = lcSqlstmt + " and " + "to_date('" + tdEnddate.ToString("MM-dd-yyyy") + "','mm-dd-yyyy')   ";
                }

                // With 0 the rows are limited to the current firm through the :firmnumber bind
                // variable. Any other value exports every firm.
                if (tnIgnorefirm.Equals(0))
                {
                    lcSqlstmt = lcSqlstmt + "and zalvolin_active_inactive_client.Firmnumber = :firmnumber ";
                }

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstmt, loLdcommon.gcConn);
                if (tnIgnorefirm.Equals(0))
                {
                    // The parameter is added only when the placeholder was appended, so this
                    // condition must match the one that builds the WHERE text. With a single
                    // placeholder, binding by position (BindByName is not set here) lines it up
                    // correctly.
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                }
                // Fill runs on the connection that is already open. The returned count is replaced
                // just below by Rows.Count of the fresh table, which gives the same number.
                lnrecords = loLdcommon.moDataadapter.Fill(loNowinactive);

                // The writers are created only after the query succeeds, so a failing query leaves
                // no files behind. StreamWriter(path) creates the file, or overwrites it if it
                // exists.
                Activefile = new StreamWriter(lcActivefile);
                InactiveFile = new StreamWriter(lcInactivefile);
                lnrecords = loNowinactive.Rows.Count;

                lnActiveclientcount = 0;
                lnInactiveclientcount = 0;

                for (int i = 0; i <= loNowinactive.Rows.Count - 1; i++)
                {
                    // The comparison is exact and case-sensitive after trimming, so only "ACTIVE"
                    // goes to the active file. Any other flag goes to the inactive file, including
                    // a null, which Convert.ToString turns into an empty string.
                    if ((System.Convert.ToString(loNowinactive.Rows[i]["Expoperactionflg"]).Trim()).Equals("ACTIVE"))
                    {
                        // Oracle returns the unquoted alias in upper case, so the column is
                        // reached as LDCLIENT_INFO.
                        Activefile.WriteLine(System.Convert.ToString(loNowinactive.Rows[i]["LDCLIENT_INFO"]).Trim());
                        lnActiveclientcount++;
                    }
                    else
                    {
                        // Each inactive line holds the client value twice. For example, client
                        // C100 is written as C100,C100.
                        InactiveFile.WriteLine(System.Convert.ToString(loNowinactive.Rows[i]["LDCLIENT_INFO"]).Trim()+","+System.Convert.ToString(loNowinactive.Rows[i]["LDCLIENT_INFO"]).Trim());
                        lnInactiveclientcount++;
                    }
                }

                // Close the stream
                if (Activefile != null)
                {
                    // The writers are closed before the stats calls below, so the data is flushed
                    // and FileInfo.Length and the last write time describe the finished files.
                    Activefile.Close();
                }
                if (InactiveFile != null)
                {
                    InactiveFile.Close();
                }

                tcActivefile = lcActivefile;

                if (tlPriderenfile)
                {
                    // The total row count and the count written to this file are passed
                    // separately, together with the file size and write time. The type tag is
                    // ACTIVE in this mode and EXCEL in the general mode.
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "ACTIVE", 
                        lcActivefile.Trim(), "", "", 
                        0, lnrecords, lnActiveclientcount, new FileInfo(lcActivefile).Length, System.IO.File.GetLastWriteTime(lcActivefile),
                        0, 0);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "EXCEL", 
                        lcActivefile.Trim(), "", "", 
                        0, lnrecords, lnActiveclientcount, new FileInfo(lcActivefile).Length, System.IO.File.GetLastWriteTime(lcActivefile),
                        0, 0);
                }

                tcInactiveclient = lcInactivefile;
                // The inactive file is recorded under the OMNENOWACT tag in both modes, with the
                // count of inactive lines written.
                if (tlPriderenfile)
                {
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "OMNENOWACT",
                        lcInactivefile.Trim(), "", "", 
                        0, lnrecords, lnInactiveclientcount, new FileInfo(lcInactivefile).Length, 
                        System.IO.File.GetLastWriteTime(lcInactivefile),
                        0, 0);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "OMNENOWACT",
                        lcInactivefile.Trim(), "", "", 
                        0, lnrecords, lnInactiveclientcount, new FileInfo(lcInactivefile).Length, 
                        System.IO.File.GetLastWriteTime(lcInactivefile),
                        0, 0);
                }
                
                // gcErrormessage also carries the success text. For example, 25 fetched rows give
                // "No. of records exported: 25".
                loLdcommon.gcErrormessage = "No. of records exported: " + loNowinactive.Rows.Count.ToString();

                // The connection is closed here on success. The finally block then disposes it and
                // clears it from loLdcommon.
                if (loLdcommon.gcConn.State.Equals(ConnectionState.Open))
                {
                    loLdcommon.gcConn.Close();
                }

                lcSqlstmt = null;
                // The writers were already closed above, and calling Dispose after Close on a
                // StreamWriter has no further effect.
                if (Activefile != null)
                    Activefile.Dispose();
                if (InactiveFile != null) 
                    InactiveFile.Dispose();

                InactiveFile = null;
                Activefile = null;
                return loNowinactive;
            }
            catch (Exception loError)
            {
                int lnLinenum = 0;

                // This pulls the line number out of the stack trace when it is there. If there is
                // no "line" text, or the match sits at index 0, the number stays 0.
                // Only the digits of the first match are converted, so further frames after it
                // do no harm.
                if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, "line [0-9][0-9]*"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loError.StackTrace, "line [0-9][0-9]*").Index > 0)
                    {
                        lnLinenum = System.Convert.ToInt32(System.Text.RegularExpressions.Regex
                                .Match(loError.StackTrace, "line [0-9][0-9]*").Value
                                .Substring(5));
                    }
                }

                loLdcommon.gcErrormessage = "Error occurred while export information, " + loError.Message + Environment.NewLine +
                    "Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Line Number: " + lnLinenum.ToString();
                // The log entry gets the current firm, the user and the SQL text built so far,
                // which may be empty or only partly built.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage,
                    loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlstmt);

                if (loLdcommon.gcConn.State.Equals(ConnectionState.Open))
                {
                    loLdcommon.gcConn.Close();
                }

                // Any file already created stays on disk with whatever was written before the
                // failure. Both out parameters are set to null, so the caller gets no path to it.
                if (Activefile != null) Activefile.Close();
                if (InactiveFile != null) InactiveFile.Close();

                if (Activefile != null) Activefile.Dispose();
                if (InactiveFile != null) InactiveFile.Dispose();

                Activefile = null;
                InactiveFile = null;

                tcActivefile = null;
                tcInactiveclient = null;

                return null;
            }
            finally
            {
                // This runs on every path, including the early returns inside the try. If an
                // exception is thrown before the adapter is assigned, moDataadapter still holds
                // whatever the previous call left there, which may be null, so it is disposed only
                // when it is set.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // gcConn is disposed and set to null on every path through the try. The next call
                // would throw at the State check unless the caller assigns a new open connection
                // first.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Exports the client exchange mapping file for the company
        /// </summary>
        /// <param name="tnIgnorefirm"></param> 0-exports only the current firm 1-exports all firms
        /// <param name="tnEniteClient"></param>   0-selected client 1-for entire client
        /// <param name="tcClientcode"></param>    if tnEniteClient=0 client code
        /// <param name="tnActiveclient"></param>  0- active client 1-inactive client
        /// <param name="tnEntiredate"></param>    0-date range 1-entire date 
        /// <param name="tdStartdate"></param> if tnEntiredate=0 start date to be entered
        /// <param name="tdEnddate"></param>   if tnEntiredate=0 end date to be entered
        /// <param name="tnUserdefined"></param>   field value select for Prideren provider code omniappcode = 1 omnigroup=2 clientfield=3 udffield=4
        /// <param name="tlPriderenfile"></param>   Prideren file=true General export file = false
        /// <param name="tcNowclexchmapp"></param> client exchange file 
        public DataTable Nowclexchmapping(Ldcommon.ldclasslibrary loLdcommon, string tcFilepath, int tnIgnorefirm, int tnEniteClient,
                                                          string tcClientcode, int tnActiveclient,int tnEntiredate,
                                                          DateTime tdStartdate, DateTime tdEnddate, int tnUserdefined, 
                                                          bool tlPriderenfile,
                                                          out string tcNowclexchmapp,
                                                          int tnIgnoreprovider) 
        {
            StreamWriter swForExport;            
            string lcSqlstmt, lcDirectory, lcFilename;
            DataTable loNowclexchmapping;

            int lnClientcount;

            int lnrecords;

            // Check the database connection
            if (!loLdcommon.gcConn.State.Equals(ConnectionState.Open))
            {
                // As in Nowinactiveclient, this return and the two checks below it run before the
                // try, so the connection is not disposed on these paths.
                loLdcommon.gcErrormessage = "No valid connection established.";
                tcNowclexchmapp = null;
                return null;
            }

            if (System.Environment.Is64BitOperatingSystem)
            {
                if (!System.Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Cannot use .NET 64 bit DLL from a 32 bit application.";
                    if (loLdcommon.gcConn.State.Equals(ConnectionState.Open))
                    {
                        loLdcommon.gcConn.Close();
                    }
                    tcNowclexchmapp = null;
                    return null;
                }
            }

            // tnUserdefined 0 stops the export before any file is created. The values 1 to 4
            // choose the field for the VALUE column that the Prideren layout writes.
            if (tnUserdefined.Equals(0))
            {
                // This check runs in both modes, so the general export also needs a non-zero
                // tnUserdefined even though it never uses the value.
                loLdcommon.gcErrormessage = "Prideren provider field(s) are not defined, please go to the provider and enter the information and setup appcode and groupcode in Prideren provider code.";
                tcNowclexchmapp = null;
                return null;
            }
                        

            // The writer starts as null so the catch block can close it only if it was opened.
            swForExport = null;
            lcSqlstmt = string.Empty;

            try
            {
                if (tcFilepath.Trim().Equals(""))
                {
                    lcDirectory = System.IO.Path.GetTempPath();
                }
                else
                {
                    lcDirectory = tcFilepath.Trim();
                }

                // Create the directory if it doesn't exist
                if (!System.IO.Directory.Exists(lcDirectory))
                {
                    // A failure to create the directory returns from inside the outer try, so the
                    // finally block still disposes the adapter and the connection.
                    try
                    {
                        System.IO.Directory.CreateDirectory(lcDirectory);
                    }
                    catch (Exception loError)
                    {
                        string lcLinerror = string.Empty;
                       
                        if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, "line [0-9][0-9]*"))
                        {
                            if (System.Text.RegularExpressions.Regex.Match(loError.StackTrace, "line [0-9][0-9]*").Index > 0)
                            {
                                lcLinerror = loError.StackTrace
                                        .Substring(loError.StackTrace.IndexOf(":" +
                                        " line", 0) + 6);
                            }
                        }

                        loLdcommon.gcErrormessage = "Error occurred while create the directory " + lcDirectory + ", file(s) cannot be created.";
                        loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage,
                            "", "", lcSqlstmt);
                        if (loLdcommon.gcConn.State.Equals(ConnectionState.Open))
                        {
                            loLdcommon.gcConn.Close();
                        }
                        tcNowclexchmapp = null;
                        return null;
                    }
                }

                lcFilename = string.Empty;
                // The file name is built in the same way as in Nowinactiveclient: directory,
                // backslash, prefix, trimmed user id and an 18-digit time stamp.
                if (tlPriderenfile)
                {
                    lcFilename = lcDirectory + "\\CLEXCH_" + loLdcommon.gcUserid.Trim() + "_" +
                              System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".txt";
                }
                else
                {
                    lcFilename = lcDirectory + "\\nowclexch_" + loLdcommon.gcUserid.Trim() + "_" +
                              System.DateTime.Now.ToString("yyyyMMddHHmmssffff") + ".txt";
                }
                                          
                loNowclexchmapping = new DataTable();

                lcSqlstmt = "";
                lcSqlstmt = lcSqlstmt + "select DISTINCT ";
                lcSqlstmt = lcSqlstmt + "zalvolin_clexchmapping.Firmnumber,";//1
                lcSqlstmt = lcSqlstmt + "zalvolin_clexchmapping.Ldclientcode LDCLIENT_INFO,";//2
                lcSqlstmt = lcSqlstmt + "decode(zalvolin_clexchmapping.Exchangecode,null,'" + "" + "', ";
                // Commas inside Exchangecode become $ in the returned table. For example, A,B
                // becomes A$B.
                lcSqlstmt = lcSqlstmt + "replace(zalvolin_clexchmapping.Exchangecode,',','$')) EXCHANGECODE, ";//3
                lcSqlstmt = lcSqlstmt + "decode(zalvolin_clexchmapping.Providercode,null,'" + "" + "', ";
                lcSqlstmt = lcSqlstmt + "zalvolin_clexchmapping.Providercode) PROVIDERCODE, ";//4
                // Userdefined has no trailing comma because the Prideren columns added below start
                // with their own comma, and the FROM clause follows directly in the general mode.
                lcSqlstmt = lcSqlstmt + "zalvolin_clexchmapping.Userdefined ";//5
                if(tlPriderenfile)
                {
                    // tnUserdefined is written into the SQL as a literal. The value 1 selects
                    // appcode, 2 selects groupcode, 3 selects the client code, and 4 or any other
                    // value selects Userdefined. For example, 2 makes VALUE the row's groupcode.
                    lcSqlstmt = lcSqlstmt + ", decode(" + tnUserdefined.ToString() + ",1,ukkid2.appcode,2,ukkid2.groupcode,3,zalvolin_clexchmapping.Ldclientcode,zalvolin_clexchmapping.Userdefined) VALUE, ";
                    // A null appcode becomes RTL, an appcode of exactly PRO is replaced to give
                    // RTL, and any other value is kept.
                    lcSqlstmt = lcSqlstmt + "decode(ukkid2.appcode,null,'RTL','PRO', replace( ukkid2.appcode, 'PRO', 'RTL'), ukkid2.appcode) AS APPCODE ,";//6
                    lcSqlstmt = lcSqlstmt + "decode(ukkid2.groupcode,null,'',ukkid2.groupcode) GROUPCODE  ";//7
                }
                lcSqlstmt = lcSqlstmt + "from zalvolin_clexchmapping ";

                if (tlPriderenfile)
                {
                    // This inner join drops mapping rows whose Userdefined value has no matching
                    // ukkid2.fieldflow.
                    lcSqlstmt = lcSqlstmt + "JOIN ukkid2 ";
                    lcSqlstmt = lcSqlstmt + "ON zalvolin_clexchmapping.Userdefined = ukkid2.fieldflow ";
                }

                // Rows without a client code are always left out, because each output line needs
                // the client value.
                lcSqlstmt = lcSqlstmt + "where zalvolin_clexchmapping.Ldclientcode is not  null ";   

                // In Prideren mode the provider-code filter is skipped whatever tnIgnoreprovider
                // says. Outside that mode, a value of 0 requires a provider code.
                if (tlPriderenfile)
                {
                    lcSqlstmt = lcSqlstmt + "and ukkid2.fieldflow is not null ";
                }
                else if (tnIgnoreprovider == 0)
                {
                    lcSqlstmt = lcSqlstmt + "and zalvolin_clexchmapping.Providercode is not null ";
                }

                // With 0 the rows are limited to the current firm. Any other value exports every
                // firm.
                if (tnIgnorefirm.Equals(0))
                {
                    lcSqlstmt = lcSqlstmt + "and zalvolin_clexchmapping.Firmnumber = :firmnumber ";
                }

                // With 0 only the client given in tcClientcode is exported, through the
                // :clientcode bind variable. Any other value exports every client.
                if (tnEniteClient.Equals(0))
                {
                    lcSqlstmt = lcSqlstmt + "and Eclientcode = :clientcode ";
                }

                // When tnEntiredate is 1 the date filter is left out. Updatedate is compared by
                // its day, so the whole end day is in the range.
                if (tnEntiredate.Equals(0))
                {
                    // Any tnEntiredate other than 0 leaves this range out. When it is 0, the dates
                    // go into the SQL as MM-dd-yyyy text, parsed with the matching Oracle mask.
                    lcSqlstmt = lcSqlstmt + "and trunc(Updatedate) between " + "to_date('" + tdStartdate.ToString("MM-dd-yyyy") + "','mm-dd-yyyy')";
                    lcSqlstmt = lcSqlstmt + " and " + "to_date('" + tdEnddate.ToString("MM-dd-yyyy") + "','mm-dd-yyyy')   ";
                }

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstmt, loLdcommon.gcConn);
                // Binding by name pairs each added parameter with the placeholder of the same
                // name, so the names used below must match :firmnumber and :clientcode.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // Each parameter is added under the same condition that appended its placeholder,
                // so no bind variable is left unbound and no extra one is supplied.
                if (tnIgnorefirm.Equals(0))
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                }
                if (tnEniteClient.Equals(0))
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add("clientcode", tcClientcode);
                }
                lnrecords = loLdcommon.moDataadapter.Fill(loNowclexchmapping);

                swForExport = new StreamWriter(lcFilename);
                // lnClientcount holds the rows fetched and lnrecords is reset to count the lines
                // written. With one line per row, the two end up equal.
                lnClientcount = loNowclexchmapping.Rows.Count;
                lnrecords = 0;

                for (int i = 0; i <= loNowclexchmapping.Rows.Count - 1; i++)
                {
                    // For example, a row with VALUE G1 and client C100 is written as G1,C100 in
                    // the Prideren layout, and as C100,C100 in the general layout.
                    if (tlPriderenfile)
                    {
                        // In the Prideren layout each line reads VALUE,client. In the general
                        // layout the client value is written twice, as VALUE is not selected in
                        // that mode.
                        swForExport.WriteLine(System.Convert.ToString(loNowclexchmapping.Rows[i]["VALUE"]).Trim() + "," 
                            + System.Convert.ToString(loNowclexchmapping.Rows[i]["LDCLIENT_INFO"]).Trim());
                    }
                    else 
                    {
                        swForExport.WriteLine(System.Convert.ToString(loNowclexchmapping.Rows[i]["LDCLIENT_INFO"]).Trim() + "," 
                             + System.Convert.ToString(loNowclexchmapping.Rows[i]["LDCLIENT_INFO"]).Trim());
                    }
                    
                    lnrecords++;
                }

                // Close the stream
                if (swForExport != null)
                {
                    // The file is closed before the stats call, so its size and last write time
                    // are final.
                    swForExport.Close();
                }
                tcNowclexchmapp = lcFilename;
                if (tlPriderenfile)
                {

                    // The file is recorded under the CLEXCH tag in the Prideren mode and under
                    // EXCEL in the general mode.
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "CLEXCH", 
                        lcFilename.Trim(), "", "", 
                        0, lnClientcount , lnrecords , new FileInfo(lcFilename).Length, System.IO.File.GetLastWriteTime(lcFilename),
                        0, 0);
                }
                else
                {
                    loLdcommon.setUserImportFilesstat(System.DateTime.Now, "EXCEL", 
                        lcFilename.Trim(), "", "", 
                        0, lnClientcount , lnrecords , new FileInfo(lcFilename).Length, System.IO.File.GetLastWriteTime(lcFilename),
                        0, 0);
                }
               
                // On success gcErrormessage holds the count of exported rows, in the same form as
                // in Nowinactiveclient.
                loLdcommon.gcErrormessage = "No. of records exported: " + loNowclexchmapping.Rows.Count.ToString();

                // The connection is closed here, and the finally block then disposes it and clears
                // it from loLdcommon.
                if (loLdcommon.gcConn.State.Equals(ConnectionState.Open))
                {
                    loLdcommon.gcConn.Close();
                }

                if(swForExport!=null)
                    swForExport.Dispose();
                swForExport = null;
                lcSqlstmt = null;
                return loNowclexchmapping;
            }
            catch (Exception loError)
            {
                int lnLinenum = 0;
                
                if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, "line [0-9][0-9]*"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loError.StackTrace, "line [0-9][0-9]*").Index > 0)
                    {
                        // This uses the same stack-trace parsing as in Nowinactiveclient.
                        lnLinenum = System.Convert.ToInt32(System.Text.RegularExpressions.Regex
                                .Match(loError.StackTrace, "line [0-9][0-9]*").Value
                                .Substring(5));
                    }
                }

                // The message gives the exception text, this method's name and the line number
                // found above, or 0 if none was found.
                loLdcommon.gcErrormessage = "Error occurred while export information, " + loError.Message + Environment.NewLine +
                    "Method Name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + ", Line Number: " + lnLinenum.ToString();
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loError.StackTrace, loLdcommon.gcErrormessage,
                    loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSqlstmt);

                if (loLdcommon.gcConn.State.Equals(ConnectionState.Open))
                {
                    loLdcommon.gcConn.Close();
                }

                // A partly written file stays on disk, while tcNowclexchmapp is set to null so the
                // caller gets no path to it.
                if (swForExport != null) swForExport.Close();

                if (swForExport != null) 
                    swForExport.Dispose();
                swForExport = null;

                tcNowclexchmapp = null;

                return null;
            }
            finally
            {
                // This cleanup works as in Nowinactiveclient. After any path through the try,
                // loLdcommon holds neither an adapter nor a connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
