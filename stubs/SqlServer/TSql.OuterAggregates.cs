// Stand-in for SQL Server: a subquery that takes an outer aggregate, rewritten so that SQLite runs it.
using System.Collections.Generic;

namespace SqlServerStandIn
{
    internal static partial class TSql
    {
        private static readonly HashSet<string> mAggregates = new HashSet<string> { "MAX", "MIN", "SUM", "COUNT", "AVG" };

        /// <summary>
        /// A subquery whose WHERE takes an aggregate of the outer query, such as
        /// (SELECT Name FROM A WHERE A.ID = MAX(C.ID)), is one SQLite runs only as an aggregate
        /// query itself: with no aggregate of its own (and no GROUP BY or HAVING) it gets GROUP BY 1,
        /// which keeps its rows.
        /// </summary>
        private static void OuterAggregates(List<Token> pTokens)
        {
            for (int i = 0; i < pTokens.Count; i++)
            {
                if (pTokens[i].Value != "(") continue;
                int select = NextWord(pTokens, i + 1);
                if (select >= pTokens.Count || !pTokens[select].Is("SELECT")) continue;
                int close = Close(pTokens, i);
                int depth = 0;
                int where = -1, end = close;
                bool own = false, outer = false, grouped = false;
                for (int j = select + 1; j < close; j++)
                {
                    if (pTokens[j].Value == "(") depth++;
                    else if (pTokens[j].Value == ")") depth--;
                    else if (depth != 0) continue;
                    else if (pTokens[j].Is("WHERE")) where = j;
                    else if (pTokens[j].Is("GROUP") || pTokens[j].Is("HAVING")) grouped = true;
                    else if ((pTokens[j].Is("ORDER") || pTokens[j].Is("LIMIT")) && end == close) end = j;
                    else if (pTokens[j].Kind == Kind.Word && mAggregates.Contains(pTokens[j].Upper) && NextWord(pTokens, j + 1) < close && pTokens[NextWord(pTokens, j + 1)].Value == "(")
                    {
                        if (where < 0) own = true;
                        else outer = true;
                    }
                }
                if (outer && !own && !grouped)
                {
                    pTokens.Insert(end, T(Kind.Word, " GROUP BY 1 "));
                }
            }
        }
    }
}
