// The add-on library: exchange parameters for the exchange exports.
using System.Data;

namespace LdAddon
{
    public class ldclasslibrary
    {
        /// <summary>Not yet written: reports that no exchange parameter could be read.</summary>
        public DataTable getExchangeparameter(int tnType, int tnActive, string tcMarket, string tcSegment, string tcParameter, string tcFlag,
                                              string tcExchangecode, string tcOperation, Ldcommon.ldclasslibrary loLdcommon)
        {
            loLdcommon.gcErrormessage = "Exchange parameters are not available";
            return null;
        }
    }
}
