/*
 * Builds a JSON summary of one route's sales totals per product family for one day. It runs a raw
 * SQL aggregate through the Entity Framework context and copies each row into a JSON array.
 * Success and failure both come back as a serialized object, with Exito showing which happened.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        public virtual string ObtenerVentasPorFamilia(string routeId, string fecha)
        {
            dynamic respuesta = new JObject();
            JArray producto = new JArray();
            try
            {
                // The date is expected as year-month-day separated by dashes; with fewer than
                // three parts, the indexing below throws and the catch reports it.
                var fechaDesglosada = fecha.Split('-');
                using (var context = new eSFAEntities())
                {
                    // The LEFT JOIN keeps families that have no matching t_item row, which then
                    // get a null description.
                    var sql = "SELECT tir.FAMILY_ID FAMILY_ID, ti1.family_dsc DESCRIPTION, SUM(tir.LINE_TOTAL) LINE_TOTAL "
                        + "FROM t_kpi_sales ti "
                        + "JOIN t_kpi_sales_row tir "
                        + "ON ti.DOC_ENTRY = tir.DOC_ENTRY "
                        + "LEFT JOIN "
                        + "(SELECT DISTINCT family_id, family_dsc "
                        + "FROM t_item"
                        + ") ti1 "
                        + "ON tir.FAMILY_ID = ti1.family_id "
                        + "WHERE ti.SLP_CODE = {0} AND CAST(ti.DOC_DATE as DATE) = CAST({1} AS DATE) "
                        + "GROUP BY tir.FAMILY_ID, ti1.family_dsc ";

                    // Month and day are padded to two digits, so "5" becomes "05", giving an
                    // eight-digit string.
                    var listado = context.Database.SqlQuery<TopProducto>(sql, routeId, fechaDesglosada[0] + fechaDesglosada[1].PadLeft(2, '0') + fechaDesglosada[2].PadLeft(2, '0'));

                    // No rows is treated as an error, so the caller receives Exito false with this
                    // message.
                    if (listado == null || !listado.Any()) throw new Exception("No hay informacion el dia de hoy para esta ruta");

                    foreach (var item in listado)
                    {
                        dynamic jsonItem = new JObject();

                        jsonItem.IdFamilia = item.FAMILY_ID;
                        jsonItem.Descripcion = item.DESCRIPTION;
                        jsonItem.SumaVentas = item.LINE_TOTAL;

                        producto.Add(jsonItem);
                    }
                    ///Se empaqueta la lista en el objeto de salida
                    respuesta.ArticulosVentasFacturas = producto;
                    respuesta.Exito = true;
                    return JsonConvert.SerializeObject(respuesta, Formatting.None);
                }
            }
            catch (Exception ex)
            {
                // Any exception, from parsing, the database or the empty check, ends here.
                respuesta.Exito = false;
                respuesta.Mensaje = ex.Message;
                return JsonConvert.SerializeObject(respuesta, Formatting.None);
            }
        }
    }
}
