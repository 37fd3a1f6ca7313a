// Example caller: opens a connection to the database stand-in, fills an ldclasslibrary and runs the
// Productenabled export into the folder given on the command line.
using System;
using System.Data;
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using zalvolin;

string lcFolder = args.Length > 0 ? args[0] : "";
string lcConnection = Environment.GetEnvironmentVariable("ZALVOLIN_ORACLE")
    ?? "User Id=zalvolin;Password=zalvolin;Data Source=127.0.0.1:" + (Environment.GetEnvironmentVariable("ZALVOLIN_DB_PORT") ?? "55432") + "/zalvolin";

var loConnection = new OracleConnection(lcConnection);
loConnection.Open();
var loLdcommon = new ldclasslibrary { gcConn = loConnection, gcUserid = "AB", gcFirmnumber = args.Length > 1 ? args[1] : "101" };

DataTable loRows = new now_prideren_ctclexport().Productenabled(lcFolder, loLdcommon, 1, "", 1, "", out string lcFile, "1", true, 0,
                                                                 DateTime.Today, DateTime.Today, 0, 0);
Console.WriteLine("File: " + lcFile);
Console.WriteLine("Message: " + loLdcommon.gcErrormessage);
return loRows == null ? 1 : 0;
