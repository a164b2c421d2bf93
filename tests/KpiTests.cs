/*
 * Tests the KPI load and customer creation on WcfEsfaAdmin against a database seeded by the
 * constructor. Each test starts from two sales already stored for route R1 on the same day (C1
 * with line P9, and C2) plus a shipment priority for C7. Carga builds the same payload each time,
 * and only the sale date varies, so one test can load it and the other can make it fail. The third
 * test sends a JSON body over HTTP to a host started in-process, and the last checks that a
 * repeated customer id is refused.
 */
using System;
using System.Net;
using System.Threading;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using eSFAApi;
using Xunit;

namespace Tests
{
    public class KpiTests : PruebaConBase
    {
        public KpiTests()
        {
            // C1's seeded sale and its only line P9: a successful load must remove both, and a
            // failed one must leave both in place.
            Insertar("t_kpi_sales", new { DOC_ENTRY = "9_A_1", CARD_CODE = "C1", SLP_CODE = "R1", DOC_DATE = new DateTime(2026, 3, 2, 8, 0, 0) });
            Insertar("t_kpi_sales_row", new { DOC_ENTRY = "9_A_1", LINE_NUM = 0, ITEM_CODE = "P9" });
            // Same route and day but a customer outside the payload, so it should survive the
            // replacement.
            Insertar("t_kpi_sales", new { DOC_ENTRY = "8_A_1", CARD_CODE = "C2", SLP_CODE = "R1", DOC_DATE = new DateTime(2026, 3, 2, 8, 30, 0) });
            // The only priority row before the load; its client is not in the payload's KpiO.
            Insertar("T_SHIPMENT_PRIORITY", new { CLIENTE = "C7", RUTA = "R1", PRIORIDAD = 3 });
        }

        /// <summary>
        /// fechaVenta is given to both the invoice and the order, so a badly formatted value
        /// reaches every sale in the payload.
        /// </summary>
        private static KpiT Carga(string fechaVenta) => new KpiT
        {
            Kpis = new[] { new KpiRow { curr_date = "02/03/2026 09:00:00", route_id = "R1", customer_id = "C1", coverage = 0.5m } },
            KpiH = new[]
            {
                new KpiSales { DocEntry = 5, Series = "A", DocNum = 7, DocType = "I", CardCode = "C1", SlpCode = "R1", DocTotal = 20m, DocDate = fechaVenta,
                    DocDueDate = "02/03/2026 11:00:00", CreateDate = "02/03/2026 11:00:00" },
                // Un pedido con el mismo DocEntry que la factura se queda con sus propias lineas.
                new KpiSales { DocEntry = 5, Series = "B", DocNum = 8, DocType = "O", CardCode = "C3", SlpCode = "R1", DocDate = fechaVenta,
                    DocDueDate = "02/03/2026 11:00:00", CreateDate = "02/03/2026 11:00:00" }
            },
            KpiR = new[]
            {
                new KpiSalesRow { DocEntry = 5, DocType = "I", LineNum = 0, ItemCode = "P1", LineTotal = 20m },
                new KpiSalesRow { DocEntry = 5, DocType = "O", LineNum = 0, ItemCode = "P2" }
            },
            KpiL = new[] { new KpiLog { event_type = "NO_SALE", route_id = "R1", customer_id = "C3", description = "1" } },
            KpiO = new[] { new KpiCustomerPriority { cliente = "C1", ruta = "R1", prioridad = 1 } }
        };

        [Fact]
        public void LaCargaReemplazaLasVentasDelClienteEnElDia()
        {
            // The service answers with a JSON-encoded string, so the expected value keeps its
            // quotes.
            Assert.Equal("\"exito\"", new WcfEsfaAdmin().KPI(Carga("02/03/2026 11:00:00")));

            Assert.Equal(1, Consultar<int>("SELECT count(*) FROM T_KEY_PERFORMANCE_INDICATORS WHERE customer_id = 'C1'"));
            // Consultar uses Single, so this also proves the seeded 9_A_1 is gone; the stored key
            // joins DocEntry, Series and DocNum: 5, A, 7 gives 5_A_7.
            Assert.Equal("5_A_7", Consultar<string>("SELECT DOC_ENTRY FROM t_kpi_sales WHERE CARD_CODE = 'C1'"));
            Assert.Equal("P1", Consultar<string>("SELECT ITEM_CODE FROM t_kpi_sales_row WHERE DOC_ENTRY = '5_A_7'"));
            // The order shares DocEntry 5 with the invoice but is stored as 5_B_8, and its line P2
            // stays apart from the invoice's P1 because lines are told apart by DocType too.
            Assert.Equal("P2", Consultar<string>("SELECT ITEM_CODE FROM t_kpi_sales_row WHERE DOC_ENTRY = '5_B_8'"));
            // The replacement applies only to customers in the payload, so C2's sale is still
            // there.
            Assert.Equal(1, Consultar<int>("SELECT count(*) FROM t_kpi_sales WHERE CARD_CODE = 'C2'"));
            Assert.Equal(1, Consultar<int>("SELECT count(*) FROM t_kpi_log"));
            // Single fails if C7 is still present: the load leaves only the payload's priority
            // rows.
            Assert.Equal("C1", Consultar<string>("SELECT CLIENTE FROM T_SHIPMENT_PRIORITY"));
        }

