/*
 * Tests Login on the base service and on its Jaltatia, Olm and Ixdenex variants. Usuario always
 * sends the same HHID, which the licence is expected to carry in encrypted form. Clave holds the
 * encrypted password, and only the Ixdenex test stores it; the other tests store the plain word.
 * Ajuste changes appSettings at run time through reflection, so the test that switches on the
 * directory restores its settings in a finally block.
 */
using System.Configuration;
using System.Reflection;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using eSFAApi;
using eSFAApi.Vertical;
using Xunit;

namespace Tests
{
    public class LoginTests : PruebaConBase
    {
        /// <summary>
        /// Computed once per class; an Ixdenex user only logs in when its stored PASSWORD is this
        /// encrypted value.
        /// </summary>
        private static readonly string Clave = new CriptografiaServicio().Cifrar("clave");

        /// <summary>
        /// The HHID "equipo1" is what the Jaltatia and Olm licence must decrypt back to.
        /// </summary>
        private static UserT Usuario(string usuario, string clave = "clave") => new UserT { User = usuario, Pass = clave, HHID = "equipo1" };

        /// <summary>
        /// Cambia una appSetting en la configuracion ya cargada: Mono arma AppSettings desde ella en cada lectura.
        /// </summary>
        private static void Ajuste(string clave, string valor)
        {
            // Reads non-public members by name: if the runtime does not have them, GetProperty
            // returns null and the next call throws a NullReferenceException.
            var sistema = typeof(ConfigurationManager).GetProperty("ConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var configuracion = (Configuration)sistema.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sistema);
            // The key must already exist in the loaded configuration, because the indexer gives
            // null for an unknown key.
            configuracion.AppSettings.Settings[clave].Value = valor;
        }

        [Fact]
        public void LaBaseRechazaCuandoLaEmpresaNoTieneRegistroDeLicencias()
        {
            // The company exists, but T_ESFA_LICENSES is left empty.
            Insertar("T_SYSTEM_COMPANY", new { SYSTEM_COMPANY_ID = "SC1" });
            Insertar("T_USER", new { USER_ID = "U1", USER_TYPE = "?", PASSWORD = "clave" });

            var login = Json(new WcfEsfaAdmin().Login(Usuario("U1")));

            Assert.False((bool)login.Exito);
            Assert.Equal("eSFALic: El texto no puede estar en blanco", (string)login.Mensaje);
            // The refused login must not create a licence row as a side effect.
            Assert.Equal(0, Consultar<int>("SELECT count(*) FROM T_ESFA_LICENSES"));
        }

        [Fact]
        public void JaltatiaYOlmDanElVendedorConSuLicenciaDeEquipo()
        {
            Insertar("T_SYSTEM_COMPANY", new { SYSTEM_COMPANY_ID = "SC1" });
            Insertar("T_USER", new { USER_ID = "D1", FIRST_NAME = "Ana", USER_TYPE = "D", PASSWORD = "clave" });

            // Both are WcfEsfaAdmin subclasses and must answer the same way for the same data.
            foreach (var servicio in new WcfEsfaAdmin[] { new WcfJaltatia(), new WcfOlm() })
            {
                var login = Json(servicio.Login(Usuario("D1")));

                Assert.True((bool)login.Exito);
                Assert.Equal("Ana", (string)login.FirstName);
                // The stored password is not sent back in the answer.
                Assert.Null(login.Password);
                Assert.Equal("SC1", (string)login.Licencia.SystemCompanyId);
                Assert.Equal("equipo1", new CriptografiaServicio().Desencriptar((string)login.Licencia.License));
                // These variants answer an unknown user or a wrong password with the JSON literal
                // null, not with an object where Exito is false.
                Assert.Equal("null", servicio.Login(Usuario("NADIE")));
                Assert.Equal("null", servicio.Login(Usuario("D1", "otra")));
            }
        }

        [Fact]
        public void IxdenexAceptaAlUsuarioHYAlDConPrivilegio()
        {
            // Only USER_TYPE and role privileges tell these users apart: H1 has no role, D1's role
            // has itm_mer_pro_ventas and D2's role does not.
            Insertar("T_USER", new { USER_ID = "H1", USER_TYPE = "H", PASSWORD = Clave });
            Insertar("T_USER", new { USER_ID = "D1", USER_TYPE = "D", PASSWORD = Clave });
            Insertar("T_USER", new { USER_ID = "D2", USER_TYPE = "D", PASSWORD = Clave });
            Insertar("T_USER_X_T_SYSTEM_COMPANY", new { USER_ID = "D1", SYSTEM_COMPANY_ID = "SC1", ROLE_ID = "VENTAS" });
            Insertar("T_USER_X_T_SYSTEM_COMPANY", new { USER_ID = "D2", SYSTEM_COMPANY_ID = "SC1", ROLE_ID = "OTRO" });
            Insertar("T_PRIV_X_ROLE", new { ROLE_ID = "VENTAS", PRIVILEGE_ID = "itm_mer_pro_ventas" });
            Insertar("T_PRIV_X_ROLE", new { ROLE_ID = "OTRO", PRIVILEGE_ID = "itm_otro" });
            var servicio = new WcfIxdenex();

            Assert.True((bool)Json(servicio.Login(Usuario("H1"))).Exito);
            Assert.True((bool)Json(servicio.Login(Usuario("D1"))).Exito);
            Assert.False((bool)Json(servicio.Login(Usuario("D1", "otra"))).Exito);
            Assert.False((bool)Json(servicio.Login(Usuario("D2"))).Exito);

            // Con UseAD "Y" el directorio tambien debe aceptar la cuenta antes de la revision del usuario 'D'.
            try
            {
                Ajuste("UseAD", "Y");
                Ajuste("CuentasAD", "otro:clave");
                // With only another account listed, D1 is refused even though its stored password
                // matches.
                Assert.False((bool)Json(servicio.Login(Usuario("D1"))).Exito);
                Ajuste("CuentasAD", "D1:clave");
                Assert.True((bool)Json(servicio.Login(Usuario("D1"))).Exito);
                Assert.False((bool)Json(servicio.Login(Usuario("D2"))).Exito);
            }
            finally
            {
                // Runs even when an assertion fails, so later tests in the same process do not
                // inherit directory mode.
                Ajuste("UseAD", "N");
                Ajuste("CuentasAD", "");
            }
        }
    }
}
