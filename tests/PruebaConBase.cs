/*
 * Base class for the tests. Because xUnit builds a new test class for each test, the constructor
 * empties every table the tests touch, and RESTART IDENTITY resets their sequences. Parallel runs
 * are turned off for the whole assembly because all tests share one database. The helpers open a
 * new eSFAEntities context for each call.
 */
using System.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using Newtonsoft.Json.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Cada prueba empieza con las tablas vacias y pone sus propias filas, por el mismo proveedor que usa el programa.
    /// </summary>
    public abstract class PruebaConBase
    {
        protected PruebaConBase()
        {
            Sql("TRUNCATE TABLE T_ROUTE, T_ROUTE_X_T_CAT_USER, T_USER, T_USER_X_T_SYSTEM_COMPANY, T_PRIV_X_ROLE, T_SYSTEM_COMPANY, " +
                "T_ESFA_LICENSES, T_CUSTOMER, T_CUSTOMERS_X_T_ROUTE, T_KEY_PERFORMANCE_INDICATORS, t_kpi_sales, t_kpi_sales_row, " +
                "t_kpi_log, T_NON_SALE_REASON, T_ITEM, T_SALE_GOAL_X_SKU, T_SALE_GOAL_X_SKU_PARAM, T_SALE_GOAL_SKU, T_NOTIFICATION, " +
                "T_SHIPMENT_PRIORITY RESTART IDENTITY");
        }

        /// <summary>
        /// Values are passed as parameters, in the same order as the placeholders.
        /// </summary>
        protected static void Sql(string sql, params object[] valores)
        {
            using (var db = new eSFAEntities())
                db.Database.ExecuteSqlCommand(sql, valores);
        }

        protected static T Consultar<T>(string sql, params object[] valores)
        {
            using (var db = new eSFAEntities())
                return db.Database.SqlQuery<T>(sql, valores).Single();
        }

        /// <summary>
        /// Inserta una fila: las propiedades del objeto son las columnas.
        /// </summary>
        protected static void Insertar(string tabla, object fila)
        {
            var columnas = fila.GetType().GetProperties();
            // Table and column names are written into the text, and only the values are
            // parameters: new { A = 1, B = "x" } becomes INSERT INTO t (A, B) VALUES (@p0, @p1)
            // with 1 and "x".
            Sql($"INSERT INTO {tabla} ({string.Join(", ", columnas.Select(c => c.Name))}) " +
                $"VALUES ({string.Join(", ", columnas.Select((c, i) => "@p" + i))})",
                columnas.Select(c => c.GetValue(fila)).ToArray());
        }

        /// <summary>
        /// Returns a dynamic JToken, so tests can read properties, indexes and Count and cast them
        /// to plain types.
        /// </summary>
        protected static dynamic Json(string respuesta) => JToken.Parse(respuesta);
    }
}
