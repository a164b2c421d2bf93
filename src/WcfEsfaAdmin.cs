/*
 * Returns the routes tied to a user as a JSON array string. Routes the user supervises are looked
 * up first, and if there are none, the routes assigned to the user through the route-user link
 * table are used instead. Each route is copied into a JSON object with a fixed image name. Any
 * exception is returned as its message text instead of JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.AccessControl;
using System.Device.Location;
using System.Net.Mail;
using System.ServiceModel.Channels;
using System.Security.Cryptography;
using System.Data.Entity;
using Cytenor.Esfa.Modelo.Entidades;

namespace eSFAApi
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        public virtual string ObtenerRutas(string user)
        {
            try
            {
                using (eSFAEntities db = new eSFAEntities())
                {
                    JArray rutas = new JArray();
                    // Rows with a null or empty SUPERVISOR never match.
                    List<T_ROUTE> routes = db.T_ROUTE.Where(x => !string.IsNullOrEmpty(x.SUPERVISOR) && x.SUPERVISOR.Equals(user)).ToList();
                    if (!routes.Any())
                    {
                        // The user goes in through the @p0 parameter. A null user becomes an empty
                        // string, so it only matches an empty USER_ID.
                        routes = db.Database.SqlQuery<T_ROUTE>("SELECT b.* FROM T_ROUTE_X_T_CAT_USER a JOIN T_ROUTE b ON a.ROUTE_ID = b.ROUTE_ID WHERE a.USER_ID = @p0", user ?? string.Empty).ToList();
                    }

                    foreach (var r in routes) {
                        dynamic item = new JObject();

                        item.RouteId = r.ROUTE_ID;
                        item.Description = r.DESCRIPTION;
                        item.SaleEmployeeId = r.SALE_EMPLOYEE_ID;
                        item.WarehouseId = r.WAREHOUSE_ID;
                        item.DiscountCode = r.DISCOUNT_CODE;
                        item.Name = r.NAME;
                        // Every route gets the same image name.
                        item.PathImagen = "Rutas.png";
                        
                        rutas.Add(item);
                    }

                    return JsonConvert.SerializeObject(rutas);
                }
            }
            catch (Exception ex)
            {
                // Callers get plain message text here, not a JSON array, so they must tell the two
                // kinds of result apart by content.
                return ex.Message;
            }
        }
    }
}
