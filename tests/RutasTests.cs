/*
 * Tests the route queries of WcfEsfaAdmin and of its Olm and Ixdenex variants. ObtenerRutas is
 * expected to give a supervisor the routes it supervises, and to give any other user the routes
 * assigned to it. ObtenerOpcionesRuta gives a different option list in each variant.
 * ObtenerEjecucionRuta merges a day's sales and no-sale events with customer names and reasons. In
 * the Ixdenex variant it also compares the customers planned for that weekday with those actually
 * visited.
 */
using System;
using eSFAApi;
using Xunit;

namespace Tests
{
    public class RutasTests : PruebaConBase
    {
        [Fact]
        public void ElSupervisorVeSusRutasYQuienNoSupervisaVeLasAsignadas()
        {
            // R1 is supervised by SUP and assigned to nobody, while R2 has no supervisor and is
            // assigned to U1.
            Insertar("T_ROUTE", new { ROUTE_ID = "R1", NAME = "Norte", SUPERVISOR = "SUP" });
            Insertar("T_ROUTE", new { ROUTE_ID = "R2", NAME = "Sur" });
            Insertar("T_ROUTE_X_T_CAT_USER", new { ROUTE_ID = "R2", USER_ID = "U1" });

            // WcfOlm lee las asignaciones por la vista V_ROUTE_X_T_CAT_USER.
            foreach (var servicio in new[] { new WcfEsfaAdmin(), new WcfOlm() })
            {
                var delSupervisor = Json(servicio.ObtenerRutas("SUP"));
                var asignadas = Json(servicio.ObtenerRutas("U1"));

                // One route each: SUP does not see R2, and U1 does not see R1.
                Assert.Equal(1, delSupervisor.Count);
                Assert.Equal("Norte", (string)delSupervisor[0].Name);
                Assert.Equal("Rutas.png", (string)delSupervisor[0].PathImagen);
                Assert.Equal(1, asignadas.Count);
                Assert.Equal("R2", (string)asignadas[0].RouteId);
            }
        }

        [Fact]
        public void LaBaseDaCuatroOpcionesYIxdenexSiete()
        {
            var baseOpciones = Json(new WcfEsfaAdmin().ObtenerOpcionesRuta("R1"));
            var ixdenex = Json(new WcfIxdenex().ObtenerOpcionesRuta("R1"));

            // Index 3 and index 6 are the last items of lists of four and seven.
            Assert.Equal(4, baseOpciones.Count);
            Assert.Equal("btn_sales_x_family", (string)baseOpciones[3].ControlId);
            Assert.Equal(7, ixdenex.Count);
            Assert.Equal("btn_monthly_performance", (string)ixdenex[6].ControlId);
        }

        [Fact]
        public void LaEjecucionDeRutaDaVentasYNoVentasDelDia()
        {
            Insertar("T_CUSTOMER", new { CUSTOMER_ID = "C1", NAME = "Uno" });
            Insertar("T_CUSTOMER", new { CUSTOMER_ID = "C2", NAME = "Dos" });
            Insertar("t_kpi_sales", new { DOC_ENTRY = "1_A_10", DOC_NUM = 10m, SERIES = "A", CARD_CODE = "C1", SLP_CODE = "R1", DOC_TOTAL = 150m, DOC_DATE = new DateTime(2026, 3, 2, 9, 30, 0) });
            // This sale falls on the next day, so it is left out: only two points remain.
            Insertar("t_kpi_sales", new { DOC_ENTRY = "2_A_11", DOC_NUM = 11m, CARD_CODE = "C1", SLP_CODE = "R1", DOC_DATE = new DateTime(2026, 3, 3, 9, 0, 0) });
            // DESCRIPTION "4" is matched to REASON_ID 4 to produce the reason text.
            Insertar("t_kpi_log", new { CUSTOMER_ID = "C2", ROUTE_ID = "R1", EVENT_TYPE = "NO_SALE", DESCRIPTION = "4", CURR_DATE = new DateTime(2026, 3, 2, 15, 5, 0) });
            Insertar("T_NON_SALE_REASON", new { REASON_ID = 4m, DESCRIPTION = "Cerrado" });

            // The day is given as year-month-day without zero padding.
            var puntos = Json(new WcfEsfaAdmin().ObtenerEjecucionRuta("R1", "2026-3-2"));

            Assert.Equal(2, puntos.Count);
            // DOC_NUM is stored as a decimal but returned as the string "10".
            Assert.Equal("10", (string)puntos[0].DocNum);
            Assert.Equal(150m, (decimal)puntos[0].Venta);
            // Dates come back as day/month/two-digit year and 24-hour time.
            Assert.Equal("02/03/26 09:30", (string)puntos[0].DocDate);
            Assert.Equal("Dos", (string)puntos[1].Name);
            // A no-sale point carries its reason text in the Series field.
            Assert.Equal("Cerrado", (string)puntos[1].Series);
            Assert.Equal("02/03/26 15:05", (string)puntos[1].DocDate);
        }

