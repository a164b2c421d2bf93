/*
 * Handles two service calls that each open their own eSFAEntities context and answer with a JSON
 * string. Login first encrypts the caller's HHID into a license and checks it against the first
 * system company. It then looks up a user by id, password and a fixed user type, and returns the
 * user's names with a license envelope. CrearNuevoCliente stores a new customer row from the
 * request. Both report success in an Exito flag and, on any exception, return Exito false with the
 * exception message instead of throwing.
 */
using Cytenor.Esfa.Modelo.Entidades;
using Cytenor.Esfa.Modelo.Entidades.DTO;
using eSFAApi.Vertical;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.ServiceModel;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        public virtual string Login(UserT resultado)
        {
            // The context is disposed on every return path, including the early null return and
            // the catch.
            using (eSFAEntities context = new eSFAEntities())
            {                 
                dynamic resultadoJson = new JObject();
                try
                {
                    #region Validar Licencia

                    var cs = new CriptografiaServicio();
                    var licencia = cs.Encriptar(resultado.HHID);
                    // First throws on an empty company table, which ends in the catch as Exito
                    // false; the same id is reused in the license envelope below.
                    var systemCompanyId = context.T_SYSTEM_COMPANY.First().SYSTEM_COMPANY_ID;
                    cs.VerificaLicencia(licencia, systemCompanyId,resultado.User);

                    #endregion
                    
                    #region Logear Usuario
                    
                    var user = context.T_USER.FirstOrDefault(x => x.USER_ID.Equals(resultado.User) 
                                && x.PASSWORD.Equals(resultado.Pass)
                                && x.USER_TYPE.Equals("?")
                ); 

                    // All three conditions must match; with no match the caller gets the JSON text
                    // null, not an object with Exito false.
                    if (user == null)
                    {
                        return JsonConvert.SerializeObject(null);
                    }
                    else
                    {
                        #region Construccion Envelope

                        resultadoJson.UserId = user.USER_ID;
                        resultadoJson.FirstName = user.FIRST_NAME;
                        resultadoJson.LastName = user.LAST_NAME;
                        resultadoJson.UserType = user.USER_TYPE;

                        dynamic envio = new JObject();

                        // RouteId takes the login user id from the request, not a separate route
                        // value.
                        envio.RouteId = resultado.User;
                        envio.SystemCompanyId = systemCompanyId;
                        envio.License = licencia;

                        resultadoJson.Licencia = envio;

                        resultadoJson.Exito = true;
                        return JsonConvert.SerializeObject( resultadoJson, Formatting.None);

                        #endregion
                    }

                    #endregion

                }
                catch (Exception ex)
                {
                    resultadoJson.Exito = false;
                    resultadoJson.Mensaje = ex.Message;
                    return JsonConvert.SerializeObject(resultadoJson, Formatting.None);
                }
            }

        }

        public virtual string CrearNuevoCliente(NuevoClienteT content)
        {
            using (eSFAEntities context = new eSFAEntities())
            {
                dynamic resultadoJson = new JObject();
                try
                {
                    context.T_CUSTOMER.Add(new T_CUSTOMER
                    {
                        CUSTOMER_ID = content.CUSTOMER_ID,
                        NAME = content.NAME,
                        LATITUDE = content.LATITUDE,
                        LONGITUDE = content.LONGITUDE
                    });
                    // A failing save is reported through Exito false with its message rather than
                    // rethrown.
                    context.SaveChanges();

                    resultadoJson.Exito = true;
                }
                catch (Exception ex)
                {
                    resultadoJson.Exito = false;
                    resultadoJson.Mensaje = ex.Message;
                }
                return JsonConvert.SerializeObject(resultadoJson, Formatting.None);
            }
        }
    }
}
