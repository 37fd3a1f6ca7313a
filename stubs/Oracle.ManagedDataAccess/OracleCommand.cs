// Stand-in for ODP.NET's OracleCommand: rewrites the Oracle statement text for PostgreSQL 15 + orafce
// and binds :name placeholders by position, or by name when BindByName is set, as Oracle does.
// The rewrite also gives '' as NULL, names inline views that Oracle leaves unnamed, turns a ROWNUM
// limit in a WHERE clause into a LIMIT at the end of its query block (no ORDER BY in the block), and
// drops the DISTINCT of a UNION member.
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
            int lnPos = 0;
            // Per open parenthesis: whether it holds an inline view, and the ROWNUM limit of its query block.
            var loInlineviews = new Stack<bool>();
            var loLimits = new Stack<int>();
            loLimits.Push(-1);
            int lnInlineviews = 0;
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
                    // Oracle takes the empty literal as NULL.
                    loSql.Append(lcChar == '\'' && lnEnd - lnPos == 2 ? "NULL" : lcSql.Substring(lnPos, lnEnd - lnPos));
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
                    int lnNext = lnEnd;
                    while (lnNext < lcSql.Length && char.IsWhiteSpace(lcSql[lnNext])) { lnNext++; }
                    if (lcWord.Equals("rownum", StringComparison.OrdinalIgnoreCase) && TryRownumLimit(lcSql, lnNext, loSql, ref lnEnd, out int lnLimit))
                    {
                        loLimits.Pop();
                        loLimits.Push(lnLimit);
                        lnPos = lnEnd;
                        continue;
                    }
                    // DISTINCT in a member of a UNION changes nothing, but in PostgreSQL it gives that
                    // member's bare NULLs the type text, which then clashes with the other members' types.
                    if (lcWord.Equals("distinct", StringComparison.OrdinalIgnoreCase) && Regex.IsMatch(loSql.ToString(), @"\bunion\s+select\s*$", RegexOptions.IgnoreCase))
                    {
                        lnPos = lnEnd;
                        continue;
                    }
                    loSql.Append(lcWord);
                    // Oracle's SYSDATE takes no parentheses; orafce's takes them.
                    if (lcWord.Equals("sysdate", StringComparison.OrdinalIgnoreCase) && (lnNext >= lcSql.Length || lcSql[lnNext] != '('))
                    {
                        loSql.Append("()");
                    }
                }
                else if (lcChar == '(')
                {
                    lnEnd = lnPos + 1;
                    string lcBefore = loSql.ToString().TrimEnd();
                    loInlineviews.Push(Regex.IsMatch(lcBefore, @"\b(from|join)$", RegexOptions.IgnoreCase) && Regex.IsMatch(lcSql.Substring(lnEnd), @"^\s*select\b", RegexOptions.IgnoreCase));
                    loLimits.Push(-1);
                    loSql.Append(lcChar);
                }
                else if (lcChar == ')' && loInlineviews.Count > 0)
                {
                    lnEnd = lnPos + 1;
                    AppendLimit(loSql, loLimits.Pop());
                    loSql.Append(lcChar);
                    // PostgreSQL 15 wants a name for every inline view; Oracle does not.
                    Match loNext = Regex.Match(lcSql.Substring(lnEnd), @"^\s*([A-Za-z_][A-Za-z0-9_$#]*)?");
                    if (loInlineviews.Pop() && (!loNext.Groups[1].Success || Regex.IsMatch(loNext.Groups[1].Value, ClauseWords, RegexOptions.IgnoreCase)))
                    {
                        loSql.Append(" oracle_inline_view").Append(++lnInlineviews);
                    }
                }
                else
                {
                    lnEnd = lnPos + 1;
                    loSql.Append(lcChar);
                }
                lnPos = lnEnd;
            }
            AppendLimit(loSql, loLimits.Pop());
            loCommand.CommandText = loSql.ToString();
            return loCommand;
        }

        private const string ClauseWords = @"^(where|group|order|having|union|minus|intersect|connect|start|join|inner|left|right|full|cross|natural|on|fetch|for)$";

        // Takes "ROWNUM = 1", "ROWNUM <= n" or "ROWNUM < n" standing as one condition of a WHERE
        // clause out of the text, with the AND that joins it; gives the number of rows it lets through.
        private static bool TryRownumLimit(string tcSql, int tnPos, StringBuilder toSql, ref int tnEnd, out int tnLimit)
        {
            Match loCondition = Regex.Match(tcSql.Substring(tnPos), @"^(<=|<|=)\s*(\d+)");
            string lcBefore = toSql.ToString();
            Match loAnd = Regex.Match(lcBefore, @"\s(and|where)\s*$", RegexOptions.IgnoreCase);
            tnLimit = -1;
            if (!loCondition.Success || !loAnd.Success)
            {
                return false;
            }
            int lnValue = int.Parse(loCondition.Groups[2].Value, CultureInfo.InvariantCulture);
            tnLimit = loCondition.Groups[1].Value == "<=" ? lnValue : loCondition.Groups[1].Value == "<" ? Math.Max(lnValue - 1, 0) : (lnValue == 1 ? 1 : 0);
            tnEnd = tnPos + loCondition.Length;
            if (loAnd.Groups[1].Value.Equals("and", StringComparison.OrdinalIgnoreCase))
            {
                toSql.Length = loAnd.Index + 1;
            }
            else
            {
                // First condition after WHERE: the next AND goes with it, or the WHERE itself when none follows.
                Match loNextAnd = Regex.Match(tcSql.Substring(tnEnd), @"^\s*and\b", RegexOptions.IgnoreCase);
                if (loNextAnd.Success)
                {
                    tnEnd += loNextAnd.Length;
                }
                else
                {
                    toSql.Length = loAnd.Index + 1;
                }
            }
            return true;
        }

        private static void AppendLimit(StringBuilder toSql, int tnLimit)
        {
            if (tnLimit >= 0)
            {
                toSql.Append(" LIMIT ").Append(tnLimit.ToString(CultureInfo.InvariantCulture)).Append(' ');
            }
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
