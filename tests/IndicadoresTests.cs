/*
 * Checks the indicator queries of WcfEsfaAdmin: each test inserts rows through Insertar into just
 * the tables it needs, calls one service method for route R1 on the fixed Monday Dia, and reads
 * the answer through Json as a dynamic object. The helpers Kpi, Venta and Linea fix route R1 and
 * fill defaults, so a test states only the values that matter. Besides the worked results, the
 * tests cover the no-data message, the missing-parameter message, zeros when a divisor is zero and
 * Exito false on malformed dates.
 */
using System;
using eSFAApi;
using Xunit;

namespace Tests
{
    public class IndicadoresTests : PruebaConBase
    {
        /// <summary>
        /// Matched to DAY_ "1" of T_CUSTOMERS_X_T_ROUTE; the calls pass it as year-month-day text
        /// without zero padding, or as year and month for ObtenerVentasPorObjetivo.
        /// </summary>
        private static readonly DateTime Dia = new DateTime(2026, 3, 2);

        private static void Kpi(string cliente, DateTime fecha, decimal coverage = 0, decimal totalCash = 0)
            => Insertar("T_KEY_PERFORMANCE_INDICATORS", new { route_id = "R1", customer_id = cliente, curr_date = fecha, coverage, total_cash = totalCash });

        /// <summary>
        /// The route goes in SLP_CODE, as t_kpi_sales has no route column; DOC_TYPE defaults to
        /// "I", and an "O" document is counted among the orders.
        /// </summary>
        private static void Venta(string docEntry, string cliente, DateTime fecha, decimal total, string tipo = "I",
            decimal latitud = 0, decimal longitud = 0)
            => Insertar("t_kpi_sales", new { DOC_ENTRY = docEntry, CARD_CODE = cliente, SLP_CODE = "R1", DOC_DATE = fecha, DOC_TOTAL = total, DOC_TYPE = tipo, LATITUDE = latitud, LONGITUDE = longitud });

        /// <summary>
        /// Lines belong to a Venta header by DOC_ENTRY; LINE_NUM has to differ within a document,
        /// since the two form the key.
        /// </summary>
        private static void Linea(string docEntry, int linea, string producto, string familia, decimal total)
            => Insertar("t_kpi_sales_row", new { DOC_ENTRY = docEntry, LINE_NUM = linea, ITEM_CODE = producto, FAMILY_ID = familia, LINE_TOTAL = total });

        [Fact]
        public void CoberturaYEfectividadEstimaLaHoraDeFin()
        {
            // El ejemplo del codigo: 20 clientes, cobertura 0.4, 8 visitados y 12 por visitar; a 6 minutos cada uno,
            // con la ultima lectura a las 10:00 se termina a las 11:12. El dia de la ruta es el de la fecha: lunes, DAY_ 1.
            for (var i = 0; i < 20; i++)
                Insertar("T_CUSTOMERS_X_T_ROUTE", new { ROUTE_ID = "R1", CUSTOMER_ID = "C" + i, DAY_ = "1", WEEK_ = "1" });
            // The readings are six minutes apart, ending at 10:00, and only the 0.4 of the latest
            // shows up in Coverage, so earlier readings do not set the result.
            Kpi("C0", Dia.AddHours(10).AddMinutes(-12), 0.3m);
            Kpi("C1", Dia.AddHours(10).AddMinutes(-6), 0.35m);
            Kpi("C2", Dia.AddHours(10), 0.4m);

            var ce = Json(new WcfEsfaAdmin().ObtenerCoberturaYEfectividad("R1", "2026-3-2"));

            Assert.True((bool)ce.Exito);
            Assert.Equal(20, (int)ce.ClientesXRuta);
            Assert.Equal(8, (int)ce.VisitasRealizadas);
            Assert.Equal(0.4m, (decimal)ce.Coverage);
            Assert.Equal(6.0, (double)ce.TiempoXVisita);
            Assert.Equal(Dia.AddHours(11).AddMinutes(12), (DateTime)ce.HoraEstimada);
        }

