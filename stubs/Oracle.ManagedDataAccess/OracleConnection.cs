// Stand-in for ODP.NET's OracleConnection: opens a PostgreSQL 15 + orafce connection through Npgsql.
using System;
using System.Data;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : IDisposable
    {
        internal readonly NpgsqlConnection moConnection;

        /// <summary>Takes "User Id=u;Password=p;Data Source=host:port/database".</summary>
        public OracleConnection(string tcConnectionstring)
        {
            var loBuilder = new NpgsqlConnectionStringBuilder();
            // Only User Id, Password and Data Source, read as host[:port][/database], are taken
            // and any other key throws, unlike ODP.NET, which also accepts keys such as Pooling.
            foreach (string lcPart in tcConnectionstring.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] laPair = lcPart.Split('=', 2);
                string lcKey = laPair[0].Trim().ToLowerInvariant().Replace(" ", "");
                string lcValue = laPair.Length > 1 ? laPair[1].Trim() : string.Empty;
                if (lcKey == "userid") { loBuilder.Username = lcValue; }
                else if (lcKey == "password") { loBuilder.Password = lcValue; }
                else if (lcKey == "datasource")
                {
                    string[] laSource = lcValue.Split('/', 2);
                    string[] laHost = laSource[0].Split(':', 2);
                    loBuilder.Host = laHost[0];
                    if (laHost.Length > 1) { loBuilder.Port = int.Parse(laHost[1]); }
                    if (laSource.Length > 1) { loBuilder.Database = laSource[1]; }
                }
                else { throw new ArgumentException("Unknown connection string key: " + laPair[0]); }
            }
            moConnection = new NpgsqlConnection(loBuilder.ConnectionString);
        }

        public ConnectionState State => moConnection.State;

        public void Open() => moConnection.Open();

        public void Close() => moConnection.Close();

        public void Dispose() => moConnection.Dispose();
    }
}
