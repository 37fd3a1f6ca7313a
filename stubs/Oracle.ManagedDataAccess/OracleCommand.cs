// Stand-in for ODP.NET's OracleCommand: rewrites the Oracle statement text for PostgreSQL 15 + orafce
// and binds :name placeholders by position, or by name when BindByName is set, as Oracle does;
// an empty literal '' is NULL there, as in Oracle.
// A subquery in FROM or JOIN may go without an alias in Oracle; PostgreSQL 15 wants one, so one is added.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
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
            string lcLastword = null;
            var laParens = new Stack<bool>();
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
                    // Oracle takes the empty literal '' as NULL.
                    if (lcChar == '\'' && lnEnd - lnPos == 2) { loSql.Append("NULL"); }
                    else { loSql.Append(lcSql, lnPos, lnEnd - lnPos); }
                    lcLastword = null;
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
                    lcLastword = null;
                }
                else if (IsNameStart(lcChar) && (lnPos == 0 || (!IsNamePart(lcSql[lnPos - 1]) && lcSql[lnPos - 1] != '.')))
                {
                    lnEnd = NameEnd(lcSql, lnPos);
                    string lcWord = lcSql.Substring(lnPos, lnEnd - lnPos);
                    loSql.Append(lcWord);
                    lcLastword = lcWord;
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
                    loSql.Append(lcChar);
                    if (lcChar == '(')
                    {
                        laParens.Push(lcLastword != null && (lcLastword.Equals("from", StringComparison.OrdinalIgnoreCase) || lcLastword.Equals("join", StringComparison.OrdinalIgnoreCase)));
                    }
                    else if (lcChar == ')' && laParens.Count > 0 && laParens.Pop() && !HasAlias(lcSql, lnEnd))
                    {
                        loSql.Append(" oracle_subquery_").Append(lnPos.ToString(CultureInfo.InvariantCulture));
                    }
                    if (!char.IsWhiteSpace(lcChar)) { lcLastword = null; }
                }
                lnPos = lnEnd;
            }
            loCommand.CommandText = loSql.ToString();
            return loCommand;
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

        private static readonly HashSet<string> maClausewords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "union", "minus", "intersect", "except", "where", "order", "group", "having", "connect", "start", "join", "left", "right",
            "inner", "full", "cross", "natural", "on", "fetch", "offset", "for"
        };

        // True when the text after a closing parenthesis names an alias rather than the next clause.
        private static bool HasAlias(string tcSql, int tnPos)
        {
            while (tnPos < tcSql.Length && char.IsWhiteSpace(tcSql[tnPos])) { tnPos++; }
            if (tnPos < tcSql.Length && tcSql[tnPos] == '"') { return true; }
            if (tnPos >= tcSql.Length || !IsNameStart(tcSql[tnPos])) { return false; }
            return !maClausewords.Contains(tcSql.Substring(tnPos, NameEnd(tcSql, tnPos) - tnPos));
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
