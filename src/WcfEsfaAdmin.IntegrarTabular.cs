/*
 * Builds a compact JSON summary of one route's sales for one calendar day and returns it as a
 * string. It reads the latest key-indicator row for the route and date. It also gets the top
 * products by summed line total, once for invoices (DOC_TYPE 'I') and once for orders (DOC_TYPE
 * 'O'). Any failure is caught and reported as Exito false with the exception message.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using System;
using System.Configuration;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Runtime.Serialization.Json;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        public virtual string ObtenerIntegrarTabular(string routeId, string fecha)
        {

            dynamic response = new JObject();
            JArray lstVentasFacturas = new JArray();
            JArray lstVentasPedidos = new JArray();

            try
            {
                // fecha must be year-month-day separated by '-'. Too few parts, non-numeric parts,
                // an impossible date or a null fecha all throw here and end up in the catch below.
                string[] lstFecha = fecha.Split('-');
                DateTime dtfecha = new DateTime(int.Parse(lstFecha[0]), int.Parse(lstFecha[1]), int.Parse(lstFecha[2]));
                // Builds a yyyyMMdd string; for example, month "3" and day "7" become "0307" after
                // the year, so SQL Server's CAST to DATE reads it the same way whatever the
                // language settings.
                string fechaSql = lstFecha[0] + lstFecha[1].PadLeft(2, '0') + lstFecha[2].PadLeft(2, '0');


                // The context stays open until the lazy product queries below are enumerated, so
                // the response must be built inside this block.
                using (eSFAEntities entities = new eSFAEntities())
                {

                    //Se obtienen datos clave
                    T_KEY_PERFORMANCE_INDICATORS indicadores = entities.T_KEY_PERFORMANCE_INDICATORS.Where(x => DbFunctions.TruncateTime(x.curr_date) == DbFunctions.TruncateTime(dtfecha) && x.route_id.Equals(routeId)).OrderByDescending(x => x.curr_date).FirstOrDefault();


                    //Se obtienen las ventas mas altas por productos en facturas
                    string sql = "SELECT ITEM_CODE, ti.LINE_TOTAL, ti1.description DESCRIPTION FROM " +
                    $"(SELECT top {ConfigurationManager.AppSettings["productostop"]} tir.ITEM_CODE, SUM(tir.LINE_TOTAL) LINE_TOTAL " +
                    "FROM t_kpi_sales ti JOIN t_kpi_sales_row tir ON ti.DOC_ENTRY = tir.DOC_ENTRY " +
                    "WHERE ti.SLP_CODE = @routeId AND ti.DOC_TYPE = 'I' AND CAST(ti.DOC_DATE as DATE) = CAST(@fecha AS DATE) " +
                    "GROUP BY tir.ITEM_CODE) ti JOIN T_ITEM ti1 ON ti.ITEM_CODE = ti1.item_id ";

                    // SqlQuery is deferred: nothing runs until the foreach below enumerates it.
                    // The TOP count is pasted from the "productostop" app setting, not passed as a
                    // parameter.
                    var lstProductosMasVendidosFactura = entities.Database.SqlQuery<TopProducto>(sql,
                        new SqlParameter("@routeId", (object)routeId ?? DBNull.Value),
                        new SqlParameter("@fecha", fechaSql));

                    //Se obtienen las ventas mas altas por productos en pedidos
                    sql = "SELECT ITEM_CODE, ti.LINE_TOTAL, ti1.description DESCRIPTION FROM " +
                    $"(SELECT top {ConfigurationManager.AppSettings["productostop"]} tir.ITEM_CODE, SUM(tir.LINE_TOTAL) LINE_TOTAL " +
                    "FROM t_kpi_sales ti JOIN t_kpi_sales_row tir ON ti.DOC_ENTRY = tir.DOC_ENTRY " +
                    "WHERE ti.SLP_CODE = @routeId AND ti.DOC_TYPE = 'O' AND CAST(ti.DOC_DATE as DATE) = CAST(@fecha AS DATE) " +
                    "GROUP BY tir.ITEM_CODE) ti JOIN T_ITEM ti1 ON ti.ITEM_CODE = ti1.item_id ";


                    // New SqlParameter objects are created because a parameter cannot belong to
                    // two commands.
                    var lstProductosMasVendidosPedido = entities.Database.SqlQuery<TopProducto>(sql,
                        new SqlParameter("@routeId", (object)routeId ?? DBNull.Value),
                        new SqlParameter("@fecha", fechaSql));


                    // If no indicator row exists, this throws before either product query is
                    // enumerated, so they never hit the database.
                    if (indicadores == null)
                        throw new Exception("No hay informacion el dia de hoy para esta ruta");

                    //Se construyen las clases JSON
                    foreach (TopProducto item in lstProductosMasVendidosFactura)
                    {
                        // Only the code and summed total are copied; the queried DESCRIPTION is
                        // dropped.
                        dynamic temp = new JObject();
                        temp.IdProducto = item.ITEM_CODE;
                        temp.SumaVentas = item.LINE_TOTAL;
                        lstVentasFacturas.Add(temp);
                    }

                    foreach (TopProducto item in lstProductosMasVendidosPedido)
                    {
                        dynamic temp = new JObject();
                        temp.IdProducto = item.ITEM_CODE;
                        temp.SumaVentas = item.LINE_TOTAL;
                        lstVentasPedidos.Add(temp);
                    }




                    response.DropSizeInvoices = indicadores.drop_size_invoices;
                    response.DropSizeSaleOrders = indicadores.drop_size_sale_orders;
                    response.TotalInvoices = indicadores.total_invoices;
                    response.TotalSaleOrders = indicadores.total_sale_orders;
                    response.TotalCash = indicadores.total_cash;
                    response.TotalChecks = indicadores.total_checks;
                    response.TotalDeposits = indicadores.total_deposits;
                    response.ArticulosVentasFacturas = lstVentasFacturas;
                    response.ArticulosVentasPedidos = lstVentasPedidos;
                    response.Exito = true;

                }
            }
            catch (Exception ex)
            {
                // Properties are assigned only after both loops succeed, so a failure response
                // carries just Exito and Mensaje.
                response.Exito = false;
                response.Mensaje = ex.Message;
            }

            // Serialized on one line, with property names exactly as assigned on the dynamic
            // object.
            return JsonConvert.SerializeObject(response, Formatting.None);
        }
    }
}