        [Fact]
        public void IntegrarTabularTomaLaUltimaLecturaYLosProductosMasVendidos()
        {
            // The later reading has total_cash 300 and the earlier one 10; TotalCash comes out
            // 300, not 310, so only the latest reading counts.
            Kpi("C1", Dia.AddHours(9), totalCash: 10);
            Kpi("C2", Dia.AddHours(11), totalCash: 300);
            Venta("F1", "C1", Dia.AddHours(9), 75);
            Linea("F1", 0, "P1", "F", 50);
            Linea("F1", 1, "P2", "F", 25);
            // The "O" document is counted apart from the invoice: its 40 for P1 is the single
            // order entry, while F1 yields two invoice entries, P1 and P2.
            Venta("O1", "C2", Dia.AddHours(11), 40, "O");
            Linea("O1", 0, "P1", "F", 40);
            Insertar("T_ITEM", new { item_id = "P1", description = "Uno" });
            Insertar("T_ITEM", new { item_id = "P2", description = "Dos" });

            var it = Json(new WcfEsfaAdmin().ObtenerIntegrarTabular("R1", "2026-3-2"));

            Assert.True((bool)it.Exito);
            Assert.Equal(300m, (decimal)it.TotalCash);
            Assert.Equal(2, it.ArticulosVentasFacturas.Count);
            Assert.Equal(1, it.ArticulosVentasPedidos.Count);
            Assert.Equal(40m, (decimal)it.ArticulosVentasPedidos[0].SumaVentas);
        }

        [Fact]
        public void VentasPorFamiliaSumaLasLineasDelDia()
        {
            Venta("F1", "C1", Dia.AddHours(9), 75);
            Linea("F1", 0, "P1", "BEB", 50);
            Linea("F1", 1, "P2", "BEB", 25);
            Linea("F1", 2, "P3", "SNK", 5);
            // F2 falls on the next day, so its 9 stays out of the BEB sum of 75 (50 + 25).
            Venta("F2", "C1", Dia.AddDays(1), 9);
            Linea("F2", 0, "P1", "BEB", 9);
            // SNK has no T_ITEM row, yet it still appears with a null description, so a missing
            // item leaves the family unnamed rather than dropped.
            Insertar("T_ITEM", new { item_id = "P1", family_id = "BEB", family_dsc = "Bebidas" });

            var vxf = Json(new WcfEsfaAdmin().ObtenerVentasPorFamilia("R1", "2026-3-2"));

            Assert.True((bool)vxf.Exito);
            Assert.Equal(2, vxf.ArticulosVentasFacturas.Count);
            foreach (var familia in vxf.ArticulosVentasFacturas)
            {
                if ((string)familia.IdFamilia == "BEB")
                {
                    Assert.Equal("Bebidas", (string)familia.Descripcion);
                    Assert.Equal(75m, (decimal)familia.SumaVentas);
                }
                else
                    Assert.Null((string)familia.Descripcion);
            }
        }

        /// <summary>
        /// Builds one goal of 1000 for P1 with VENTA 500, marks P1 as a TOP SKU and records a 500
        /// sale of P1 on Dia; parametros come as ITEM, VALUE pairs, so their count has to be even.
        /// </summary>
        private static void Objetivos(params string[] parametros)
        {
            Insertar("T_SALE_GOAL_X_SKU", new { RUTA = "R1", YEAR = 2026, MONTH = 3, SKU = "P1", SKUD = "Uno", FAMILIA = "BEB", VENTA = 500m, OBJETIVO = 1000m });
            Insertar("T_SALE_GOAL_SKU", new { YEAR = 2026, MONTH = 3, TYPE = "TOP", SKU = "P1" });
            for (var i = 0; i < parametros.Length; i += 2)
                Insertar("T_SALE_GOAL_X_SKU_PARAM", new { YEAR = 2026, MONTH = 3, ITEM = parametros[i], VALUE = parametros[i + 1] });
            Venta("F1", "C1", Dia, 500);
            Linea("F1", 0, "P1", "BEB", 500);
        }

