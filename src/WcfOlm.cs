/*
 * Turns route lookups and login checks against the eSFAEntities database into JSON strings. Route
 * lookup first takes routes the user supervises and, only if there are none, joins the
 * user-to-route view with T_ROUTE in raw SQL. Login matches a type "D" user by id and password and
 * wraps the user's fields with a license block. Each call opens and disposes its own context.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using System;
using System.Data.Entity;
using System.Linq;

namespace eSFAApi
{
    public class WcfOlm : WcfEsfaAdmin
    {
        public override string ObtenerRutas(string user)
        {
            try
            {
                using (var context = new eSFAEntities())
                {
                    JArray ListaRutas = new JArray();
                    var lista = context.T_ROUTE.Where(x => !string.IsNullOrEmpty(x.SUPERVISOR) && x.SUPERVISOR.Equals(user)).ToList();
                    // A user who supervises any route never reaches the view fallback, so
                    // view-assigned routes are not merged in.
                    if (!lista.Any())
                        lista = context.Database.SqlQuery<T_ROUTE>("SELECT b.* FROM V_ROUTE_X_T_CAT_USER a JOIN T_ROUTE b ON a.ROUTE_ID = b.ROUTE_ID WHERE a.USER_ID = {0}", user).ToList();

                    foreach (var item in lista)
                    {
                        dynamic ruta = new JObject();
                        ruta.RouteId = item.ROUTE_ID;
                        ruta.Description = item.DESCRIPTION;
                        ruta.SaleEmployeeId = item.SALE_EMPLOYEE_ID;
                        ruta.WarehouseId = item.WAREHOUSE_ID;
                        ruta.DiscountCode = item.DISCOUNT_CODE;
                        ruta.Name = item.NAME;
                        // Every route carries the same fixed image name.
                        ruta.PathImagen = "Rutas.png";
                        ListaRutas.Add(ruta);
                    }
                    // No matching routes gives "[]".
                    return JsonConvert.SerializeObject(ListaRutas);

                }
            }
            catch (Exception x)
            {
                // On failure the caller gets the raw exception message instead of a JSON array.
                return x.Message;
            }
        }
        public override string Login(UserT resultado)
        {
            using (var db = new eSFAEntities())
            {
                dynamic login = new JObject();

                try
                {

                    var criptografia = new Vertical.CriptografiaServicio();
                    // The encrypted device id becomes the License value in the response.
                    var id_equipo = criptografia.Encriptar(resultado.HHID);


                    // First throws on an empty company table, which lands in the catch and returns
                    // Exito false.
                    var id_empresa = db.T_SYSTEM_COMPANY.First().SYSTEM_COMPANY_ID;

                    var vendedor = db.T_USER.FirstOrDefault(x => x.USER_ID.Equals(resultado.User) && x.PASSWORD.Equals(resultado.Pass) && x.USER_TYPE.Equals("D"));

                    // No match returns the string "null", with no Exito or Mensaje field.
                    if (vendedor == null)
                        return JsonConvert.SerializeObject(null);
                    login.UserId = vendedor.USER_ID;
                    login.FirstName = vendedor.FIRST_NAME;
                    login.LastName = vendedor.LAST_NAME;
                    login.UserType = vendedor.USER_TYPE;

                    dynamic permiso = new JObject();
                    // RouteId is filled with the user id.
                    permiso.RouteId = resultado.User;
                    permiso.SystemCompanyId = id_empresa;
                    permiso.License = id_equipo;

                    login.Licencia = permiso;

                    login.Exito = true;
                    return JsonConvert.SerializeObject(login, Formatting.None);

                }
                catch (Exception x)
                {
                    login.Exito = false;
                    login.Mensaje = x.Message;

                    return JsonConvert.SerializeObject(login, Formatting.None);
                }
            }
        }
    }
}
