/*
 * Builds a JSON report of a route's sales against its monthly goals for the month named in a date
 * string. Three raw SQL queries run in turn through one context: global parameters for the month,
 * the SKU-to-group table, and per-SKU goals joined to summed sales for the route. From these it
 * derives progress and projection ratios per SKU (split into innovation and top groups), per
 * family and for the whole route. It then copies them into a dynamic response with an Exito flag.
 * Any failure, including missing data, is reported as Exito false with the exception message
 * instead of being thrown.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;

namespace eSFAApi
{
	public partial class WcfEsfaAdmin: IWcfEsfaAdmin
    {
        /// <summary>
        /// Always returns serialized JSON, never throws; routeId is used both as the goal table's
        /// route and as the sales document's salesperson code.
        /// </summary>
        public virtual string ObtenerVentasPorObjetivo(string routeId, string fecha)
        {
            dynamic response = new JObject();
            JArray skus = new JArray();
            JArray innovacion = new JArray();
            JArray top = new JArray();

            try
            {
                // Only the first two dash-separated parts are read as year and month, so
                // "2024-03-15" gives year 2024 and month 3; a null, short or non-numeric fecha
                // throws and ends in the catch block.
                var arrfecha = fecha.Split('-');
                var anio = int.Parse(arrfecha[0]);
                var mes = int.Parse(arrfecha[1]);
                using (var _context = new eSFAEntities())
                {
                    var sqlQuery = "select * from T_SALE_GOAL_X_SKU_PARAM where [year] = @p0 AND [MONTH] = @p1";
                    // Parameters bind by position to @p0, @p1 and so on, in the order passed.
                    var parametrosGlobales = _context.Database.SqlQuery<T_SALE_GOAL_X_SKU_PARAM>(sqlQuery, anio, mes);

                    sqlQuery = "select * from T_SALE_GOAL_SKU where [year] = @p0 AND [MONTH] = @p1";
                    var grupoProductos = _context.Database.SqlQuery<T_SALE_GOAL_SKU>(sqlQuery, anio, mes);
                   
                    // The left join keeps every SKU with a goal for the route, also those with no
                    // sale in the month, so they count in every total.
                    sqlQuery = "SELECT tsg.RUTA, tsg.FAMILIA, tsg.SKU, tsg.SKUD DESCRIPCION, tsg.VENTA, tsg.OBJETIVO FROM " +
                        "(SELECT * FROM T_SALE_GOAL_X_SKU tsg WHERE tsg.ruta = @p0 AND tsg.[year] = @p1 AND tsg.[MONTH] = @p2) tsg LEFT JOIN " +                        
                        "(select ti.ITEM_CODE, SUM(ti.LINE_TOTAL) VENTA from t_kpi_sales_row ti JOIN t_kpi_sales tks ON ti.DOC_ENTRY = tks.DOC_ENTRY " +
                        "where tks.slp_code = @p0 and YEAR(tks.doc_date) = @p1 AND MONTH(tks.doc_date) = @p2 " +
                        "group by ti.ITEM_CODE) tks ON tsg.SKU = tks.ITEM_CODE";

                    // Result columns map by name onto SaleGoalSku; VENTA comes back null for SKUs
                    // with no sales row.
                    var dataResult = _context.Database.SqlQuery<SaleGoalSku>(sqlQuery, routeId, anio, mes);
                    // Each Any call runs its query against the database; all three sets must have
                    // rows, otherwise the fallback message is returned.
                    if (dataResult != null && dataResult.Any() && parametrosGlobales != null && parametrosGlobales.Any() && grupoProductos != null && grupoProductos.Any())
                    {
                        // A missing item or a value that is not an integer both fall back to 0.
                        var diasEfectivos = int.TryParse(parametrosGlobales
                            .FirstOrDefault(x => x.ITEM.Equals("DIAS_EFECTIVOS"))?.VALUE, out int _diasEfectivos) ? _diasEfectivos : 0;
                        var diasProgramados = int.TryParse(parametrosGlobales
                            .FirstOrDefault(x => x.ITEM.Equals("DIAS_PROGRAMADOS"))?.VALUE, out int _diasProgramados) ? _diasProgramados : 0;
                        var factorTa = int.TryParse(parametrosGlobales
                            .FirstOrDefault(x => x.ITEM.Equals("FACTOR_TA"))?.VALUE, out int _factorTA) ? _factorTA : 0;

                        // The zero check makes every ratio below divide by a nonzero day ratio.
                        if (diasEfectivos == 0 || diasProgramados == 0 || factorTa == 0)
                            throw new Exception("No hay parametros globales para calcular indicadores");

                        // A SKU is treated as innovation when the group table lists it with TYPE
                        // INNOVACION; a SKU listed under both types appears in both arrays.
                        var skusInnovacion = dataResult
                            .Where(x => grupoProductos.Any(y => y.TYPE.Equals("INNOVACION") && y.SKU.Equals(x.SKU)))
                            .Select(x =>
                            new SaleGoalSku
                            {
                                SKU = x.SKU,
                                DESCRIPCION = x.DESCRIPCION,
                                VENTA = x.VENTA,
                                OBJETIVO = x.OBJETIVO,
                                AVANCE =  x.OBJETIVO == 0 ? 0 : x.VENTA / x.OBJETIVO,
                                PROYECCION = diasEfectivos != 0 && diasProgramados != 0 ?
                                    ((x.OBJETIVO == 0 ? 0 : x.VENTA / x.OBJETIVO) / ((decimal)diasEfectivos / diasProgramados)) : 0
                            }).ToArray();

                        var skusTop = dataResult
                            .Where(x => grupoProductos.Any(y => y.TYPE.Equals("TOP") && y.SKU.Equals(x.SKU)))
                            .Select(x =>
                            new SaleGoalSku
                            {
                                SKU = x.SKU,
                                DESCRIPCION = x.DESCRIPCION,
                                VENTA = x.VENTA,
                                OBJETIVO = x.OBJETIVO,
                                AVANCE =  x.OBJETIVO == 0 ? 0 : x.VENTA / x.OBJETIVO,
                                PROYECCION = diasEfectivos != 0 && diasProgramados != 0 ?
                                    ((x.OBJETIVO == 0 ? 0 : x.VENTA / x.OBJETIVO) / ((decimal)diasEfectivos / diasProgramados)) : 0
                            }).ToArray();

                        // Sum skips null VENTA values, so a family whose SKUs have no sales still
                        // gets a total, and its AVANCE is 0 rather than null.
                        var familias = dataResult
                            .GroupBy(x => x.FAMILIA)
                            .Select(x => new SaleGoalSku
                            {
                                FAMILIA = x.Key,
                                VENTA = x.Sum(y => y.VENTA),
                                OBJETIVO = x.Sum(y => y.OBJETIVO)
                            })
                            .Select(sku => {

                                // A zero goal yields 0 instead of a division error; a null goal
                                // makes the comparison false and leaves AVANCE null.
                                sku.AVANCE = sku.OBJETIVO == 0 ? 0 : sku.VENTA / sku.OBJETIVO;
                                sku.PROYECCION = diasEfectivos != 0 && diasProgramados != 0 ?
                                    sku.AVANCE / ((decimal)diasEfectivos / diasProgramados) : 0;

                                return sku;
                            })
                            .ToArray();

                        // All rows share the queried route, so grouping by RUTA yields a single
                        // route-wide total, taken by FirstOrDefault.
                        var result = dataResult.GroupBy(x => x.RUTA)
                            .Select(x => new SaleGoalSku
                            {
                                VENTA = x.Sum(y => y.VENTA),
                                OBJETIVO = x.Sum(y => y.OBJETIVO)
                            })
                            .Select(sku => {
                                sku.AVANCE = sku.OBJETIVO == 0 ? 0 : sku.VENTA / sku.OBJETIVO;
                                sku.PROYECCION = diasEfectivos != 0 && diasProgramados != 0 ?
                                    sku.AVANCE / ((decimal)diasEfectivos / diasProgramados) : 0;

                                return sku;
                            }).FirstOrDefault();

                        // Values are written as strings formatted with "F" (fixed-point, current
                        // culture's default decimals), while Proyeccion stays numeric.
                        foreach (SaleGoalSku item in skusTop)
                        {
                            dynamic _top = new JObject();
                            _top.Sku = item.SKU;
                            _top.Descripcion = item.DESCRIPCION;
                            // A null VENTA stays null through the ?. operator and is serialized as
                            // JSON null.
                            _top.Venta = item.VENTA?.ToString("F");
                            _top.Objetivo = item.OBJETIVO?.ToString("F");
                            // Avance is recomputed from VENTA and OBJETIVO here rather than read
                            // from AVANCE, giving "0" for a zero goal and null when either value
                            // is null.
                            _top.Avance = item.OBJETIVO == 0 ? "0" : ((item.VENTA / item.OBJETIVO)?.ToString("F"));
                            _top.Proyeccion = item.PROYECCION;
                            top.Add(_top);
                        }

                        foreach (SaleGoalSku item in skusInnovacion)
                        {
                            dynamic _innovacion = new JObject();
                            _innovacion.Sku = item.SKU;
                            _innovacion.Descripcion = item.DESCRIPCION;
                            _innovacion.Venta = item.VENTA?.ToString("F");
                            _innovacion.Objetivo = item.OBJETIVO?.ToString("F");
                            _innovacion.Avance = item.OBJETIVO == 0 ? "0" : ((item.VENTA / item.OBJETIVO)?.ToString("F"));
                            _innovacion.Proyeccion = item.PROYECCION;
                            innovacion.Add(_innovacion);
                        }

                        // The per-family entries go into the skus array, which is published under
                        // the Familia key.
                        foreach (SaleGoalSku item in familias)
                        {
                            dynamic familia = new JObject();
                            familia.Familia= item.FAMILIA;
                            familia.Venta = item.VENTA?.ToString("F");
                            familia.Objetivo = item.OBJETIVO?.ToString("F");
                            familia.Avance = item.OBJETIVO == 0 ? "0" : ((item.VENTA / item.OBJETIVO)?.ToString("F"));
                            familia.Proyeccion = item.PROYECCION;
                            skus.Add(familia);
                        }

                        // FactorTA is only reported; none of the ratios above use it.
                        response.DiasEfectivos = diasEfectivos.ToString();
                        response.DiasProgramados = diasProgramados.ToString();
                        response.FactorTA = factorTa.ToString();
                        // The route total is null only if no group was formed, in which case these
                        // keys get null.
                        response.Venta = result?.VENTA;
                        response.Objetivo = result?.OBJETIVO;
                        response.Avance = result?.AVANCE;
                        response.Proyeccion = result?.PROYECCION;
                        response.Familia = skus;
                        response.Innovacion = innovacion;
                        response.Top = top;
                        response.Exito = true;
                    }
                    else
                        throw new Exception("No hay informacion el dia de hoy para esta ruta");

                }
            }
            catch (Exception ex)
            {
                // Success keys are set only on the success path, so a failed response holds just
                // Exito and Mensaje.
                response.Exito = false;
                response.Mensaje = ex.Message;
            }

            // The dynamic JObject serializes to its JSON properties in the order they were
            // assigned.
            return JsonConvert.SerializeObject(response);
        }      
    }   
}
