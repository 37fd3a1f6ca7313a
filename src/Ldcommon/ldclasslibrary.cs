// The session an interface system hands to each export job: its open connection, its adapter,
// the user's settings and filters, the error log and the export-file statistics.
using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    /// <summary>
    /// A plain holder with public fields and no constructor: callers fill gcConn, the ids and the
    /// filter flags before passing it on. Ageingacrossyear closes, disposes and clears gcConn and
    /// moDataadapter when it finishes, so an instance needs a fresh connection for each such call.
    /// </summary>
    public class ldclasslibrary
    {
        /// <summary>
        /// Must be open before setUserImportFilesstat runs, since neither method here opens it.
        /// </summary>
        public OracleConnection gcConn;
        /// <summary>
        /// Ageingacrossyear stores its query adapter here and disposes it and sets the field to
        /// null before returning.
        /// </summary>
        public OracleDataAdapter moDataadapter;
        /// <summary>
        /// Holds the last outcome text Ageingacrossyear writes, either a success count or a failure
        /// reason.
        /// </summary>
        public string gcErrormessage = string.Empty;
        public string gcUserid = string.Empty;
        public string gcFirmnumber = string.Empty;
        public string gcBranchid = string.Empty;
        public string gcBranchcode = string.Empty;
        public string gcFinancialyear = string.Empty;
        public int gnFinancialyear;
        /// <summary>
        /// Both default to empty arrays, so the sub-branch loops in Ageingacrossyear run zero times
        /// until a caller fills them.
        /// </summary>
        public string[] gaSubbranchcode = new string[0];
        public string[] gaSubbranchho = new string[0];
        /// <summary>
        /// This and the filter flags below are compared only with 1 in the shown code, so any other
        /// value counts as off.
        /// </summary>
        public int gnSubho;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnCurDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        /// <summary>Appends one entry to the error log, ldclasslibrary_errors.log in the temp folder.</summary>
        public void WriteToErrorLog(string tcPlace, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcUserid, string tcSql)
        {
            // File.AppendAllText creates the file when it is absent and otherwise adds to its end.
            // Each entry is a header line of time, place, firm and user, then the message, stack
            // trace and SQL on separate lines, then a blank line. An I/O failure here is not
            // caught and reaches the caller.
            File.AppendAllText(Path.Combine(Path.GetTempPath(), "ldclasslibrary_errors.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + tcPlace + " | firm " + tcFirmnumber + " | user " + tcUserid + Environment.NewLine
                                          + tcMessage + Environment.NewLine + tcStacktrace + Environment.NewLine + tcSql + Environment.NewLine + Environment.NewLine);
        }

        /// <summary>
        /// Records an exported file's figures as one row of ldclasslibrary.userimportfilesstat
        /// through gcConn. Returns an empty string, or the reason the row was not recorded.
        /// </summary>
        public string setUserImportFilesstat(DateTime tdExportdate, string tcFiletype, string tcFilename, string tcDelimiter, string tcQualifier,
                                             long tnHeaderrows, long tnTotalrecords, long tnExportedrows, long tnFilesize, DateTime tdFiledatetime,
                                             long tnErrorrows, double tnFilevalue)
        {
            try
            {
                // The command does not set BindByName, so ODP.NET binds by position. The Add calls
                // below must therefore keep the same order as the placeholders in the statement,
                // not merely carry matching names.
                OracleCommand loCommand = new OracleCommand("insert into ldclasslibrary.userimportfilesstat (exportdate, userid, firmnumber, filetype, filename, delimiter, qualifier, " +
                                                            "headerrows, totalrecords, exportedrows, filesize, filedatetime, errorrows, filevalue) values (:exportdate, :userid, :firmnumber, " +
                                                            ":filetype, :filename, :delimiter, :qualifier, :headerrows, :totalrecords, :exportedrows, :filesize, :filedatetime, :errorrows, :filevalue)", gcConn);
                loCommand.Parameters.Add("exportdate", tdExportdate);
                loCommand.Parameters.Add("userid", gcUserid);
                loCommand.Parameters.Add("firmnumber", gcFirmnumber);
                loCommand.Parameters.Add("filetype", tcFiletype);
                loCommand.Parameters.Add("filename", tcFilename);
                loCommand.Parameters.Add("delimiter", tcDelimiter);
                loCommand.Parameters.Add("qualifier", tcQualifier);
                loCommand.Parameters.Add("headerrows", tnHeaderrows);
                loCommand.Parameters.Add("totalrecords", tnTotalrecords);
                loCommand.Parameters.Add("exportedrows", tnExportedrows);
                loCommand.Parameters.Add("filesize", tnFilesize);
                loCommand.Parameters.Add("filedatetime", tdFiledatetime);
                loCommand.Parameters.Add("errorrows", tnErrorrows);
                loCommand.Parameters.Add("filevalue", tnFilevalue);
                // A closed or null connection makes this throw, and the catch turns that into the
                // returned message.
                loCommand.ExecuteNonQuery();
                return string.Empty;
            }
            catch (Exception loError)
            {
                // tcFilename goes into the log's SQL slot, so the entry names the file rather than
                // the statement.
                WriteToErrorLog("setUserImportFilesstat", loError.StackTrace, loError.Message, gcFirmnumber, gcUserid, tcFilename);
                return loError.Message;
            }
        }
    }
}
