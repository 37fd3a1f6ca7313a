// Stand-in for ODP.NET's OracleDataAdapter: fills a DataTable from PostgreSQL through Npgsql.
using System;
using System.Data;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataAdapter : IDisposable
    {
        public OracleDataAdapter(OracleCommand toCommand)
        {
            SelectCommand = toCommand;
        }

        public OracleDataAdapter(string tcSql, OracleConnection toConnection) : this(new OracleCommand(tcSql, toConnection))
        {
        }

        public OracleCommand SelectCommand { get; set; }

        public int Fill(DataTable toTable)
        {
            using (NpgsqlCommand loCommand = SelectCommand.CreateNpgsqlCommand())
            using (var loAdapter = new NpgsqlDataAdapter(loCommand))
            {
                // Npgsql has no reader for orafce's own types (VARCHAR2 and the like): those
                // columns are fetched as text.
                using (NpgsqlDataReader loReader = loCommand.ExecuteReader(CommandBehavior.SchemaOnly))
                {
                    var laUnknown = new bool[loReader.FieldCount];
                    for (int lnField = 0; lnField < laUnknown.Length; lnField++)
                    {
                        try { loReader.GetFieldType(lnField); }
                        catch (InvalidCastException) { laUnknown[lnField] = true; }
                    }
                    loCommand.UnknownResultTypeList = laUnknown;
                }
                return loAdapter.Fill(toTable);
            }
        }

        public void Dispose()
        {
        }
    }
}