        [Fact]
        public void IxdenexComparaLoPlanificadoConLoVisitado()
        {
            // El 2 de marzo de 2026 es lunes: DAY_ 1.
            Insertar("T_CUSTOMER", new { CUSTOMER_ID = "C1", NAME = "Uno", LATITUDE = 14.5m, LONGITUDE = -90.5m });
            Insertar("T_CUSTOMER", new { CUSTOMER_ID = "C2", NAME = "Dos" });
            Insertar("T_CUSTOMERS_X_T_ROUTE", new { ROUTE_ID = "R1", CUSTOMER_ID = "C1", DAY_ = "1", WEEK_ = "1" });
            Insertar("T_CUSTOMERS_X_T_ROUTE", new { ROUTE_ID = "R1", CUSTOMER_ID = "C2", DAY_ = "1", WEEK_ = "1" });
            // C4 is planned for DAY_ 2, so it does not appear for the queried day.
            Insertar("T_CUSTOMERS_X_T_ROUTE", new { ROUTE_ID = "R1", CUSTOMER_ID = "C4", DAY_ = "2", WEEK_ = "1" });
            // The visit's latitude 14.6 is expected to win over the customer's stored 14.5.
            Insertar("T_KEY_PERFORMANCE_INDICATORS", new { route_id = "R1", customer_id = "C1", curr_date = new DateTime(2026, 3, 2, 9, 0, 0), latitude = 14.6m });
            // C3 was visited but is not planned for the route, which should mark it as Fuera "Y".
            Insertar("T_KEY_PERFORMANCE_INDICATORS", new { route_id = "R1", customer_id = "C3", curr_date = new DateTime(2026, 3, 2, 10, 0, 0) });
            Insertar("t_kpi_sales", new { DOC_ENTRY = "1_A_10", DOC_NUM = 10m, CARD_CODE = "C1", SLP_CODE = "R1", DOC_TOTAL = 80m, DOC_DATE = new DateTime(2026, 3, 2, 13, 5, 0) });

            var puntos = Json(new WcfIxdenex().ObtenerEjecucionRuta("R1", "2026-3-2"));

            // Three points: C1 and C2 are planned, C3 is an unplanned visit, and C4 is dropped.
            Assert.Equal(3, puntos.Count);
            foreach (var punto in puntos)
            {
                switch ((string)punto.CustomerId)
                {
                    case "C1":
                        Assert.Equal("N", (string)punto.Fuera);
                        Assert.Equal("10", (string)punto.DocNum);
                        Assert.Equal(14.6m, (decimal)punto.Latitud);
                        Assert.Equal("02/03/26 13:05", (string)punto.DocDate);
                        break;
                    case "C2":
                        Assert.Equal("N", (string)punto.Fuera);
                        // C2 is planned but had no sale, so its DocDate is empty.
                        Assert.Equal("", (string)punto.DocDate);
                        break;
                    default:
                        // Any customer other than the three expected fails here.
                        Assert.Equal("C3", (string)punto.CustomerId);
                        Assert.Equal("Y", (string)punto.Fuera);
                        break;
                }
            }
        }
    }
}
