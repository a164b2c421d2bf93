using eSFAApi;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class OpcionesRutaTests
    {
        [Fact]
        public void LaBaseDaCuatroOpcionesYIxdenexSiete()
        {
            var baseOpciones = JArray.Parse(new WcfEsfaAdmin().ObtenerOpcionesRuta("R1"));
            var ixdenex = JArray.Parse(new WcfIxdenex().ObtenerOpcionesRuta("R1"));

            Assert.Equal(4, baseOpciones.Count);
            Assert.Equal("btn_sales_x_family", (string)baseOpciones[3]["ControlId"]);
            Assert.Equal(7, ixdenex.Count);
            Assert.Equal("btn_monthly_performance", (string)ixdenex[6]["ControlId"]);
        }
    }
}
