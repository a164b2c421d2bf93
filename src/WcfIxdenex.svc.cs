/*
 * Overrides three operations of a WCF admin service and returns every result as a JSON string.
 * ObtenerOpcionesRuta builds a fixed menu of route report entries. ObtenerEjecucionRuta turns a
 * dash-separated date into a weekday and runs raw SQL through the entity context, merging the
 * customers planned for that route and weekday with the day's KPI and sales rows into map points.
 * Login accepts a type 'H' user by database password alone; otherwise it may consult Active
 * Directory, then requires a type 'D' user holding a matching privilege.
 */
using eSFAApi.Vertical;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.ServiceModel;

namespace eSFAApi
{
    /// <summary>
    /// With IncludeExceptionDetailInFaults set, details of any exception that escapes an operation
    /// are sent to the client inside the fault.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class WcfIxdenex : WcfEsfaAdmin
    {

        /// <summary>
        /// Builds seven entries in a fixed order, each with ControlId, Name, Description and
        /// Navegate, the last holding an image file name.
        /// </summary>
        public override string ObtenerOpcionesRuta(string user)
        {
            try
            {

                JArray opciones = new JArray();

                dynamic obj = new JObject();

                obj.ControlId = "btn_map_route_execution";
                obj.Name = "Ejecucion de Ruta";
                obj.Description = "Visualizar ejecucion de ruta en mapa";
                obj.Navegate = "ejecucion.png";

                opciones.Add(obj);

                // A fresh JObject is needed before each entry, because the one just added sits in
                // the array as the same instance, and setting its fields again would change that
                // entry.
                obj = new JObject();
                obj.ControlId = "btn_coverage_effectiveness_x_route";
                obj.Name = "Cobertura y Efectividad";
                obj.Description = "Cobertura de ruta y efectividad de venta";
                obj.Navegate = "cobertura.png";

                opciones.Add(obj);

                obj = new JObject();
                obj.ControlId = "btn_integrate_tabulate_x_route";
                obj.Name = "Integrar Tabular";
                obj.Description = "Resumen de ventas";
                obj.Navegate = "integrar.png";

                opciones.Add(obj);

                obj = new JObject();
                obj.ControlId = "btn_sales_x_family";
                obj.Name = "Ventas por Familia";
                obj.Description = "Visualizacion de ventas por agrupador";
                obj.Navegate = "familias.png";

                opciones.Add(obj);

                obj = new JObject();
                obj.ControlId = "btn_day1_execution";
                obj.Name = "Ejecucion Dia 1";
                obj.Description = "Indicadores de visitas 1";
                obj.Navegate = "ejecucion1.png";

                opciones.Add(obj);

                
                obj = new JObject();
                obj.ControlId = "btn_day2_execution";
                obj.Name = "Ejecucion Dia 2";
                obj.Description = "Indicadores de visitas 2";
                obj.Navegate = "ejecucion2.png";

                opciones.Add(obj);


                obj = new JObject();
                obj.ControlId = "btn_monthly_performance";
                obj.Name = "Desempeño Mensual";
                obj.Description = "Indicadores de venta mensuales";
                obj.Navegate = "performance.png";

                opciones.Add(obj);

                return JsonConvert.SerializeObject(opciones);

                }
            catch (Exception e)
            {
                // On failure the caller gets the bare exception message rather than a JSON array,
                // so clients must handle both shapes.
                return e.Message;
            }
        }

        public override string ObtenerEjecucionRuta(string idRuta, string fecha)
        {
            try
            {                

                // Expects year, month and day parts in that order; fewer than three parts throws
                // when indexed below, and the catch returns the message.
                string[] fechaPartes = fecha.Split('-');

                // The DayOfWeek cast yields 0 for Sunday through 6 for Saturday, and that number
                // is matched against DAY_ in the planned-route table.
                int dia = (int)new DateTime(Convert.ToInt16(fechaPartes[0]), Convert.ToInt16(fechaPartes[1]), Convert.ToInt16(fechaPartes[2])).DayOfWeek;

                using (var dataContext = new eSFAEntities())
                {
                    // tcxr holds the customers planned for the route on that weekday in week 1.
                    // The full outer join with tk (KPI rows for the route and date, left-joined to
                    // their sales) keeps visited customers that were not planned; for them the
                    // tcxr side is null, so fuera becomes 'Y'. ISNULL prefers the customer
                    // master's id and name but the sale's or KPI's coordinates. Only dia is
                    // written into the SQL text; route and date go in as parameters.
                    string queryRutaPlanificada = "SELECT ISNULL(tcxr.CUSTOMER_ID, tk.customer_id) CUSTOMER_ID, ISNULL(tc.name, tk.card_name) name, ISNULL(tk.latitude, tc.latitude) LATITUDE, ISNULL(tk.longitude, tc.longitude) LONGITUDE, tk.total_cash, tk.DOC_NUM, tk.SERIES, tk.SERIE_TYPE, tk.CANCELED, tk.doc_date, CASE WHEN tcxr.CUSTOMER_ID IS NULL THEN 'Y' ELSE 'N' END fuera "

                                                 + string.Format("FROM(SELECT * FROM T_CUSTOMERS_X_T_ROUTE WHERE ROUTE_ID = @p0 AND DAY_ = {0} and WEEK_ = {1}) tcxr ", dia, 1)

                                                 + "JOIN t_customer tc ON tcxr.customer_id = tc.customer_id "

                                                 + "FULL outer join (SELECT tkpi.customer_id, ISNULL(tks.LATITUDE, tkpi.latitude) LATITUDE, ISNULL(tks.LONGITUDE, tkpi.longitude) LONGITUDE, tks.doc_total total_cash, tks.DOC_NUM, tks.SERIES, tks.SERIE_TYPE, tks.CANCELED, ISNULL(tks.DOC_DATE, tkpi.curr_date) doc_date, tks.card_name FROM T_KEY_PERFORMANCE_INDICATORS tkpi LEFT JOIN t_kpi_sales tks ON tkpi.customer_id = tks.CARD_CODE "
                                                 + "WHERE tkpi.route_id = @p0 "
                                                 + "AND CAST(tkpi.curr_date as DATE) = CAST(@p1 AS DATE)) tk "

                                                 + "ON tcxr.CUSTOMER_ID = tk.customer_id "
                                                 ;

                    // The date parameter is the parts joined without separators, with month and
                    // day padded to two digits (a month part "3" becomes "03"), giving the
                    // unseparated form that CAST(@p1 AS DATE) reads. A null idRuta is sent as an
                    // empty string.
                    var rutaPlanificada = dataContext.Database.SqlQuery<KpiGeoposition>(queryRutaPlanificada, idRuta ?? string.Empty, fechaPartes[0] + fechaPartes[1].PadLeft(2, '0') + fechaPartes[2].PadLeft(2, '0')).ToList();

                    JArray jsonPuntos = new JArray();

                    // Agregar puntos de ruta
                    foreach (KpiGeoposition puntoRuta in rutaPlanificada)
                    {

                        // One point per result row, so a customer with several sales documents
                        // that day appears once per document.
                        dynamic puntoRutaJs = new JObject();

                        puntoRutaJs.CustomerId = puntoRuta.customer_id;
                        puntoRutaJs.Name = puntoRuta.name;
                        // A null document number leaves DocNum null; the "#" placeholders print no
                        // leading zeros.
                        puntoRutaJs.DocNum = puntoRuta.doc_num?.ToString("####");
                        puntoRutaJs.Series = puntoRuta.series;
                        puntoRutaJs.SerieType = puntoRuta.serie_type;
                        puntoRutaJs.Latitud = puntoRuta.latitude;
                        puntoRutaJs.Longitude = puntoRuta.longitude;
                        puntoRutaJs.Venta = puntoRuta.total_cash;
                        puntoRutaJs.Canceled = puntoRuta.canceled;
                        // "HH" is a 24-hour clock, so 13:05 and 01:05 show apart.
                        puntoRutaJs.DocDate = puntoRuta.doc_date?.ToString("dd/MM/yy HH:mm") ?? "";
                        // Carries the query's 'Y'/'N' flag, where 'Y' marks a row with no
                        // planned-route match.
                        puntoRutaJs.Fuera = puntoRuta.fuera;

                        jsonPuntos.Add(puntoRutaJs);
                    }

                    // An empty result serializes to an empty JSON array, not an error.
                    return JsonConvert.SerializeObject(jsonPuntos);
                }
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Tries the checks in a fixed order, and the first one that decides returns a JSON object
        /// with Exito set.
        /// </summary>
        public override string Login(UserT resultado)
        {
            dynamic obj = new JObject();

            try
            {

                // The plain password is run through Cifrar so the queries compare it with the
                // stored ciphered value.
                CriptografiaServicio srv = new CriptografiaServicio();

                using (var myDataContext = new eSFAEntities())
                {
                    // A type 'H' user with a matching password succeeds at once, without Active
                    // Directory or privilege checks.
                    var usuario = myDataContext.Database.SqlQuery<T_USER>("SELECT * FROM T_USER tu WHERE tu.USER_ID = @p0 AND tu.USER_TYPE = 'H' AND tu.PASSWORD = @p1", resultado.User ?? string.Empty, srv.Cifrar(resultado.Pass) ?? string.Empty).FirstOrDefault();

                    if (usuario != null)
                    {
                        obj.Exito = true;                        

                        return JsonConvert.SerializeObject(obj);
                    }                    

                    // The directory check runs only when UseAD is exactly "Y"; any other value
                    // skips straight to the type 'D' lookup.
                    if (ConfigurationManager.AppSettings["UseAD"] != null && ConfigurationManager.AppSettings["UseAD"] == "Y")
                    {
                        // The domain comes from the AD setting; a failed validation ends the login
                        // before the database is queried again.
                        using (PrincipalContext pc = new PrincipalContext(ContextType.Domain, ConfigurationManager.AppSettings["AD"]))
                        {
                            var loggedIn = pc.ValidateCredentials(resultado.User, resultado.Pass, ContextOptions.Negotiate);

                            if (!loggedIn)
                            {

                                obj.Exito = false;                                
                                return JsonConvert.SerializeObject(obj);
                            }                            
                        }
                    }

                    // Even after the directory accepts the credentials, a type 'D' row with the
                    // same ciphered password is still required.
                    usuario = myDataContext.Database.SqlQuery<T_USER>("SELECT * FROM T_USER tu WHERE tu.USER_ID = @p0 AND tu.USER_TYPE = 'D' AND tu.PASSWORD = @p1", resultado.User ?? string.Empty, srv.Cifrar(resultado.Pass) ?? string.Empty).FirstOrDefault();

                    if (usuario == null)
                    {
                        obj.Exito = false;                                                
                        return JsonConvert.SerializeObject(obj);
                    }

                    // Requires a role, linked through the user's company assignment, with a
                    // privilege starting with itm_mer_pro.
                    T_USER usuarioDistribuidor = myDataContext.Database.SqlQuery<T_USER>("SELECT tu.* FROM T_USER tu JOIN T_USER_X_T_SYSTEM_COMPANY tuxtsc ON tu.USER_ID = tuxtsc.USER_ID JOIN T_PRIV_X_ROLE tpxr ON tpxr.ROLE_ID = tuxtsc.ROLE_ID " +
                                                                                                   "WHERE tu.USER_ID = @p0 AND tu.USER_TYPE = 'D' and tpxr.PRIVILEGE_ID like 'itm_mer_pro%'", resultado.User ?? string.Empty).FirstOrDefault();

                    if(usuarioDistribuidor == null)
                    {
                        obj.Exito = false;                                                
                        return JsonConvert.SerializeObject(obj);
                    }

                    obj.Exito = true;                    
                    
                    return JsonConvert.SerializeObject(obj);
                }

            }
            catch (Exception e)
            {
                // Unlike the other two operations, a failure here still answers with JSON, adding
                // the exception text as Mensaje.
                obj.Exito = false;
                obj.Mensaje = e.Message;
                return JsonConvert.SerializeObject(obj);
            }
        }
    }
}
