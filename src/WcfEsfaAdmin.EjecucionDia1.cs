/*
 * Builds a JSON day summary for one route and date from three raw SQL reads (visit KPIs, sales and
 * the event log), computing times, visit durations, sale amounts and a distance count. Each metric
 * falls back to "sin datos" when no row supplies a value. Any exception turns the reply into Exito
 * false with the exception message.
 */
using System;
using System.Device.Location;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cytenor.Esfa.Modelo.Entidades;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        public virtual string ObtenerEjecucionDia1(string routeId, string fecha)
        {
            // Being a dynamic JObject, each property assigned below becomes a JSON field in the
            // returned string.
            dynamic respuesta = new JObject();

            try
            {
                // Fewer than three dash-separated parts, or a null fecha, throws here and ends in
                // the catch. The second and third parts are padded to two digits, so a part of 5
                // becomes 05.
                var partesFecha = fecha.Split('-');
                // Fixed reference point for the one-kilometre sales count.
                var ixdenex = new GeoCoordinate(14.5600, -90.5500);

                using (var db = new eSFAEntities())
                {
                    // SqlQuery is deferred, so each query below re-runs its SQL on enumeration;
                    // all use must stay inside the using block. routeId is parameter {1}; sales
                    // carry the route as slp_code.
                    var kpis =
                        db.Database.SqlQuery<T_KEY_PERFORMANCE_INDICATORS>("select * from t_key_performance_indicators tkpi where " +
                                                                              "CAST(tkpi.curr_date as DATE) = CAST({0} AS DATE) and tkpi.route_id = {1}", partesFecha[0] + partesFecha[1].PadLeft(2, '0') + partesFecha[2].PadLeft(2, '0'), routeId);
                    var kpisSales =
                        db.Database.SqlQuery<t_kpi_sales>("select * from t_kpi_sales tkpi where " +
                                                                          "CAST(tkpi.doc_date as DATE) = CAST({0} AS DATE) and tkpi.slp_code = {1}", partesFecha[0] + partesFecha[1].PadLeft(2, '0') + partesFecha[2].PadLeft(2, '0'), routeId);
                    var kpiLog =
                        db.Database.SqlQuery<t_kpi_log>("select * from t_kpi_log tkpi where event_type <> 'NO_SALE' and CAST(tkpi.curr_date as DATE) = CAST({0} AS DATE) and tkpi.route_id = {1}", partesFecha[0] + partesFecha[1].PadLeft(2, '0') + partesFecha[2].PadLeft(2, '0'), routeId);

                    //Tiempo
                    respuesta.MarcaInicio = kpiLog.FirstOrDefault(x => x.EVENT_TYPE == "BEGIN_DAY")?.CURR_DATE?.ToString() ?? "sin datos";
                    //Venta
                    respuesta.PrimerPedido = kpisSales.OrderBy(x => x.DOC_DATE).FirstOrDefault()?.DOC_DATE?.ToString() ?? "sin datos";
                    respuesta.UltimoPedido = kpisSales.OrderByDescending(x => x.DOC_DATE).FirstOrDefault()?.DOC_DATE?.ToString() ?? "sin datos";
                    // There is no ordering here, so if several END_DAY rows exist, whichever one
                    // the query returns first is used.
                    respuesta.FinDeDia = kpiLog.FirstOrDefault(x => x.EVENT_TYPE == "END_DAY")?.CURR_DATE?.ToString() ?? "sin datos";

                    //Tiempo
                    respuesta.VisitaMasCorta = kpis.OrderBy(x => x.duration).FirstOrDefault()?.duration?.ToString("F") ?? "sin datos";
                    respuesta.VisitaMasLarga = kpis.OrderByDescending(x => x.duration).FirstOrDefault()?.duration?.ToString("F") ?? "sin datos";
                    // Rows with a null duration fail the comparison and are not counted.
                    respuesta.VisitasMenorATiempoX = kpis.Count(x => x.duration < 1).ToString();
                    // Average over nullable values skips nulls and yields null when there are no
                    // rows, which gives "sin datos".
                    respuesta.TiempoPromedioVisita = kpis.Average(x => x.duration)?.ToString("F") ?? "sin datos";

                    //Venta
                    respuesta.VentaMontoMasBajo = kpisSales.OrderBy(x => x.DOC_TOTAL).FirstOrDefault()?.DOC_TOTAL?.ToString("F") ?? "sin datos";
                    respuesta.VentaMontoMasAlto = kpisSales.OrderByDescending(x => x.DOC_TOTAL).FirstOrDefault()?.DOC_TOTAL?.ToString("F") ?? "sin datos";
                    // Unlike the other fields, this count is left as a number, so it serializes as
                    // a JSON number rather than a string.
                    respuesta.VentasMenorAMontoX = kpisSales.Count(x => x.DOC_TOTAL < 20);
                    // GetDistanceTo returns metres, so 1000 is one kilometre from ixdenex; a null
                    // LATITUDE or LONGITUDE converts to 0.
                    respuesta.Pedidos1Km = kpisSales.Select(x => new GeoCoordinate(Convert.ToDouble(x.LATITUDE), Convert.ToDouble(x.LONGITUDE))).Count(x => x.GetDistanceTo(ixdenex) < 1000) + "";

                    // This is reached only after every metric above has been computed.
                    respuesta.Exito = true;
                }
            }
            catch (Exception e)
            {
                // Fields assigned before the failing step stay in the reply alongside Exito false.
                respuesta.Exito = false;
                respuesta.Mensaje = e.Message;
            }

            return JsonConvert.SerializeObject(respuesta);
        }
    }
}
