// The add-on library: exchange parameters for the exchange exports.
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace LdAddon
{
    public class ldclasslibrary
    {
        /// <summary>
        /// Reads the parameter rows of one exchange and operation from exchangeparameter through
        /// loLdcommon.gcConn, which is left open for the caller. tnActive 1 takes only active rows;
        /// a blank market or segment matches every one. gcErrormessage is "OK" when rows were
        /// found; otherwise it says why, with an empty table when none matched and null when the
        /// connection was not open or the query failed.
        /// </summary>
        public DataTable getExchangeparameter(int tnType, int tnActive, string tcMarket, string tcSegment, string tcParameter, string tcFlag,
                                              string tcExchangecode, string tcOperation, Ldcommon.ldclasslibrary loLdcommon)
        {
            string lcSql = string.Empty;
            try
            {
                if (loLdcommon.gcConn == null || loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is not open";
                    return null;
                }

                OracleCommand loCommand = new OracleCommand(string.Empty, loLdcommon.gcConn);
                lcSql = "select lmarkettype, cmarket, csegment, cparameter, cflag, cexchangecode, coperation from exchangeparameter " +
                        "where ntype = :type and cparameter = :parameter and cflag = :flag and cexchangecode = :exchangecode and coperation = :operation";
                loCommand.Parameters.Add("type", tnType);
                loCommand.Parameters.Add("parameter", tcParameter);
                loCommand.Parameters.Add("flag", tcFlag);
                loCommand.Parameters.Add("exchangecode", tcExchangecode);
                loCommand.Parameters.Add("operation", tcOperation);
                if (tnActive == 1)
                {
                    lcSql += " and lactive = 1";
                }
                if (!string.IsNullOrWhiteSpace(tcMarket))
                {
                    lcSql += " and cmarket = :market";
                    loCommand.Parameters.Add("market", tcMarket.Trim());
                }
                if (!string.IsNullOrWhiteSpace(tcSegment))
                {
                    lcSql += " and csegment = :segment";
                    loCommand.Parameters.Add("segment", tcSegment.Trim());
                }
                lcSql += " order by cmarket, csegment";
                loCommand.CommandText = lcSql;

                DataTable loParameters = new DataTable();
                using (OracleDataAdapter loDataadapter = new OracleDataAdapter(loCommand))
                {
                    loDataadapter.Fill(loParameters);
                }
                loLdcommon.gcErrormessage = loParameters.Rows.Count > 0 ? "OK"
                    : "No " + tcParameter + " parameter found for exchange " + tcExchangecode + ", operation " + tcOperation;
                return loParameters;
            }
            catch (Exception loError)
            {
                loLdcommon.gcErrormessage = "Error: " + loError.Message;
                loLdcommon.WriteToErrorLog("getExchangeparameter", loError.StackTrace, loError.Message, loLdcommon.gcFirmnumber, loLdcommon.gcUserid, lcSql);
                return null;
            }
        }
    }
}
