// Stand-in for ODP.NET's parameter types: a name and a value, bound by OracleCommand.
using System.Collections.Generic;

namespace Oracle.ManagedDataAccess.Client
{
    public enum OracleDbType
    {
        Varchar2
    }

    public sealed class OracleParameter
    {
        public OracleParameter(string tcName, object toValue)
        {
            ParameterName = tcName;
            Value = toValue;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    public sealed class OracleParameterCollection : List<OracleParameter>
    {
        public new OracleParameter Add(OracleParameter toParameter)
        {
            base.Add(toParameter);
            return toParameter;
        }

        public OracleParameter Add(string tcName, object toValue) => Add(new OracleParameter(tcName, toValue));

        /// <summary>
        /// The type is dropped here, while ODP.NET sets it as the parameter's OracleDbType.
        /// </summary>
        public OracleParameter Add(string tcName, OracleDbType tnType) => Add(new OracleParameter(tcName, null));
    }
}
