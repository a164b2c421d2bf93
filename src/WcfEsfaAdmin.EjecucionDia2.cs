/*
 * Computes one route's daily execution figures for a year-month-day date and returns them as a
 * JSON string. ObtenerEjecucionDia2 runs six queries through one eSFAEntities context: the route's
 * customers scheduled for that weekday and week, all its customers, customers with KPI records
 * that day, customers with sales that month and that day, and that day's document totals. It then
 * compares these sets in memory to build counts, ratios and sums. Any exception instead yields a
 * JSON object with Exito false and the exception message.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.ServiceModel.Activation;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Newtonsoft.Json;
using System.Device.Location;
using Cytenor.Esfa.Modelo.Entidades;
using System.ServiceModel;
using System.DirectoryServices.AccountManagement;
using Newtonsoft.Json.Linq;

namespace eSFAApi
{
    /// <summary>
    /// Clase con las respuestas del WS
    /// </summary>
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        #region ObtenerEjecucionDia2

        public virtual string ObtenerEjecucionDia2(string routeId, string fecha)
        {
            // Fixed value, so the schedule query only matches rows whose WEEK_ is '1'.
            var week = "1";//1 semana ACTUAL 2 anterior

            // Declared outside the try so the catch can fill and serialize the same object;
            // dynamic lets properties be added by name.
            dynamic jsonresp = new JObject();
            try
            {
                // fecha must hold three hyphen-separated numeric parts; a null, short or
                // non-numeric value throws and ends in the catch.
                var splitedDate = fecha.Split('-');
                DateTime date = new DateTime(int.Parse(splitedDate[0]), int.Parse(splitedDate[1]), int.Parse(splitedDate[2]));

                using (eSFAEntities contexto = new eSFAEntities())
                {
                    // A null routeId becomes an empty string, bound as @p0 in every query below.
                    var routeParam = routeId ?? string.Empty;

                    string strsql = "SELECT * FROM T_CUSTOMERS_X_T_ROUTE tcxtr WHERE tcxtr.ROUTE_ID = @p0 ";
                    // DAY_ is compared with DayOfWeek as a number, Sunday 0 through Saturday 6.
                    strsql += string.Format(@"and tcxtr.DAY_ = '{0}' AND tcxtr.WEEK_ = '{1}' ", (int)date.DayOfWeek, week);

                    T_CUSTOMERS_X_T_ROUTE[] cxr = contexto.Database.SqlQuery<T_CUSTOMERS_X_T_ROUTE>(strsql, routeParam).ToArray();

                    // The date is rebuilt as a compact year-month-day string with zero padding, so
                    // month 3 and day 5 become 03 and 05; grouping makes each visited customer
                    // appear once.
                    strsql = @"select customer_id from t_key_performance_indicators ti where route_id = @p0 and "
                        + string.Format(@"CAST(ti.curr_date as DATE) = CAST('{0}' AS DATE) ", (splitedDate[0] + splitedDate[1].PadLeft(2, '0') + splitedDate[2].PadLeft(2, '0')))
                        + "group by ti.customer_id";

                    string[] vis = contexto.Database.SqlQuery<String>(strsql, routeParam).ToArray();

                    strsql = @"SELECT * FROM T_CUSTOMERS_X_T_ROUTE tcxtr WHERE tcxtr.ROUTE_ID = @p0 ";

                    // No day or week filter here: every customer on the route, used as the
                    // denominator for CoberturaClientesPorcentual.
                    T_CUSTOMERS_X_T_ROUTE[] cxrPermanente = contexto.Database.SqlQuery<T_CUSTOMERS_X_T_ROUTE>(strsql, routeParam).ToArray();

                    // The route id is matched against slp_code; this gives distinct customers with
                    // sales anywhere in that month.
                    strsql = @"select card_code from t_kpi_sales ti where slp_code = @p0 and "
                        + string.Format(@"YEAR(ti.doc_date) = {0} AND MONTH(ti.doc_date) = {1} ", splitedDate[0], splitedDate[1])
                        + "group by ti.card_code";

                    string[] cliPermanente = contexto.Database.SqlQuery<String>(strsql, routeParam).ToArray();

                    strsql = @"select card_code from t_kpi_sales ti where slp_code = @p0 and "
                        + string.Format(@"CAST(ti.doc_date as DATE) = CAST('{0}' AS DATE) ", (splitedDate[0] + splitedDate[1].PadLeft(2, '0') + splitedDate[2].PadLeft(2, '0')))
                        + "group by ti.card_code";

                    string[] cli = contexto.Database.SqlQuery<String>(strsql, routeParam).ToArray();

                    // Not grouped, so there is one value per sales document and the sums below
                    // cover every document of the day.
                    strsql = @"select doc_total from t_kpi_sales ti where slp_code = @p0 and "
                        + string.Format(@"CAST(ti.doc_date as DATE) = CAST('{0}' AS DATE) ", (splitedDate[0] + splitedDate[1].PadLeft(2, '0') + splitedDate[2].PadLeft(2, '0')));

                    decimal[] ven = contexto.Database.SqlQuery<decimal>(strsql, routeParam).ToArray();

                    jsonresp.VisitasAsignadas = cxr.Length.ToString();
                    // Visited customers are split by whether they are in the day's schedule; the
                    // two counts add up to VisitasRealizadas.
                    jsonresp.VisitasAsignadasRealizadas = vis.Where(x => cxr.Any(y => y.CUSTOMER_ID.Equals(x))).Count().ToString();
                    jsonresp.VisitasNoAsignadasRealizadas = vis.Where(x => !cxr.Any(y => y.CUSTOMER_ID.Equals(x))).Count().ToString();
                    jsonresp.VisitasRealizadas = vis.Length.ToString();
                    // For example, 8 visited against 10 scheduled gives 0.80; it can exceed 1
                    // because unscheduled visits are counted too, and a zero denominator yields
                    // "0".
                    jsonresp.CoberturaDeVisita = cxr.Length==0? "0": ((decimal)vis.Length / cxr.Length).ToString("F");
                    jsonresp.CoberturaDeClientes = cliPermanente.Length.ToString();
                    jsonresp.CoberturaClientesPorcentual = cxrPermanente.Length==0 ? "0" : ((decimal)cliPermanente.Length / cxrPermanente.Length).ToString("F");
                    jsonresp.VisitasEfectivas = cli.Length.ToString();
                    // Customers with sales that day over customers visited, e.g. 4 of 8 gives
                    // 0.50.
                    jsonresp.Efecividad = vis.Length==0 ? "0" : ((decimal)cli.Length / vis.Length).ToString("F");
                    // Average sales total per buying customer, e.g. 200 over 4 customers gives
                    // 50.00.
                    jsonresp.DropSize = cli.Length == 0 ? "0" : (ven.Sum()/ cli.Length).ToString("F");
                    jsonresp.VentaDiario = ven.Sum().ToString("F");

                    jsonresp.Exito = true;

                    return JsonConvert.SerializeObject(jsonresp, Newtonsoft.Json.Formatting.None);
                }
            }
            catch (Exception ex)
            {
                // Mensaje is only set on failure, so successful responses lack it.
                jsonresp.Exito = false;
                jsonresp.Mensaje = ex.Message;

                return JsonConvert.SerializeObject(jsonresp, Newtonsoft.Json.Formatting.None);
            }
        }
        #endregion

    }
}
