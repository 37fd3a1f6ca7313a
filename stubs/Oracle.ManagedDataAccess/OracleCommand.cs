// Stand-in for ODP.NET's OracleCommand: rewrites the Oracle statement text for PostgreSQL 15 + orafce
// and binds :name placeholders by position, or by name when BindByName is set, as Oracle does.
// The rewrite also reads the literal '' as NULL and names the subqueries in FROM that Oracle lets go
// unnamed, which PostgreSQL 15 refuses.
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
            string lcPrevious = string.Empty;
            var laDerived = new Stack<bool>();
            int lnDerived = 0;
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
                    // In Oracle the empty string literal is NULL.
                    if (lcChar == '\'' && lnEnd - lnPos == 2) { loSql.Append("NULL"); }
                    else { loSql.Append(lcSql, lnPos, lnEnd - lnPos); }
                    lcPrevious = "'";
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
                    lcPrevious = ":";
                }
                else if (IsNameStart(lcChar) && (lnPos == 0 || (!IsNamePart(lcSql[lnPos - 1]) && lcSql[lnPos - 1] != '.')))
                {
                    lnEnd = NameEnd(lcSql, lnPos);
                    string lcWord = lcSql.Substring(lnPos, lnEnd - lnPos);
                    loSql.Append(lcWord);
                    lcPrevious = lcWord.ToLowerInvariant();
                    int lnNext = lnEnd;
                    while (lnNext < lcSql.Length && char.IsWhiteSpace(lcSql[lnNext])) { lnNext++; }
                    // Oracle's SYSDATE takes no parentheses; orafce's takes them.
                    if (lcWord.Equals("sysdate", StringComparison.OrdinalIgnoreCase) && (lnNext >= lcSql.Length || lcSql[lnNext] != '('))
                    {
                        loSql.Append("()");
                    }
                }
                else if (lcChar == '(')
                {
                    // A subquery right after FROM or JOIN is a derived table.
                    lnEnd = lnPos + 1;
                    loSql.Append(lcChar);
                    laDerived.Push((lcPrevious == "from" || lcPrevious == "join") && NextWord(lcSql, lnEnd) == "select");
                    lcPrevious = "(";
                }
                else if (lcChar == ')')
                {
                    lnEnd = lnPos + 1;
                    loSql.Append(lcChar);
                    // Oracle lets a derived table go without a name: one is given when no name follows.
                    if (laDerived.Count > 0 && laDerived.Pop() && UnnamedDerived(lcSql, lnEnd))
                    {
                        lnDerived++;
                        loSql.Append(" ora_derived" + lnDerived.ToString(CultureInfo.InvariantCulture));
                    }
                    lcPrevious = ")";
                }
                else
                {
                    lnEnd = lnPos + 1;
                    loSql.Append(lcChar);
                    if (!char.IsWhiteSpace(lcChar)) { lcPrevious = lcChar.ToString(); }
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

        // Words that may follow a table reference in place of its name.
        private static readonly HashSet<string> maClausewords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "where", "group", "order", "having", "union", "intersect", "minus", "except", "join", "inner", "left", "right",
            "full", "cross", "natural", "on", "using", "connect", "start", "fetch", "offset", "for", "model", "window"
        };

        private static string NextWord(string tcSql, int tnPos)
        {
            while (tnPos < tcSql.Length && (char.IsWhiteSpace(tcSql[tnPos]) || tcSql[tnPos] == '(')) { tnPos++; }
            return tnPos < tcSql.Length && IsNameStart(tcSql[tnPos]) ? tcSql.Substring(tnPos, NameEnd(tcSql, tnPos) - tnPos).ToLowerInvariant() : string.Empty;
        }

        private static bool UnnamedDerived(string tcSql, int tnPos)
        {
            while (tnPos < tcSql.Length && char.IsWhiteSpace(tcSql[tnPos])) { tnPos++; }
            if (tnPos < tcSql.Length && tcSql[tnPos] == '"') { return false; }
            string lcWord = tnPos < tcSql.Length && IsNameStart(tcSql[tnPos]) ? tcSql.Substring(tnPos, NameEnd(tcSql, tnPos) - tnPos) : string.Empty;
            return lcWord.Length == 0 || maClausewords.Contains(lcWord);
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