        [Fact]
        public void VentasPorObjetivoDaAvanceYProyeccion()
        {
            // El ejemplo del codigo: venta 500, objetivo 1000, 10 dias efectivos de 20 programados.
            Objetivos("DIAS_EFECTIVOS", "10", "DIAS_PROGRAMADOS", "20", "FACTOR_TA", "1");

            var vxo = Json(new WcfEsfaAdmin().ObtenerVentasPorObjetivo("R1", "2026-03"));

            Assert.True((bool)vxo.Exito);
            // Avance 0.5 is the 500 sold over the 1000 goal.
            Assert.Equal(0.5m, (decimal)vxo.Avance);
            Assert.Equal(1.0m, (decimal)vxo.Proyeccion);
            Assert.Equal("P1", (string)vxo.Top[0].Sku);
            Assert.Equal(1.0m, (decimal)vxo.Familia[0].Proyeccion);
            Assert.Equal(0, vxo.Innovacion.Count);

            // Un producto con objetivo y sin ventas en el mes tambien cuenta.
            Insertar("T_SALE_GOAL_X_SKU", new { RUTA = "R1", YEAR = 2026, MONTH = 3, SKU = "P2", SKUD = "Dos", FAMILIA = "BEB", VENTA = 0m, OBJETIVO = 1000m });
            vxo = Json(new WcfEsfaAdmin().ObtenerVentasPorObjetivo("R1", "2026-03"));
            // The second goal raises Objetivo to 2000 while sales stay at 500, so Avance drops to
            // 0.25.
            Assert.Equal(2000m, (decimal)vxo.Objetivo);
            Assert.Equal(0.25m, (decimal)vxo.Avance);
        }

        [Fact]
        public void VentasPorObjetivoSinTodosLosParametrosDelMesFalla()
        {
            // FACTOR_TA is the only parameter left out, and that alone makes the call fail.
            Objetivos("DIAS_EFECTIVOS", "10", "DIAS_PROGRAMADOS", "20");

            var vxo = Json(new WcfEsfaAdmin().ObtenerVentasPorObjetivo("R1", "2026-03"));

            Assert.False((bool)vxo.Exito);
            Assert.Equal("No hay parametros globales para calcular indicadores", (string)vxo.Mensaje);
        }

        [Fact]
        public void EjecucionDia1CuentaLosPedidosAMenosDeUnKilometro()
        {
            // El punto fijo es 14.56, -90.55; un grado de latitud son unos 111.2 km.
            Venta("V1", "C1", Dia.AddHours(9), 10, latitud: 14.5601m, longitud: -90.5501m);
            // Latitude offsets from the fixed point are 0.0001° for V1 (about 15 m, with the same
            // step in longitude), 0.0081° for V2 (about 0.90 km) and 0.0095° for V3 (about 1.06
            // km), while V4 lies several kilometres away; hence 2 orders within 1 km.
            Venta("V2", "C2", Dia.AddHours(10), 50, latitud: 14.5681m, longitud: -90.55m);
            Venta("V3", "C3", Dia.AddHours(11), 60, latitud: 14.5695m, longitud: -90.55m);
            Venta("V4", "C4", Dia.AddHours(12), 70, latitud: 14.6m, longitud: -90.6m);
            Insertar("t_kpi_log", new { EVENT_TYPE = "BEGIN_DAY", ROUTE_ID = "R1", CURR_DATE = Dia.AddHours(8) });
            // Lo de otra ruta el mismo dia no cuenta.
            Insertar("t_kpi_sales", new { DOC_ENTRY = "V5", CARD_CODE = "C5", SLP_CODE = "R2", DOC_DATE = Dia.AddHours(7), DOC_TOTAL = 1m, LATITUDE = 14.56m, LONGITUDE = -90.55m });

            var ed1 = Json(new WcfEsfaAdmin().ObtenerEjecucionDia1("R1", "2026-3-2"));

            Assert.True((bool)ed1.Exito);
            Assert.Equal("2", (string)ed1.Pedidos1Km);
            // Only V1's 10 is under the threshold, and VentaMontoMasBajo reports that same 10 with
            // two decimals.
            Assert.Equal(1, (int)ed1.VentasMenorAMontoX);
            Assert.Equal("10.00", (string)ed1.VentaMontoMasBajo);
            // MarcaInicio is the BEGIN_DAY log time in the current culture's default ToString
            // format; with no other log event FinDeDia reads "sin datos".
            Assert.Equal(Dia.AddHours(8).ToString(), (string)ed1.MarcaInicio);
            Assert.Equal("sin datos", (string)ed1.FinDeDia);
        }

