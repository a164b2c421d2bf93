/*
 * Stores one uploaded batch of KPI data in a single database transaction and returns a
 * JSON-encoded status string. KPI handles four optional arrays in a fixed order: daily KPI rows,
 * sales document headers with their line rows, event log entries, and shipment priorities. The
 * sales documents replace that customer's documents for the day, and the priorities replace the
 * route's list. Raw SQL deletes run at once inside the transaction, while entity inserts wait for
 * SaveChanges. Both commit together, and any exception rolls everything back and returns the error
 * text instead of throwing.
 */
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Device.Location;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        /// <summary>
        /// Every outcome, success or failure, comes back as a serialized JSON string rather than an
        /// exception, so callers must inspect the returned text.
        /// </summary>
        public virtual string KPI(KpiT content)
        {
            string respuesta;
            using (eSFAEntities context = new eSFAEntities())
            {
                try
                {
                    // The transaction is not stored in a local. Later steps reach it through
                    // CurrentTransaction, so the immediate ExecuteSqlCommand deletes and the
                    // deferred SaveChanges inserts commit or roll back as one unit.
                    context.Database.BeginTransaction();
                    if (content.Kpis != null && content.Kpis.Length != 0)
                    {
                        // Only the first KPI entry sets the delete scope: its customer and the
                        // date part of its curr_date. A curr_date in any other layout makes
                        // ParseExact throw, and the general catch then rolls back the whole batch.
                        DateTime dateTime = DateTime.ParseExact(content.Kpis.First().curr_date, "dd/MM/yyyy HH:mm:ss", null);
                        // Line rows are deleted before headers because the subquery finds them
                        // through t_kpi_sales. With the headers gone first, the subquery would
                        // match nothing and the old rows would stay.
                        context.Database.ExecuteSqlCommand("delete from t_kpi_sales_row where doc_entry in (select doc_entry from t_kpi_sales where card_code = @p0 and CAST(doc_date AS DATE) = @p1)", content.Kpis.First().customer_id ?? string.Empty, dateTime.Date);
                        context.Database.ExecuteSqlCommand("delete from t_kpi_sales where card_code = @p0 and CAST(doc_date AS DATE) = @p1", content.Kpis.First().customer_id ?? string.Empty, dateTime.Date);
                        // The first entry's route_id is used both for the duplicate check and as
                        // the stored route of every inserted KPI row, whatever route the other
                        // entries carry.
                        string routeId = content.Kpis.First().route_id;
                        // The filter drops entries whose customer already has a KPI row dated
                        // today (server date) for this route. The query is deferred and runs
                        // during AddRange, before SaveChanges, so two entries for the same
                        // customer in one payload are both kept.
                        IEnumerable<KpiRow> newRows = content.Kpis.Where(a => !context.T_KEY_PERFORMANCE_INDICATORS.Where(b => DbFunctions.DiffDays(b.curr_date, DateTime.Today) == 0 && b.route_id.Equals(routeId)).Select(b => b.customer_id).Contains(a.customer_id));
                        context.T_KEY_PERFORMANCE_INDICATORS.AddRange(newRows.Select(x => new T_KEY_PERFORMANCE_INDICATORS()
                        {
                            route_id = routeId,
                            curr_date = DateTime.ParseExact(x.curr_date, "dd/MM/yyyy HH:mm:ss", null),
                            sale_employee_id = x.sale_employee_id,
                            latitude = x.latitude,
                            longitude = x.longitude,
                            total_invoices = x.total_invoices,
                            total_sale_orders = x.total_sale_orders,
                            total_cash = x.total_cash,
                            total_checks = x.total_checks,
                            total_deposits = x.total_deposits,
                            coverage = x.coverage,
                            effectiveness = x.effectiveness,
                            drop_size_invoices = x.drop_size_invoices,
                            drop_size_sale_orders = x.drop_size_sale_orders,
                            customer_id = x.customer_id
                        }));
                    }
                    // Each header is inserted with the line rows that belong to it. The line rows
                    // get the header's composite key, so the delete at the top can find them on a
                    // later upload.
                    if (content.KpiH != null && content.KpiH.Length != 0)
                    {
                        foreach (KpiSales kpiH in content.KpiH)
                        {
                            // The key joins DocEntry, Series and DocNum with underscores. For
                            // example, DocEntry 152, Series 7 and DocNum 3041 give 152_7_3041, the
                            // same value written into each matching row below.
                            context.t_kpi_sales.Add(new t_kpi_sales()
                            {
                                DOC_ENTRY = string.Format("{0:####}_{1}_{2:####}", kpiH.DocEntry, kpiH.Series, kpiH.DocNum),
                                SYSTEM_COMPANY_ID = kpiH.SystemCompanyId,
                                DOC_NUM = kpiH.DocNum,
                                DOC_TYPE = kpiH.DocType,
                                CANCELED = kpiH.Canceled,
                                PRINTED = kpiH.Printed,
                                DOC_DATE = DateTime.ParseExact(kpiH.DocDate, "dd/MM/yyyy HH:mm:ss", null),
                                DOC_DUE_DATE = DateTime.ParseExact(kpiH.DocDueDate, "dd/MM/yyyy HH:mm:ss", null),
                                CARD_CODE = kpiH.CardCode,
                                CARD_NAME = kpiH.CardName,
                                DISC_SUM = kpiH.DiscSum,
                                DOC_TOTAL = kpiH.DocTotal,
                                PAID_TO_DATE = kpiH.PaidToDate,
                                SLP_CODE = kpiH.SlpCode,
                                CREATE_DATE = DateTime.ParseExact(kpiH.CreateDate, "dd/MM/yyyy HH:mm:ss", null),
                                SERIES = kpiH.Series,
                                SERIE_TYPE = kpiH.SerieType,
                                LATITUDE = kpiH.Latitude,
                                LONGITUDE = kpiH.Longitude
                            });
                            // Line rows are matched to a header by the raw DocEntry and the document
                            // type, so an invoice and an order sharing a DocEntry keep their own lines.
                            // If KpiR is null while headers are present, this throws and the whole
                            // upload rolls back.
                            context.t_kpi_sales_row.AddRange(content.KpiR.Where(x => x.DocEntry == kpiH.DocEntry && x.DocType == kpiH.DocType).Select(x => new t_kpi_sales_row()
                            {
                                DOC_ENTRY = string.Format("{0:####}_{1}_{2:####}", kpiH.DocEntry, kpiH.Series, kpiH.DocNum),
                                DOC_TYPE = x.DocType,
                                LINE_NUM = x.LineNum,
                                ITEM_CODE = x.ItemCode,
                                QUANTITY = x.Quantity,
                                PRICE = x.Price,
                                DISC_PRCNT = x.DiscPrcnt,
                                LINE_TOTAL = x.LineTotal,
                                FAMILY_ID = x.FamilyId,
                                BRAND_ID = x.BrandId,
                                FLAVOR_ID = x.FlavorId,
                                SELLING_UM = x.SellingUm,
                                STOCK_UM = x.StockUm,
                                SELLING_QTY = x.SellingQty
                            }));
                        }
                    }
                    // Log entries are only appended, never de-duplicated. A missing curr_date
                    // falls back to the server's local time at insert.
                    if (content.KpiL != null && content.KpiL.Length != 0)
                    {
                        context.t_kpi_log.AddRange(content.KpiL.Select(x => new t_kpi_log()
                        {
                            CURR_DATE = !string.IsNullOrEmpty(x.curr_date) ? DateTime.ParseExact(x.curr_date, "dd/MM/yyyy HH:mm:ss", null) : DateTime.Now,
                            CUSTOMER_ID = x.customer_id,
                            DESCRIPTION = x.description,
                            EVENT_TYPE = x.event_type,
                            LATITUDE = x.latitude,
                            LONGITUDE = x.longitude,
                            ROUTE_ID = x.route_id
                        }));
                    }
                    if (content.KpiO != null && content.KpiO.Length != 0)
                    {
                        // The route of the first priority entry decides which rows are deleted.
                        // The full incoming list is then inserted, so that route's priorities are
                        // replaced rather than merged.
                        context.Database.ExecuteSqlCommand("delete from T_SHIPMENT_PRIORITY where RUTA = @p0", content.KpiO.First().ruta ?? string.Empty);
                        context.T_SHIPMENT_PRIORITY.AddRange(content.KpiO.Select(x => new T_SHIPMENT_PRIORITY()
                        {
                            CLIENTE = x.cliente,
                            RUTA = x.ruta,
                            SYSTEM_COMPANY_ID = x.system_company_id,
                            EMBARQUE = x.embarque,
                            PRIORIDAD = x.prioridad,
                            FECHA = !string.IsNullOrEmpty(x.fecha) ? DateTime.ParseExact(x.fecha, "dd/MM/yyyy HH:mm:ss", null) : DateTime.Now
                        }));
                    }
                    // All queued inserts are written here within the open transaction. Validation
                    // failures surface as DbEntityValidationException, and only after both steps
                    // succeed is the commit reached.
                    context.SaveChanges();
                    context.Database.CurrentTransaction.Commit();
                    // Success is signalled by the JSON string "exito". Errors are serialized the
                    // same way, so a caller tells them apart only by the value.
                    respuesta = JsonConvert.SerializeObject("exito");
                }
                catch (DbEntityValidationException dbEntityValidationException)
                {
                    // This exception comes from SaveChanges, after BeginTransaction has run.
                    // Rolling back here also undoes the raw SQL deletes already executed.
                    context.Database.CurrentTransaction.Rollback();
                    string errores = string.Empty;
                    foreach (DbEntityValidationResult entityValidationError in dbEntityValidationException.EntityValidationErrors)
                    {
                        // The messages are concatenated into one flat string: one segment per
                        // failing entity naming its type and state, followed by one segment per
                        // invalid property.
                        errores = errores + string.Format("Entity of type \"{0}\" in state \"{1}\" has the following validation errors: ", entityValidationError.Entry.Entity.GetType().Name, entityValidationError.Entry.State);
                        foreach (DbValidationError validationError in entityValidationError.ValidationErrors)
                        {
                            errores = errores + string.Format("- Property: \"{0}\", Error: \"{1}\"", validationError.PropertyName, validationError.ErrorMessage);
                        }
                    }
                    respuesta = JsonConvert.SerializeObject(errores);
                }
                catch (Exception exception)
                {
                    // The null-conditional covers failures raised before a transaction exists,
                    // such as BeginTransaction itself throwing.
                    context.Database.CurrentTransaction?.Rollback();
                    // The full exception text, including stack trace, is returned to the caller as
                    // the JSON string.
                    respuesta = JsonConvert.SerializeObject(exception.ToString());
                }
            }
            return respuesta;
        }
    }
}
