/*
 * Shapes data with no behaviour of its own: UserT, NuevoClienteT and KpiT with its five arrays are
 * what a caller posts, and the remaining classes receive rows read back from queries. Amounts and
 * coordinates are nullable decimals, so a missing JSON field or a null column arrives as null
 * rather than zero, while the plain int fields fall back to 0. The posted types carry dates as
 * strings and some ids as int, where the entities in Entidades use DateTime? and string, so moving
 * data between the two sets needs a conversion.
 */
using System;

namespace Cytenor.Esfa.Modelo.Entidades.DTO
{
    // Cuerpos de las peticiones: los nombres de las propiedades son los campos del JSON.

    public class UserT
    {
        public string User { get; set; }
        public string Pass { get; set; }
        public string HHID { get; set; }
    }

    public class NuevoClienteT
    {
        public string CUSTOMER_ID { get; set; }
        public string NAME { get; set; }
        public decimal? LATITUDE { get; set; }
        public decimal? LONGITUDE { get; set; }
    }

    public class KpiT
    {
        /// <summary>
        /// Any of the five arrays can be missing from the body and is then null; KpiSalesRow lines
        /// point to their KpiSales header through DocEntry and DocType rather than being nested
        /// inside it.
        /// </summary>
        public KpiRow[] Kpis { get; set; }
        public KpiSales[] KpiH { get; set; }
        public KpiSalesRow[] KpiR { get; set; }
        public KpiLog[] KpiL { get; set; }
        public KpiCustomerPriority[] KpiO { get; set; }
    }

    public class KpiRow
    {
        /// <summary>
        /// Text here, while curr_date in T_KEY_PERFORMANCE_INDICATORS is a DateTime?, so the string
        /// has to be parsed before it can fill that column.
        /// </summary>
        public string curr_date { get; set; }
        public string route_id { get; set; }
        public string sale_employee_id { get; set; }
        public string customer_id { get; set; }
        public decimal? latitude { get; set; }
        public decimal? longitude { get; set; }
        public decimal? total_invoices { get; set; }
        public decimal? total_sale_orders { get; set; }
        public decimal? total_cash { get; set; }
        public decimal? total_checks { get; set; }
        public decimal? total_deposits { get; set; }
        public decimal? coverage { get; set; }
        public decimal? effectiveness { get; set; }
        public decimal? drop_size_invoices { get; set; }
        public decimal? drop_size_sale_orders { get; set; }
    }

    public class KpiSales
    {
        /// <summary>
        /// An int, while t_kpi_sales keys DOC_ENTRY as a string; a header posted without DocEntry
        /// gets 0, so two such headers would share one key.
        /// </summary>
        public int DocEntry { get; set; }
        public string SystemCompanyId { get; set; }
        public int DocNum { get; set; }
        public string DocType { get; set; }
        public string Canceled { get; set; }
        public string Printed { get; set; }
        public string DocDate { get; set; }
        public string DocDueDate { get; set; }
        public string CardCode { get; set; }
        public string CardName { get; set; }
        public decimal? DiscSum { get; set; }
        public decimal? DocTotal { get; set; }
        public decimal? PaidToDate { get; set; }
        public string SlpCode { get; set; }
        public string CreateDate { get; set; }
        public string Series { get; set; }
        public string SerieType { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
    }

    public class KpiSalesRow
    {
        public int DocEntry { get; set; }
        public string DocType { get; set; }
        /// <summary>
        /// DocEntry and LineNum together form the key of t_kpi_sales_row, so each line of one
        /// document needs its own LineNum.
        /// </summary>
        public int LineNum { get; set; }
        public string ItemCode { get; set; }
        public decimal? Quantity { get; set; }
        public decimal? Price { get; set; }
        public decimal? DiscPrcnt { get; set; }
        public decimal? LineTotal { get; set; }
        public string FamilyId { get; set; }
        public string BrandId { get; set; }
        public string FlavorId { get; set; }
        public string SellingUm { get; set; }
        public string StockUm { get; set; }
        public decimal? SellingQty { get; set; }
    }

    public class KpiLog
    {
        public string curr_date { get; set; }
        public string customer_id { get; set; }
        public string description { get; set; }
        public string event_type { get; set; }
        public decimal? latitude { get; set; }
        public decimal? longitude { get; set; }
        public string route_id { get; set; }
    }

    public class KpiCustomerPriority
    {
        public string cliente { get; set; }
        public string ruta { get; set; }
        public string system_company_id { get; set; }
        public string embarque { get; set; }
        /// <summary>
        /// Not nullable: an omitted prioridad arrives as 0, whereas PRIORIDAD in
        /// T_SHIPMENT_PRIORITY can hold null.
        /// </summary>
        public int prioridad { get; set; }
        public string fecha { get; set; }
    }

    // Filas de consultas SQL: los nombres de las propiedades son las columnas de la consulta.

    public class SaleGoalSku
    {
        public string RUTA { get; set; }
        public string FAMILIA { get; set; }
        public string SKU { get; set; }
        public string DESCRIPCION { get; set; }
        public decimal? VENTA { get; set; }
        public decimal? OBJETIVO { get; set; }
        public decimal? AVANCE { get; set; }
        public decimal? PROYECCION { get; set; }
    }

    public class KpiGeoposition
    {
        public string customer_id { get; set; }
        public string name { get; set; }
        public decimal? latitude { get; set; }
        public decimal? longitude { get; set; }
        public decimal? total_cash { get; set; }
        public decimal? doc_num { get; set; }
        public string series { get; set; }
        public string serie_type { get; set; }
        public string canceled { get; set; }
        public DateTime? doc_date { get; set; }
        public string fuera { get; set; }
    }

    public class Reason
    {
        /// <summary>
        /// Not nullable, like COUNT, so a result row whose REASON_ID or COUNT is null cannot be
        /// read into this class.
        /// </summary>
        public decimal REASON_ID { get; set; }
        public string DESCRIPTION { get; set; }
        public int COUNT { get; set; }
    }

    public class TopProducto
    {
        public string ITEM_CODE { get; set; }
        public string FAMILY_ID { get; set; }
        public string DESCRIPTION { get; set; }
        public decimal? LINE_TOTAL { get; set; }
    }
}
