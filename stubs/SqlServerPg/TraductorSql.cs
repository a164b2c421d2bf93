// Reemplazo de SQL Server (ver README): reescribe las pocas formas de T-SQL que PostgreSQL no lee.
using System.Text.RegularExpressions;

namespace SqlServerPg
{
    public static class TraductorSql
    {
        private static readonly Regex Identidad = new Regex(
            @"\s*SELECT \[(\w+)\]\s+FROM \[\w+\]\.\[\w+\]\s+WHERE @@ROWCOUNT > 0 AND \[\1\] = scope_identity\(\)");
        private static readonly Regex Corchetes = new Regex(@"\[(\w+)\]");
        private static readonly Regex Insert = new Regex(@"\bINSERT (?="")");
        private static readonly Regex DateDiff = new Regex(@"\bDATEDIFF\s*\(\s*(\w+)\s*,", RegexOptions.IgnoreCase);
        private static readonly Regex TruncarFecha = new Regex(
            @"convert\s*\(\s*datetime2?\s*,\s*convert\s*\(\s*varchar\s*\(\s*255\s*\)\s*,\s*(.+?)\s*,\s*102\s*\)\s*,\s*102\s*\)");
        private static readonly Regex Top = new Regex(@"\bTOP\s*(?:\(\s*(\d+)\s*\)|(\d+))", RegexOptions.IgnoreCase);

        public static string Traducir(string sql)
        {
            sql = Identidad.Replace(sql, ";SELECT lastval() AS \"$1\"");
            sql = Corchetes.Replace(sql, m => "\"" + m.Groups[1].Value.ToLowerInvariant() + "\"");
            sql = Insert.Replace(sql, "INSERT INTO ");
            sql = DateDiff.Replace(sql, "datediff('$1',");
            sql = TruncarFecha.Replace(sql, "date_trunc('day', $1)");

            // TOP n pasa a LIMIT n al final de su propia consulta: el primer parentesis que cierra uno abierto antes.
            for (var m = Top.Match(sql); m.Success; m = Top.Match(sql))
            {
                sql = sql.Remove(m.Index, m.Length);
                int nivel = 0, fin = m.Index;
                for (; fin < sql.Length; fin++)
                {
                    if (sql[fin] == '(')
                        nivel++;
                    else if (sql[fin] == ')' && nivel-- == 0)
                        break;
                }
                // Only these patterns are rewritten and any other T-SQL reaches PostgreSQL
                // unchanged; for SELECT * FROM (SELECT TOP 5 a FROM t) x the scan stops at the
                // inner closing parenthesis, so " LIMIT 5 " lands just before it, and with no such
                // parenthesis it goes at the end.
                sql = sql.Insert(fin, " LIMIT " + (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value) + " ");
            }
            return sql;
        }
    }
}