        [Fact]
        public void EjecucionDia2CalculaCoberturaEfectividadYDropSize()
        {
            // Lunes: DAY_ 1. C5 es de otro dia, pero cuenta para la cobertura mensual.
            foreach (var cliente in new[] { "C1", "C2", "C3", "C4" })
                Insertar("T_CUSTOMERS_X_T_ROUTE", new { ROUTE_ID = "R1", CUSTOMER_ID = cliente, DAY_ = "1", WEEK_ = "1" });
            Insertar("T_CUSTOMERS_X_T_ROUTE", new { ROUTE_ID = "R1", CUSTOMER_ID = "C5", DAY_ = "2", WEEK_ = "1" });
            Kpi("C1", Dia.AddHours(9));
            Kpi("C2", Dia.AddHours(10));
            Kpi("C9", Dia.AddHours(11));
            Venta("V1", "C1", Dia.AddHours(9), 100);
            Venta("V2", "C2", Dia.AddHours(10), 300);
            Venta("V3", "C3", Dia.AddDays(8), 999);

            var ed2 = Json(new WcfEsfaAdmin().ObtenerEjecucionDia2("R1", "2026-3-2"));

            Assert.True((bool)ed2.Exito);
            // The expected values fit these counts: 4 customers assigned to DAY_ 1, 2 of them
            // visited (C1, C2) plus the unassigned C9; 3 visits over 4 assigned give 0.75; C1, C2
            // and C3 sold within the month, 3 of the 5 route customers, so 0.6; 2 sales over 3
            // visits give 0.67; and the day's 100 + 300 = 400 over 2 sales gives a drop size of
            // 200, with V3's 999 on a later day left out.
            Assert.Equal("4", (string)ed2.VisitasAsignadas);
            Assert.Equal("2", (string)ed2.VisitasAsignadasRealizadas);
            Assert.Equal("1", (string)ed2.VisitasNoAsignadasRealizadas);
            // ToString("F") follows the current culture, so the expected strings are built the
            // same way rather than written as literals.
            Assert.Equal(0.75m.ToString("F"), (string)ed2.CoberturaDeVisita);
            Assert.Equal("3", (string)ed2.CoberturaDeClientes);
            Assert.Equal(0.6m.ToString("F"), (string)ed2.CoberturaClientesPorcentual);
            Assert.Equal(0.67m.ToString("F"), (string)ed2.Efecividad);
            Assert.Equal(200m.ToString("F"), (string)ed2.DropSize);
            Assert.Equal(400m.ToString("F"), (string)ed2.VentaDiario);
        }

        [Fact]
        public void EjecucionDia2SinDivisoresDaCero()
        {
            var ed2 = Json(new WcfEsfaAdmin().ObtenerEjecucionDia2("R1", "2026-3-2"));

            Assert.True((bool)ed2.Exito);
            // With no rows every ratio has a zero divisor; each comes back as "0" rather than an
            // error, and Exito stays true.
            Assert.Equal("0", (string)ed2.CoberturaDeVisita);
            Assert.Equal("0", (string)ed2.CoberturaClientesPorcentual);
            Assert.Equal("0", (string)ed2.Efecividad);
            Assert.Equal("0", (string)ed2.DropSize);
        }

        [Fact]
        public void RazonesDeNoVentaDanSuPorcentajeRedondeado()
        {
            Insertar("T_NON_SALE_REASON", new { REASON_ID = 1m, DESCRIPTION = "Cerrado" });
            Insertar("T_NON_SALE_REASON", new { REASON_ID = 2m, DESCRIPTION = "Sin dinero" });
            // DESCRIPTION holds the reason id as text: three events have "1" and four have "2",
            // and 3/7 ≈ 0.4286 and 4/7 ≈ 0.5714 round to 0.43 and 0.57.
            for (var i = 0; i < 7; i++)
                Insertar("t_kpi_log", new { EVENT_TYPE = "NO_SALE", ROUTE_ID = "R1", DESCRIPTION = i < 3 ? "1" : "2", CURR_DATE = Dia.AddHours(9 + i) });
            // This next-day event and the R2 event below must stay out of the counts.
            Insertar("t_kpi_log", new { EVENT_TYPE = "NO_SALE", ROUTE_ID = "R1", DESCRIPTION = "1", CURR_DATE = Dia.AddDays(1) });
            Insertar("t_kpi_log", new { EVENT_TYPE = "NO_SALE", ROUTE_ID = "R2", DESCRIPTION = "1", CURR_DATE = Dia.AddHours(9) });

            var nsr = Json(new WcfEsfaAdmin().ObtenerRazonesDeNoVenta("R1", "2026-3-2"));

            Assert.True((bool)nsr.Exito);
            Assert.Equal(2, nsr.RazonesDeNoVenta.Count);
            foreach (var razon in nsr.RazonesDeNoVenta)
            {
                var tres = (string)razon.Descripcion == "Cerrado";
                Assert.Equal(tres ? 3 : 4, (int)razon.Cantidad);
                Assert.Equal((tres ? 0.43m : 0.57m).ToString("P"), (string)razon.Porcentaje);
            }
        }

