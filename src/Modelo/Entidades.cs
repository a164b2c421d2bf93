/*
 * Maps each table of the eSFA database to a class for Entity Framework: [Key] names a table's
 * primary key, and where a key spans several columns Column(Order) gives their order, which Entity
 * Framework needs to build and compare composite keys. A lone int key is taken by convention as
 * generated by the database, so inserts leave it out and read it back. Dates, amounts and
 * coordinates are nullable, matching columns that may be empty.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Cytenor.Esfa.Modelo.Entidades
{
    public partial class T_ROUTE
    {
        [Key]
        public string ROUTE_ID { get; set; }
        public string DESCRIPTION { get; set; }
        public string SALE_EMPLOYEE_ID { get; set; }
        public string WAREHOUSE_ID { get; set; }
        public string DISCOUNT_CODE { get; set; }
        public string NAME { get; set; }
        public string SUPERVISOR { get; set; }
    }

    public partial class T_KEY_PERFORMANCE_INDICATORS
    {
        /// <summary>
        /// Being a single int key, ID is filled by the database: after an insert Entity Framework
        /// asks for it with a scope_identity() query, which TraductorSql turns into SELECT
        /// lastval().
        /// </summary>
        [Key]
        public int ID { get; set; }
        public string route_id { get; set; }
        public Nullable<DateTime> curr_date { get; set; }
        public string sale_employee_id { get; set; }
        public string customer_id { get; set; }
        public Nullable<decimal> latitude { get; set; }
        public Nullable<decimal> longitude { get; set; }
        public Nullable<decimal> total_invoices { get; set; }
        public Nullable<decimal> total_sale_orders { get; set; }
        public Nullable<decimal> total_cash { get; set; }
        public Nullable<decimal> total_checks { get; set; }
        public Nullable<decimal> total_deposits { get; set; }
        public Nullable<decimal> coverage { get; set; }
        public Nullable<decimal> effectiveness { get; set; }
        public Nullable<decimal> drop_size_invoices { get; set; }
        public Nullable<decimal> drop_size_sale_orders { get; set; }
        /// <summary>
        /// No field of KpiRow matches duration, so it has no counterpart among the posted
        /// indicators.
        /// </summary>
        public Nullable<decimal> duration { get; set; }
    }

    public partial class T_CUSTOMER
    {
        [Key]
        public string CUSTOMER_ID { get; set; }
        public string NAME { get; set; }
        public Nullable<decimal> LATITUDE { get; set; }
        public Nullable<decimal> LONGITUDE { get; set; }
    }

    public partial class T_CUSTOMERS_X_T_ROUTE
    {
        /// <summary>
        /// All four columns make the key, so one customer may sit on a route once per DAY_ and
        /// WEEK_ pair; in the tests a Monday matches DAY_ "1".
        /// </summary>
        [Key, Column(Order = 0)]
        public string ROUTE_ID { get; set; }
        [Key, Column(Order = 1)]
        public string CUSTOMER_ID { get; set; }
        [Key, Column(Order = 2)]
        public string DAY_ { get; set; }
        [Key, Column(Order = 3)]
        public string WEEK_ { get; set; }
    }

    public partial class T_SYSTEM_COMPANY
    {
        [Key]
        public string SYSTEM_COMPANY_ID { get; set; }
        public string RECORD { get; set; }
    }

    public partial class T_USER
    {
        [Key]
        public string USER_ID { get; set; }
        public string FIRST_NAME { get; set; }
        public string LAST_NAME { get; set; }
        public string USER_TYPE { get; set; }
        public string PASSWORD { get; set; }
    }

    public partial class t_kpi_sales
    {
        /// <summary>
        /// A string, while KpiSales.DocEntry is an int, so storing a posted header needs the number
        /// turned into text.
        /// </summary>
        [Key]
        public string DOC_ENTRY { get; set; }
        public string SYSTEM_COMPANY_ID { get; set; }
        public Nullable<decimal> DOC_NUM { get; set; }
        public string DOC_TYPE { get; set; }
        public string CANCELED { get; set; }
        public string PRINTED { get; set; }
        public Nullable<DateTime> DOC_DATE { get; set; }
        public Nullable<DateTime> DOC_DUE_DATE { get; set; }
        public string CARD_CODE { get; set; }
        public string CARD_NAME { get; set; }
        public Nullable<decimal> DISC_SUM { get; set; }
        public Nullable<decimal> DOC_TOTAL { get; set; }
        public Nullable<decimal> PAID_TO_DATE { get; set; }
        public string SLP_CODE { get; set; }
        public Nullable<DateTime> CREATE_DATE { get; set; }
        public string SERIES { get; set; }
        public string SERIE_TYPE { get; set; }
        public Nullable<decimal> LATITUDE { get; set; }
        public Nullable<decimal> LONGITUDE { get; set; }
    }

    public partial class t_kpi_sales_row
    {
        [Key, Column(Order = 0)]
        public string DOC_ENTRY { get; set; }
        /// <summary>
        /// Part of a composite key, so unlike a lone int key it is not generated by the database:
        /// each line's number comes from the caller.
        /// </summary>
        [Key, Column(Order = 1)]
        public int LINE_NUM { get; set; }
        public string DOC_TYPE { get; set; }
        public string ITEM_CODE { get; set; }
        public Nullable<decimal> QUANTITY { get; set; }
        public Nullable<decimal> PRICE { get; set; }
        public Nullable<decimal> DISC_PRCNT { get; set; }
        public Nullable<decimal> LINE_TOTAL { get; set; }
        public string FAMILY_ID { get; set; }
        public string BRAND_ID { get; set; }
        public string FLAVOR_ID { get; set; }
        public string SELLING_UM { get; set; }
        public string STOCK_UM { get; set; }
        public Nullable<decimal> SELLING_QTY { get; set; }
    }

    public partial class t_kpi_log
    {
        /// <summary>
        /// Filled by the database on insert, as with ID in T_KEY_PERFORMANCE_INDICATORS.
        /// </summary>
        [Key]
        public int ID { get; set; }
        public Nullable<DateTime> CURR_DATE { get; set; }
        public string CUSTOMER_ID { get; set; }
        public string DESCRIPTION { get; set; }
        public string EVENT_TYPE { get; set; }
        public Nullable<decimal> LATITUDE { get; set; }
        public Nullable<decimal> LONGITUDE { get; set; }
        public string ROUTE_ID { get; set; }
    }

    public partial class T_SHIPMENT_PRIORITY
    {
        [Key]
        public int ID { get; set; }
        public string CLIENTE { get; set; }
        public string RUTA { get; set; }
        public string SYSTEM_COMPANY_ID { get; set; }
        public string EMBARQUE { get; set; }
        public Nullable<int> PRIORIDAD { get; set; }
        public Nullable<DateTime> FECHA { get; set; }
    }

    public partial class T_ESFA_LICENSES
    {
        /// <summary>
        /// The license string itself is the key, so one license value maps to a single company and
        /// route.
        /// </summary>
        [Key]
        public string LICENSE { get; set; }
        public string SYSTEM_COMPANY_ID { get; set; }
        public string ROUTE_ID { get; set; }
    }

    public partial class T_SALE_GOAL_X_SKU_PARAM
    {
        /// <summary>
        /// One named parameter of the sales-goal calculation; VALUE is text, such as "10" for
        /// DIAS_EFECTIVOS in the tests, which also fill YEAR and MONTH columns not mapped here.
        /// </summary>
        public string ITEM { get; set; }
        public string VALUE { get; set; }
    }

    public partial class T_SALE_GOAL_SKU
    {
        /// <summary>
        /// In the tests TYPE "TOP" puts the SKU in the Top list of ObtenerVentasPorObjetivo.
        /// </summary>
        public string TYPE { get; set; }
        public string SKU { get; set; }
    }

    public partial class T_NOTIFICATION
    {
        public int ID { get; set; }
        public string MESSAGE { get; set; }
        public Nullable<DateTime> CREATE_DATE { get; set; }
        public string USER_ID { get; set; }
        /// <summary>
        /// The tests use "N" for pending and "Y" for delivered; only "N" rows of the day come back
        /// from ObtenerNotificaciones.
        /// </summary>
        public string DELIVERED { get; set; }
    }
}