        [Fact]
        public void UnaFechaMalFormadaDeshaceTodaLaCarga()
        {
            // The date is not in the day/month/year form used by every other date in the payload.
            var respuesta = new WcfEsfaAdmin().KPI(Carga("2026-03-02"));

            Assert.Contains("FormatException", respuesta);
            // The valid parts of the payload are not kept either: sales, lines, KPIs and
            // priorities all keep their state from before the call.
            Assert.Equal("9_A_1", Consultar<string>("SELECT DOC_ENTRY FROM t_kpi_sales WHERE CARD_CODE = 'C1'"));
            Assert.Equal("P9", Consultar<string>("SELECT ITEM_CODE FROM t_kpi_sales_row"));
            Assert.Equal(0, Consultar<int>("SELECT count(*) FROM T_KEY_PERFORMANCE_INDICATORS"));
            Assert.Equal("C7", Consultar<string>("SELECT CLIENTE FROM T_SHIPMENT_PRIORITY"));
        }

        [Fact]
        public void UnaCargaEnJsonLlegaPorLosServiciosArrancados()
        {
            // Program.Main runs on a background thread so that it does not keep the test process
            // alive after the run.
            new Thread(() => Program.Main(new[] { "http://localhost:8091/" })) { IsBackground = true }.Start();
            const string cuerpo = "{\"Kpis\":[{\"curr_date\":\"02/03/2026 09:00:00\",\"route_id\":\"R1\",\"customer_id\":\"C1\",\"coverage\":0.5}]}";

            string respuesta = null;
            // The host may still be starting: attempts 0 to 49 swallow the WebException and wait
            // 200 ms, about ten seconds in all, and after that the when filter lets the error fail
            // the test.
            for (var intento = 0; respuesta == null; intento++)
            {
                try
                {
                    using (var cliente = new WebClient())
                    {
                        cliente.Headers[HttpRequestHeader.ContentType] = "application/json";
                        respuesta = cliente.UploadString("http://localhost:8091/WcfEsfaAdmin.svc/KPI", cuerpo);
                    }
                }
                catch (WebException) when (intento < 50)
                {
                    Thread.Sleep(200);
                }
            }

            // The body is the JSON string, so it is parsed before it is compared.
            Assert.Equal("\"exito\"", (string)Json(respuesta));
            // The 0.5 from the JSON body is read back from the KPI table as a decimal.
            Assert.Equal(0.5m, Consultar<decimal>("SELECT coverage FROM T_KEY_PERFORMANCE_INDICATORS WHERE customer_id = 'C1'"));
        }

        [Fact]
        public void CrearNuevoClienteGuardaElClienteUnaSolaVez()
        {
            var cliente = new NuevoClienteT { CUSTOMER_ID = "C50", NAME = "Nuevo", LATITUDE = 14.1m, LONGITUDE = -90.2m };

            // The second call with the same CUSTOMER_ID must fail with a message, and the Single
            // in Consultar proves only one row was stored.
            Assert.True((bool)Json(new WcfEsfaAdmin().CrearNuevoCliente(cliente)).Exito);
            var repetido = Json(new WcfEsfaAdmin().CrearNuevoCliente(cliente));

            Assert.False((bool)repetido.Exito);
            Assert.False(string.IsNullOrEmpty((string)repetido.Mensaje));
            Assert.Equal("Nuevo", Consultar<string>("SELECT NAME FROM T_CUSTOMER WHERE CUSTOMER_ID = 'C50'"));
        }
    }
}