        [Fact]
        public void NotificacionesDaLasNoEntregadasDelDia()
        {
            // For user "5" only ID 1 qualifies: ID 2 is delivered, ID 3 is from the day before and
            // ID 4 belongs to user "6"; ID 5 shows that a non-numeric user id works too.
            Insertar("T_NOTIFICATION", new { ID = 1, MESSAGE = "Hola", CREATE_DATE = Dia.AddHours(7), USER_ID = "5", DELIVERED = "N" });
            Insertar("T_NOTIFICATION", new { ID = 2, MESSAGE = "Entregada", CREATE_DATE = Dia.AddHours(8), USER_ID = "5", DELIVERED = "Y" });
            Insertar("T_NOTIFICATION", new { ID = 3, MESSAGE = "Otro dia", CREATE_DATE = Dia.AddDays(-1), USER_ID = "5", DELIVERED = "N" });
            Insertar("T_NOTIFICATION", new { ID = 4, MESSAGE = "Otro usuario", CREATE_DATE = Dia, USER_ID = "6", DELIVERED = "N" });
            Insertar("T_NOTIFICATION", new { ID = 5, MESSAGE = "Vendedor", CREATE_DATE = Dia, USER_ID = "V1", DELIVERED = "N" });

            var not = Json(new WcfEsfaAdmin().ObtenerNotificaciones("5", "2026-3-2"));

            Assert.True((bool)not.Exito);
            Assert.Equal(1, not.Notificaciones.Count);
            Assert.Equal("Hola", (string)not.Notificaciones[0].MESSAGE);
            Assert.Equal("Vendedor", (string)Json(new WcfEsfaAdmin().ObtenerNotificaciones("V1", "2026-3-2")).Notificaciones[0].MESSAGE);
        }

        [Fact]
        public void UnDiaSinDatosDaNoHayInformacion()
        {
            var servicio = new WcfEsfaAdmin();
            // EjecucionDia1, EjecucionDia2 and ObtenerNotificaciones are not in this list; an
            // empty day gives EjecucionDia2 success with zeros, as EjecucionDia2SinDivisoresDaCero
            // checks.
            foreach (var respuesta in new[]
            {
                servicio.ObtenerCoberturaYEfectividad("R1", "2026-3-2"), servicio.ObtenerIntegrarTabular("R1", "2026-3-2"),
                servicio.ObtenerVentasPorFamilia("R1", "2026-3-2"), servicio.ObtenerVentasPorObjetivo("R1", "2026-03"),
                servicio.ObtenerRazonesDeNoVenta("R1", "2026-3-2")
            })
            {
                var json = Json(respuesta);
                Assert.False((bool)json.Exito);
                Assert.Equal("No hay informacion el dia de hoy para esta ruta", (string)json.Mensaje);
            }
        }

        [Fact]
        public void UnaFechaMalFormadaDaExitoFalsoConElMensaje()
        {
            var servicio = new WcfEsfaAdmin();
            // Each date lacks a part or has a letter in it; every method has to answer with Exito
            // false and a message rather than throw.
            foreach (var respuesta in new[]
            {
                servicio.ObtenerCoberturaYEfectividad("R1", "2026-3"), servicio.ObtenerIntegrarTabular("R1", "2026-x-2"),
                servicio.ObtenerVentasPorFamilia("R1", "2026-3"), servicio.ObtenerVentasPorObjetivo("R1", "2026"),
                servicio.ObtenerEjecucionDia1("R1", "2026-3"), servicio.ObtenerEjecucionDia2("R1", "2026-3"),
                servicio.ObtenerRazonesDeNoVenta("R1", "2026-3"), servicio.ObtenerNotificaciones("5", "2026-3")
            })
            {
                var json = Json(respuesta);
                Assert.False((bool)json.Exito);
                Assert.False(string.IsNullOrEmpty((string)json.Mensaje));
            }
        }
    }
}
