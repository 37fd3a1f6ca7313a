// Stand-in for ODP.NET's OracleCommand: rewrites the Oracle statement text for PostgreSQL 15 + orafce
// and binds :name placeholders by position, or by name when BindByName is set, as Oracle does.
// Also as Oracle: the literal '' is NULL, and "rownum = 1", "rownum <= n" or "rownum < n" limits the
// rows of its query block.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleCommand
    {
        public OracleCommand()
        {
        }

        public OracleCommand(string tcCommandtext, OracleConnection toConnection)
        {
            CommandText = tcCommandtext;
            Connection = toConnection;
        }

        public string CommandText { get; set; }

        public OracleConnection Connection { get; set; }

        public bool BindByName { get; set; }

        public OracleParameterCollection Parameters { get; } = new OracleParameterCollection();

        public int ExecuteNonQuery()
        {
            using (NpgsqlCommand loCommand = CreateNpgsqlCommand())
            {
                return loCommand.ExecuteNonQuery();
            }
        }

        internal NpgsqlCommand CreateNpgsqlCommand()
        {
            var loCommand = new NpgsqlCommand(null, Connection.moConnection);
            var loBound = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var loSql = new StringBuilder();
            string lcSql = CommandText;
            // The open query blocks and parentheses, outermost first, each with its ROWNUM limit (-1: none).
            var laBlocks = new List<(bool llQuery, long lnLimit)> { (true, -1) };
            int lnPos = 0;
            while (lnPos < lcSql.Length)
            {
                char lcChar = lcSql[lnPos];
                int lnEnd;
                if (lcChar == '\'' || lcChar == '"')
                {
                    // A literal or quoted name runs to its closing quote; a doubled quote stays inside it.
                    lnEnd = lnPos + 1;
                    while (lnEnd < lcSql.Length && !(lcSql[lnEnd] == lcChar && (lnEnd + 1 >= lcSql.Length || lcSql[lnEnd + 1] != lcChar)))
                    {
                        lnEnd += lcSql[lnEnd] == lcChar ? 2 : 1;
                    }
                    lnEnd = Math.Min(lnEnd + 1, lcSql.Length);
                    if (lcChar == '\'' && lnEnd - lnPos == 2) { loSql.Append("NULL"); }
                    else { loSql.Append(lcSql, lnPos, lnEnd - lnPos); }
                }
                else if (lcChar == '-' && lnPos + 1 < lcSql.Length && lcSql[lnPos + 1] == '-')
                {
                    lnEnd = lcSql.IndexOf('\n', lnPos);
                    lnEnd = lnEnd < 0 ? lcSql.Length : lnEnd;
                    loSql.Append(lcSql, lnPos, lnEnd - lnPos);
                }
                else if (lcChar == '/' && lnPos + 1 < lcSql.Length && lcSql[lnPos + 1] == '*')
                {
                    lnEnd = lcSql.IndexOf("*/", lnPos + 2, StringComparison.Ordinal);
                    lnEnd = lnEnd < 0 ? lcSql.Length : lnEnd + 2;
                    loSql.Append(lcSql, lnPos, lnEnd - lnPos);
                }
                else if (lcChar == ':' && lnPos + 1 < lcSql.Length && IsNameStart(lcSql[lnPos + 1]))
                {
                    lnEnd = NameEnd(lcSql, lnPos + 1);
                    string lcName = lcSql.Substring(lnPos + 1, lnEnd - lnPos - 1);
                    if (!BindByName || !loBound.TryGetValue(lcName, out string lcPlaceholder))
                    {
                        int lnIndex = BindByName ? Parameters.FindIndex(p => string.Equals(p.ParameterName.TrimStart(':'), lcName, StringComparison.OrdinalIgnoreCase))
                                                 : loCommand.Parameters.Count;
                        if (lnIndex < 0 || lnIndex >= Parameters.Count)
                        {
                            throw new InvalidOperationException("ORA-01008: not all variables bound (:" + lcName + ")");
                        }
                        loCommand.Parameters.Add(ToNpgsql(Parameters[lnIndex].Value));
                        lcPlaceholder = "$" + loCommand.Parameters.Count.ToString(CultureInfo.InvariantCulture);
                        loBound[lcName] = lcPlaceholder;
                    }
                    loSql.Append(lcPlaceholder);
                }
                else if (IsNameStart(lcChar) && (lnPos == 0 || (!IsNamePart(lcSql[lnPos - 1]) && lcSql[lnPos - 1] != '.')))
                {
                    lnEnd = NameEnd(lcSql, lnPos);
                    string lcWord = lcSql.Substring(lnPos, lnEnd - lnPos);
                    Match loRownum = lcWord.Equals("rownum", StringComparison.OrdinalIgnoreCase) ? RownumCondition.Match(lcSql, lnEnd) : Match.Empty;
                    if (loRownum.Success)
                    {
                        long lnCount = long.Parse(loRownum.Groups[2].Value, CultureInfo.InvariantCulture);
                        long lnLimit = loRownum.Groups[1].Value == "<" ? lnCount - 1 : loRownum.Groups[1].Value == "<=" || lnCount == 1 ? lnCount : 0;
                        int lnBlock = laBlocks.FindLastIndex(b => b.llQuery);
                        laBlocks[lnBlock] = (true, laBlocks[lnBlock].lnLimit < 0 ? lnLimit : Math.Min(lnLimit, laBlocks[lnBlock].lnLimit));
                        loSql.Append(lnLimit > 0 ? "true" : "false");
                        lnPos = lnEnd + loRownum.Length;
                        continue;
                    }
                    loSql.Append(lcWord);
                    int lnNext = lnEnd;
                    while (lnNext < lcSql.Length && char.IsWhiteSpace(lcSql[lnNext])) { lnNext++; }
                    // Oracle's SYSDATE takes no parentheses; orafce's takes them.
                    if (lcWord.Equals("sysdate", StringComparison.OrdinalIgnoreCase) && (lnNext >= lcSql.Length || lcSql[lnNext] != '('))
                    {
                        loSql.Append("()");
                    }
                }
                else
                {
                    lnEnd = lnPos + 1;
                    if (lcChar == '(') { laBlocks.Add((QueryStart.Match(lcSql, lnEnd).Success, -1)); }
                    else if (lcChar == ')' && laBlocks.Count > 1)
                    {
                        AppendLimit(loSql, laBlocks[laBlocks.Count - 1].lnLimit);
                        laBlocks.RemoveAt(laBlocks.Count - 1);
                    }
                    loSql.Append(lcChar);
                }
                lnPos = lnEnd;
            }
            AppendLimit(loSql, laBlocks[0].lnLimit);
            loCommand.CommandText = loSql.ToString();
            return loCommand;
        }

        private static readonly Regex RownumCondition = new Regex(@"\G\s*(<=|<|=)\s*(\d+)(?![\w.])", RegexOptions.Compiled);

        private static readonly Regex QueryStart = new Regex(@"\G\s*(select|with)\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static void AppendLimit(StringBuilder toSql, long tnLimit)
        {
            if (tnLimit > 0) { toSql.Append(" limit ").Append(tnLimit.ToString(CultureInfo.InvariantCulture)); }
        }

        private static NpgsqlParameter ToNpgsql(object toValue)
        {
            // Oracle takes an empty string as NULL; text is sent untyped so the server converts it
            // to the column's type, as Oracle converts implicitly.
            if (toValue == null || toValue is DBNull || (toValue is string lcText && lcText.Length == 0))
            {
                return new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = DBNull.Value };
            }
            if (toValue is string || toValue is char)
            {
                return new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = Convert.ToString(toValue, CultureInfo.InvariantCulture) };
            }
            return new NpgsqlParameter { Value = toValue };
        }

        private static bool IsNameStart(char tcChar) => char.IsLetter(tcChar) || tcChar == '_';

        private static bool IsNamePart(char tcChar) => char.IsLetterOrDigit(tcChar) || tcChar == '_' || tcChar == '$' || tcChar == '#';

        private static int NameEnd(string tcSql, int tnPos)
        {
            while (tnPos < tcSql.Length && IsNamePart(tcSql[tnPos])) { tnPos++; }
            return tnPos;
        }
    }
}
