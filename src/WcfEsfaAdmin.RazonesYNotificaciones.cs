using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;

namespace eSFAApi
{
    // NOTA: puede usar el comando "Rename" del menú "Refactorizar" para cambiar el nombre de clase "WcfEsfaAdmin" en el código y en el archivo de configuración a la vez.
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        /// <summary>
        /// Obtiene todas las razones de no venta de una ruta en una fecha determinada
        /// </summary>
        /// <param name="routeId">Id de la ruta a consultar</param>
        /// <param name="fecha">Fecha a consultar</param>
        /// <returns></returns>
        public virtual string ObtenerRazonesDeNoVenta(string routeId, string fecha)
        {
            dynamic objetoResultado = new JObject();
            var resultado = new JArray();

            try
            {
                // The input is expected as three dash-separated parts. Fewer parts, or a null
                // value, throw here, and the error is returned as Mensaje.
                string[] stringFecha = fecha.Split('-');

                using (var context = new eSFAEntities())
                {
                    //Se extraen las razones de no venta
                    string queryRazones =
                        "select tnsr.REASON_ID, tnsr.DESCRIPTION, COUNT(*) COUNT FROM t_kpi_log tkl JOIN T_NON_SALE_REASON tnsr ON CAST(tkl.DESCRIPTION AS DECIMAL) = tnsr.REASON_ID " +
                             "where tkl.event_type = 'NO_SALE' and tkl.route_id = {1} and " +
                            "CAST(tkl.curr_date as DATE) = CAST({0} AS DATE) " +
                            "GROUP BY tnsr.REASON_ID, tnsr.DESCRIPTION ";

                    // The date parts are rejoined as year, month and day with no separators, with
                    // month and day padded to two digits, so a month of 3 becomes 03. The result
                    // is sent as parameter {0} for the SQL cast to DATE; the route goes as {1}.
                    var query = context.Database.SqlQuery<Reason>(queryRazones, stringFecha[0] + stringFecha[1].PadLeft(2, '0') + stringFecha[2].PadLeft(2, '0'), routeId);


                    // An empty day is reported through the exception path, so the caller gets
                    // Exito false and this message rather than an empty list.
                    if (query == null || !query.Any())
                        throw new Exception("No hay informacion el dia de hoy para esta ruta");

                    foreach (Reason elemento in query)
                    {
                        //Se documentan las razones de no venta en el objeto del resultado
                        dynamic razon = new JObject();
                        razon.IdRazon = elemento.REASON_ID;
                        razon.Descripcion = elemento.DESCRIPTION;
                        razon.Cantidad = elemento.COUNT;
                        // Each share is the reason's count over the sum of all counts for the route's day,
                        // rounded to two decimals before formatting. For example, 3 of 7 gives
                        // 0.428…, which rounds to 0.43 and formats as 43.00 % (the separator
                        // depends on the server culture). The rounding happens first, so shares
                        // never carry more than whole percents.
                        razon.Porcentaje = Math.Round(((decimal)elemento.COUNT / query.Sum(x => x.COUNT)), 2).ToString("P");
                        resultado.Add(razon);
                    }

                    objetoResultado.RazonesDeNoVenta = resultado;
                    objetoResultado.Exito = true;
                }
            }
            catch (Exception ex)
            {
                // Every failure, including database errors, comes back as JSON with Exito false
                // instead of a service fault.
                objetoResultado.Exito = false;
                objetoResultado.Mensaje = ex.Message;
            }

            return JsonConvert.SerializeObject(objetoResultado, Formatting.None);
        }

        /// <summary>
        /// Obtiene todas las Notificaciones
        /// </summary>
        /// <param name="userId">Id del Usurio a consultar</param>
        /// <param name="fecha">Fecha a consultar</param>
        /// <returns></returns>
        public virtual string ObtenerNotificaciones(string userId, string fecha)
        {
            dynamic objetoResultado = new JObject();
            var resultado = new JArray();

            try
            {
                // This follows the same date parsing rules and failure behaviour as the reasons
                // report.
                string[] stringFecha = fecha.Split('-');

                using (var context = new eSFAEntities())
                {
                    //Se extraen las notificaciones
                    string queryNotificaciones =
                        "SELECT ID, MESSAGE, CREATE_DATE, USER_ID, DELIVERED FROM T_NOTIFICATION " +
                             "WHERE USER_ID = {0} AND DELIVERED = 'N' AND " +
                             "CAST(create_date as DATE) = CAST({1} AS DATE) ";

                    foreach (T_NOTIFICATION notificacion in context.Database.SqlQuery<T_NOTIFICATION>(queryNotificaciones, userId, stringFecha[0] + stringFecha[1].PadLeft(2, '0') + stringFecha[2].PadLeft(2, '0')))
                        resultado.Add(JObject.FromObject(notificacion));

                    objetoResultado.Notificaciones = resultado;
                    objetoResultado.Exito = true;
                }
            }
            catch (Exception ex)
            {
                objetoResultado.Exito = false;
                objetoResultado.Mensaje = ex.Message;
            }

            return JsonConvert.SerializeObject(objetoResultado, Formatting.None);
        }
    }
}
