/*
 * Handles a login request: it turns the caller's HHID into an encrypted license string, reads the
 * company id and looks for a user of type "D" whose id and password match the request. When a user
 * is found it returns JSON with the user's names, a nested license object and Exito true. Any
 * exception returns Exito false with the error message.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Data.SqlClient;
using Cytenor.Esfa.Modelo.Entidades;
using eSFAApi.Vertical;
using Cytenor.Esfa.Modelo.Entidades.DTO;

namespace eSFAApi
{
    public class WcfJaltatia : WcfEsfaAdmin 
    {
        #region Login
               
        public override string Login(UserT resultado)
        {
            
            dynamic jsonObj = new JObject();

            using (eSFAEntities ctx = new eSFAEntities())
            {
                try
                {
                    CriptografiaServicio cripto = new CriptografiaServicio();
                    // The license is built from the caller's HHID before the user check runs.
                    string vLicensa = cripto.Encriptar(resultado.HHID);

                    // First() throws when the company table is empty, and the catch turns that
                    // into Exito false.
                    string systemCompanyId = ctx.T_SYSTEM_COMPANY.First().SYSTEM_COMPANY_ID;

                    // Only users whose type is "D" are matched.
                    var vSelect = ctx.T_USER.FirstOrDefault(x => x.USER_ID.Equals(resultado.User) && x.PASSWORD.Equals(resultado.Pass) && x.USER_TYPE.Equals("D"));

                    // When no user matches, the result is the JSON text null, not an object with
                    // Exito false.
                    if (vSelect == null)
                        return JsonConvert.SerializeObject(null, Formatting.None);

                    jsonObj.UserId = vSelect.USER_ID;
                    jsonObj.FirstName = vSelect.FIRST_NAME;
                    jsonObj.LastName = vSelect.LAST_NAME;
                    jsonObj.UserType = vSelect.USER_TYPE;

                    dynamic jsonDados = new JObject();

                    // RouteId echoes the user name from the request rather than a stored field.
                    jsonDados.RouteId = resultado.User;
                    jsonDados.SystemCompanyId = systemCompanyId;
                    jsonDados.License = vLicensa;

                    jsonObj.Licencia = jsonDados;
                    jsonObj.Exito = true;

                    return JsonConvert.SerializeObject(jsonObj, Formatting.None);

                }
                catch (Exception ex)
                {
                    jsonObj.Exito = false;
                    jsonObj.Mensaje = ex.Message;

                    return JsonConvert.SerializeObject(jsonObj, Formatting.None);
                }
            }
        }
        #endregion
    }
}
