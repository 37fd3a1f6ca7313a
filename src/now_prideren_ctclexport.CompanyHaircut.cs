/*
 * Exports company haircut data to a delimited text file and returns the same rows as a DataTable.
 * It first checks that the shared connection is open and that a 64-bit OS is not running a 32-bit
 * process. It then settles the output folder, builds a file name and an Oracle query picked by the
 * exchange operation, fills a table, and writes a header plus one line per row. Finally it records
 * file statistics through setUserImportFilesstat and passes back the path in tcProductfile. Every
 * failure leaves a message in gcErrormessage and returns null. The finally block always disposes
 * the adapter and connection held on loLdcommon.
 */
using System;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using Ldcommon;

namespace zalvolin
{
public partial class now_prideren_ctclexport : BLL.BllDisposable {

   /// <summary>
   /// tcExchangeOperation is trimmed and compared to one message string, and that match picks the
   /// query, file-name prefix, header and column layout. tdTransactiondate is used only in the
   /// matching query. tcVersionnumber appears only in the stats record. tlPriderenfile changes only
   /// the stats label, because each operation writes the same row format under both flag values.
   /// </summary>
   public DataTable CompanyHaircut(string tcFilepath,Ldcommon.ldclasslibrary loLdcommon, string tcExchangeOperation,  
                                   out  string tcProductfile, string tcVersionnumber, Boolean tlPriderenfile, DateTime tdTransactiondate)
   {

   // Declared outside the try so the catch block can close a writer that was opened before a
   // failure.
   StreamWriter loTextfilewrite=null;
   // Starts empty so both error-log calls can pass it even when the failure happens before any
   // query is built.
   string lcQuery=string.Empty;
   string lcFullFileName;
   string lcFilepath; 

try{

   // This early return does not close the connection itself; the finally block still disposes it
   // and sets it to null.
   if (loLdcommon.gcConn.State!= ConnectionState.Open) {
      loLdcommon.gcErrormessage=(Ensbllglobals.gltextmsg(1));
      tcProductfile=null; 

      return(null);
      }

   // A 32-bit process on a 64-bit OS is rejected before any query runs, and the connection is
   // closed first.
   if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess) {
      loLdcommon.gcErrormessage=(Ensbllglobals.gltextmsg(205));
      if (loLdcommon.gcConn.State== ConnectionState.Open) {
         loLdcommon.gcConn.Close();
         }
      tcProductfile=null; 
      return(null);
      }

   // A null tcFilepath throws here inside the try, so the catch block handles it like any other
   // failure.
   if (tcFilepath.Trim()== "") {
      lcFilepath= Path.GetTempPath();
      }
   else {
      // TrimEnd strips every trailing separator before exactly one is added. For example, on
      // Windows "  D:\exports\\  " becomes "D:\exports\".
      lcFilepath= tcFilepath.Trim().TrimEnd(Path.DirectorySeparatorChar)+Path.DirectorySeparatorChar;
      }

   //GetTempPath returns the value of the following environment variable, if the path is defined: TMP. 
   //The temporary directory returned by this function is the same as the directory that is returned by the GetTempFileName function. 
       
   if (!System.IO.Directory.Exists(lcFilepath))
      {
    // A failed folder creation is reported apart from the general catch, with the folder path
    // inside the message.
    try 
      {
    System.IO.Directory.CreateDirectory(lcFilepath);
      }
   catch (Exception loErr) 
      {
   if (Regex.IsMatch(loErr.StackTrace,Ensbllglobals.gltextmsg(326))) 
      {
      if (Regex.Match(loErr.StackTrace,Ensbllglobals.gltextmsg(326)).Index>0) {
   loErr.StackTrace.Substring(loErr.StackTrace.IndexOf(Ensbllglobals.gltextmsg(337),0)+6);
   }
   }
   loLdcommon.gcErrormessage=Ensbllglobals.gltextmsg(350)+lcFilepath+Ensbllglobals.gltextmsg(377);
   // lcQuery is still empty at this point, and this log call passes message strings where the
   // general catch passes the firm number and user id.
   loLdcommon.WriteToErrorLog(Ensbllglobals.gltextmsg(408),loErr.StackTrace,loLdcommon.gcErrormessage,"",Ensbllglobals.gltextmsg(475),lcQuery);
      if (loLdcommon.gcConn.State== ConnectionState.Open) {
         loLdcommon.gcConn.Close();
         }
      tcProductfile=null; 
      return(null);
      }
   }

   //target of prideren import file
   // tlPriderenfile = true means file is prideren import file
   // tlPriderenfile = false means it is a nprideren export file

   lcFullFileName="";
   // Both branches of tlPriderenfile build the same name, so the flag changes only the stats label
   // and not the file path.
   if (tlPriderenfile)
      {
      if (tcExchangeOperation.Trim()==Ensbllglobals.gltextmsg(134047)) {
         // The name joins the folder, a prefix chosen by operation, the trimmed user id and the
         // current time; a given folder always ends with a separator, so the file lands inside it.
         lcFullFileName=lcFilepath+Ensbllglobals.gltextmsg(282575)+loLdcommon.gcUserid.Trim()+Ensbllglobals.gltextmsg(785)+DateTime.Now.ToString(Ensbllglobals.gltextmsg(788))+Ensbllglobals.gltextmsg(280903);
      }
      else {
         lcFullFileName=lcFilepath+Ensbllglobals.gltextmsg(282628)+loLdcommon.gcUserid.Trim()+Ensbllglobals.gltextmsg(785)+DateTime.Now.ToString(Ensbllglobals.gltextmsg(788))+Ensbllglobals.gltextmsg(280903);
         }
      }
   else {
      if (tcExchangeOperation.Trim()==Ensbllglobals.gltextmsg(134047)) {
         lcFullFileName=lcFilepath+Ensbllglobals.gltextmsg(282575)+loLdcommon.gcUserid.Trim()+Ensbllglobals.gltextmsg(785)+DateTime.Now.ToString(Ensbllglobals.gltextmsg(788))+Ensbllglobals.gltextmsg(280903);
         }
      else {
         lcFullFileName=lcFilepath+Ensbllglobals.gltextmsg(282628)+loLdcommon.gcUserid.Trim()+Ensbllglobals.gltextmsg(785)+DateTime.Now.ToString(Ensbllglobals.gltextmsg(788))+Ensbllglobals.gltextmsg(280903);
         }
      }


   // Filled by the adapter below; this same instance is returned to the caller on success.
   DataTable loCompanyHaircut=new DataTable();
   if (tcExchangeOperation.Trim()==Ensbllglobals.gltextmsg(134047))
      {
      // The firm number is inlined as text, and any single quote in it is doubled, which is how
      // SQL escapes a quote inside a string literal. The ?? "" keeps a null conversion result from
      // failing at Replace.
      lcQuery=Ensbllglobals.gltextmsg(282665);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(282720);

      lcQuery=lcQuery+Ensbllglobals.gltextmsg(282779) ;	
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(282902);

      lcQuery=lcQuery+Ensbllglobals.gltextmsg(282993)+ (Convert.ToString(loLdcommon.gcFirmnumber) ?? "").Replace("'", "''") +Ensbllglobals.gltextmsg(3837);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(283090);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(283207);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(283308);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(283319);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(283354);

      lcQuery=lcQuery+Ensbllglobals.gltextmsg(281056);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(283453);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(283560) ;
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(281260);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(283659);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(283736);

      lcQuery=lcQuery+Ensbllglobals.gltextmsg(283872);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(281825);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(281898);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(282005);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(283991);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(284060);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(284165);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(284262);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(284385);

      // The firm number is inserted a second time in this branch, with the same quote doubling.
      lcQuery=lcQuery+ Ensbllglobals.gltextmsg(281361) + (Convert.ToString(loLdcommon.gcFirmnumber) ?? "").Replace("'", "''")+Ensbllglobals.gltextmsg(3837);

      lcQuery=lcQuery+Ensbllglobals.gltextmsg(284504);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(282252);


      // The transaction date is formatted with a format string taken from the message table and
      // inlined as text rather than bound as a parameter.
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(284589) +
                      Ensbllglobals.gltextmsg(281456)+tdTransactiondate.ToString(Ensbllglobals.gltextmsg(581))+ Ensbllglobals.gltextmsg(170775);

      lcQuery=lcQuery+Ensbllglobals.gltextmsg(281577);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(281600);

      }
   else 
      {

      // The other operation's query is appended to the still-empty lcQuery. It uses the firm
      // number once and never uses the transaction date.
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(284692);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(283560);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(281768);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(281825);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(281898);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(282005);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(283991);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(284060);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(284165);

      lcQuery=lcQuery+ Ensbllglobals.gltextmsg(282096) + (Convert.ToString(loLdcommon.gcFirmnumber) ?? "").Replace("'", "''")+Ensbllglobals.gltextmsg(3837);

      lcQuery=lcQuery+Ensbllglobals.gltextmsg(282167);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(282252);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(281577);
      lcQuery=lcQuery+Ensbllglobals.gltextmsg(282353);
      }


   // The adapter is stored on loLdcommon so the finally block can dispose it. Fill leaves an
   // already open connection open, so the Close calls below are still needed.
   loLdcommon.moDataadapter= new Oracle.ManagedDataAccess.Client.OracleDataAdapter(lcQuery, loLdcommon.gcConn);
   loLdcommon.moDataadapter.Fill(loCompanyHaircut);


         // The StreamWriter(path) constructor overwrites any existing file of the same name and
         // writes UTF-8.
         loTextfilewrite = new StreamWriter(lcFullFileName);  

         // The header line is chosen by the same operation test as the query, so the header
         // matches the columns written below.
         if (tcExchangeOperation.Trim()==Ensbllglobals.gltextmsg(134047))
            loTextfilewrite.WriteLine (Ensbllglobals.gltextmsg(282406));
         else
            loTextfilewrite.WriteLine(Ensbllglobals.gltextmsg(282439));

        long lnTotalrecords=loCompanyHaircut.Rows.Count;  //this variable is used to write log stats
        long lnTotalrecordsprocessed=0;   //this strucuture is used to write log stats

   // Each row becomes one line. For the matching operation, values " A1 ", " B2 " and 0.25 give
   // "A1", separator, "B2", separator, "0.25": the first two values are trimmed, the third is not,
   // and a number is formatted by the current culture. Convert.ToString turns a DBNull into an
   // empty string.
   for (int i=0;i<=loCompanyHaircut.Rows.Count-1;i++)
      {

      if (tcExchangeOperation.Trim()==Ensbllglobals.gltextmsg(134047))
         {
         if (tlPriderenfile)
            {
            //this is input file from prideren
            loTextfilewrite.WriteLine(
              Convert.ToString(loCompanyHaircut.Rows[i][Ensbllglobals.gltextmsg(143381)]).Trim()+Ensbllglobals.gltextmsg(5305) +
              Convert.ToString(loCompanyHaircut.Rows[i][Ensbllglobals.gltextmsg(143396)]).Trim() +Ensbllglobals.gltextmsg(5305) +
              Convert.ToString(loCompanyHaircut.Rows[i][Ensbllglobals.gltextmsg(284787)])

              );
            }
         else
            {
            loTextfilewrite.WriteLine(
              Convert.ToString(loCompanyHaircut.Rows[i][Ensbllglobals.gltextmsg(143381)]).Trim()+Ensbllglobals.gltextmsg(5305) +
              Convert.ToString(loCompanyHaircut.Rows[i][Ensbllglobals.gltextmsg(143396)]).Trim() +Ensbllglobals.gltextmsg(5305) +
              Convert.ToString(loCompanyHaircut.Rows[i][Ensbllglobals.gltextmsg(284787)])
              );
            }
         }
      else
         {
         if (tlPriderenfile)
            {
            // The other operation writes only two values: the first column trimmed and the last
            // column untrimmed.
            loTextfilewrite.WriteLine(Convert.ToString(loCompanyHaircut.Rows[i][Ensbllglobals.gltextmsg(143381)]).Trim()+Ensbllglobals.gltextmsg(5305)+
                      Convert.ToString(loCompanyHaircut.Rows[i][Ensbllglobals.gltextmsg(284787)]) );
            }
         else 
            {
            loTextfilewrite.WriteLine(Convert.ToString(loCompanyHaircut.Rows[i][Ensbllglobals.gltextmsg(143381)]).Trim()+Ensbllglobals.gltextmsg(5305)+
                     Convert.ToString(loCompanyHaircut.Rows[i][Ensbllglobals.gltextmsg(284787)]));
            }
         }
      // Every row increments this counter, so after a full loop it equals lnTotalrecords.
      lnTotalrecordsprocessed++;
      }



   // The writer must be closed before FileInfo.Length and GetLastWriteTime are read below, so
   // buffered text is flushed and the size is final.
   if (loTextfilewrite != null) {
      loTextfilewrite.Close();
      }

   if (tlPriderenfile) {
      // The stats record carries the label plus operation, the path joined to the version, the row
      // counts, and the file size and write time.
      loLdcommon.setUserImportFilesstat(DateTime.Now,Ensbllglobals.gltextmsg(284804)+tcExchangeOperation.Trim(),
                          lcFullFileName.Trim()+Ensbllglobals.gltextmsg(475)+tcVersionnumber.Trim(),
                          Ensbllglobals.gltextmsg(475),Ensbllglobals.gltextmsg(475),
                          0,
                          lnTotalrecords,
                          lnTotalrecordsprocessed,
                          new System.IO.FileInfo(lcFullFileName).Length,
                          File.GetLastWriteTime(lcFullFileName),
                          0,
                          0
                          );
      }
   else {

      // Both calls pass the same arguments apart from the label prefix; the returned string is
      // not used.
      loLdcommon.setUserImportFilesstat(DateTime.Now,Ensbllglobals.gltextmsg(284859)+tcExchangeOperation.Trim(),
                         lcFullFileName.Trim()+Ensbllglobals.gltextmsg(475)+tcVersionnumber.Trim(),
                         Ensbllglobals.gltextmsg(475),Ensbllglobals.gltextmsg(475),
                         0,
                         lnTotalrecords,
                         lnTotalrecordsprocessed,
                         new System.IO.FileInfo(lcFullFileName).Length,
                         File.GetLastWriteTime(lcFullFileName),
                         0,
                         0
                         );
      }


   //file download successfully 
   tcProductfile=lcFullFileName;
   // gcErrormessage also carries success text; here it holds a message followed by the row count.
   loLdcommon.gcErrormessage=Ensbllglobals.gltextmsg(5425)+loCompanyHaircut.Rows.Count.ToString();


   // The connection is closed here, and the finally block then disposes it.
   if (loLdcommon.gcConn.State== ConnectionState.Open) {
      loLdcommon.gcConn.Close();
      }

   //release any instance used by streamwriter
   if (loTextfilewrite!=null) {
      // Dispose after Close on a StreamWriter has no further effect; clearing the variable keeps
      // later checks from touching it.
      loTextfilewrite.Dispose();
      loTextfilewrite=null;
      }

    return(loCompanyHaircut);

   }

catch(Exception loex)  
   {
   // If the marker is not found in the stack trace, the reported line number stays 0.
   int lnLinenum=0;
   if (Regex.IsMatch(loex.StackTrace,Ensbllglobals.gltextmsg(326))) 
      {
      if (Regex.Match(loex.StackTrace,Ensbllglobals.gltextmsg(326)).Index>0) {
      // Only the digits right after the marker, offset by 6, are parsed as the line number, so
      // further frames of the trace do not make Convert.ToInt32 throw.
      lnLinenum=Convert.ToInt32(Regex.Match(loex.StackTrace.Substring(loex.StackTrace.IndexOf(Ensbllglobals.gltextmsg(337),0)+6),@"\d+").Value);
      }
      }
   // The message joins the exception text, the method name from reflection and the parsed line
   // number.
   loLdcommon.gcErrormessage=Ensbllglobals.gltextmsg(5432)+loex.Message+ System.Environment.NewLine+
                                         Ensbllglobals.gltextmsg(5479)+
   System.Reflection.MethodBase.GetCurrentMethod().Name + Ensbllglobals.gltextmsg(5498)+lnLinenum.ToString();
   // Unlike the folder-creation log, this call passes the firm number and user id together with
   // whatever query text was built so far.
   loLdcommon.WriteToErrorLog(Ensbllglobals.gltextmsg(408),loex.StackTrace,loLdcommon.gcErrormessage,
                                loLdcommon.gcFirmnumber,loLdcommon.gcUserid, lcQuery);


   if (loLdcommon.gcConn.State== ConnectionState.Open) {
      loLdcommon.gcConn.Close();
      }

   // The writer is closed here in case the failure happened while rows were being written, so the
   // file handle is released before return.
   if (loTextfilewrite != null) {
      loTextfilewrite.Close();
      }

   if (loTextfilewrite!=null) {
      loTextfilewrite.Dispose();
      loTextfilewrite=null;
      }

   // Returning null with a null path is the same failure signal that the early returns use.
   tcProductfile=null;
   return(null);
   }

finally {

   // Runs on every exit path, including the early returns for a closed connection or a 32-bit
   // process; moDataadapter is only assigned just before Fill, so on those paths it may still be
   // null, and the connection is disposed and set to null so the caller must open a new one for
   // the next export.
   loLdcommon.moDataadapter?.Dispose();
   // Setting the field to null keeps a later call from reusing a disposed adapter.
   loLdcommon.moDataadapter=null;

   loLdcommon.gcConn.Dispose();
   loLdcommon.gcConn=null;

   }

}
}
}
