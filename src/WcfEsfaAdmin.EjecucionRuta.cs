/*
 * Builds a JSON list of one route's visits on one day. A route id and a dash-separated
 * year-month-day string become parameters of a raw SQL query. The query merges sales documents
 * with "NO_SALE" log events for that route and date, and orders them by document time. Each row
 * becomes a JObject with display-ready fields, and the array is serialized compactly. Any
 * exception returns its message string instead of JSON.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        public virtual string ObtenerEjecucionRuta(string idRuta, string fecha)
        {
            try
            {
                string[] partesFecha = fecha.Split('-');
                using (eSFAEntities contexto = new eSFAEntities())
                {
                    // Month and day are padded to two digits, so a part "3" becomes "03", giving
                    // the compact yyyyMMdd form that the query casts to DATE; a string with fewer
                    // than three parts throws and ends in the catch.
                    string fechaConsulta = partesFecha[0] + partesFecha[1].PadLeft(2, '0') + partesFecha[2].PadLeft(2, '0');
                    string consulta = "SELECT CUSTOMER_ID, NAME, LATITUDE, LONGITUDE, TOTAL_CASH, DOC_NUM, SERIES, SERIE_TYPE, CANCELED, DOC_DATE FROM (" +
                        "SELECT tks.CARD_CODE CUSTOMER_ID, tc.NAME, tks.LATITUDE, tks.LONGITUDE, tks.doc_total TOTAL_CASH, tks.DOC_NUM, tks.SERIES, tks.SERIE_TYPE, tks.CANCELED, tks.DOC_DATE " +
                        "FROM t_kpi_sales tks JOIN t_customer tc ON tks.CARD_CODE = tc.customer_id " +
                        "WHERE tks.SLP_CODE = @idRuta " +
                        "AND CAST(tks.DOC_DATE as DATE) = CAST(@fecha AS DATE) " +
                        "UNION SELECT tkl.CUSTOMER_ID, tc.NAME, tkl.LATITUDE, tkl.LONGITUDE, NULL TOTAL_CASH, NULL DOC_NUM, tnsr.DESCRIPTION SERIES, NULL SERIE_TYPE, NULL CANCELED, tkl.CURR_DATE DOC_DATE " +
                        "FROM t_kpi_log tkl JOIN T_CUSTOMER tc ON tkl.CUSTOMER_ID = tc.CUSTOMER_ID " +
                        "LEFT JOIN T_NON_SALE_REASON tnsr ON tkl.DESCRIPTION = tnsr.REASON_ID " +
                        "WHERE tkl.ROUTE_ID = @idRuta " +
                        "AND CAST(tkl.CURR_DATE as DATE) = CAST(@fecha AS DATE) " +
                        "AND tkl.EVENT_TYPE = 'NO_SALE') A ORDER BY DOC_DATE ";

                    // The query runs only when the loop below enumerates it, so that loop must
                    // stay inside the using block while the context is open. A null route id is
                    // sent as an empty string.
                    IEnumerable<KpiGeoposition> registros = contexto.Database.SqlQuery<KpiGeoposition>(
                        consulta,
                        new SqlParameter("@idRuta", idRuta ?? string.Empty),
                        new SqlParameter("@fecha", fechaConsulta));

                    JArray resultados = new JArray();
                    foreach (KpiGeoposition item in registros)
                    {
                        dynamic registro = new JObject();
                        registro.CustomerId = item.customer_id;
                        registro.Name = item.name;
                        // The "####" custom format prints only significant digits, so 42 becomes
                        // "42" and 0 becomes an empty string.
                        registro.DocNum = item.doc_num.HasValue ? item.doc_num.Value.ToString("####") : null;
                        registro.Series = item.series;
                        registro.SerieType = item.serie_type;
                        registro.Latitud = item.latitude;
                        registro.Longitude = item.longitude;
                        registro.Venta = item.total_cash;
                        registro.Canceled = item.canceled;
                        // "HH" is a 24-hour clock, so morning and evening times show apart.
                        string fechaDocumento = item.doc_date.HasValue ? item.doc_date.Value.ToString("dd/MM/yy HH:mm") : null;
                        // Rows without a date get fixed placeholder text instead of null, so
                        // DocDate is always a string.
                        if (fechaDocumento == null)
                        {
                            fechaDocumento = "sin datos";
                        }
                        registro.DocDate = fechaDocumento;
                        resultados.Add(registro);
                    }

                    return JsonConvert.SerializeObject(resultados, Formatting.None);
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }
    }
}
