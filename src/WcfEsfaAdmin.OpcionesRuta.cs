/*
 * Builds a fixed list of four route menu options as JSON objects and returns them serialized as
 * one compact JSON array string. On any exception the method returns the exception message
 * instead, so callers receive a string on both paths.
 */
using Newtonsoft.Json.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using System;
using System.Dynamic;
using System.IO.Compression;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Transactions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;


namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
        public virtual string ObtenerOpcionesRuta(string user)
        {
            try
            {
                JArray opciones = new JArray();

                // Each option is a dynamic JObject, so assigning a member adds a JSON property of
                // that name. All four objects carry the same properties: ControlId, Name,
                // Description, and Navegate, which holds an image file name.
                dynamic opcion1 = new JObject();
                opcion1.ControlId = "btn_map_route_execution";
                opcion1.Name = "Ejecucion de Ruta";
                opcion1.Description = "Visualizar ejecucion de ruta en mapa";
                opcion1.Navegate = "ejecucion.png";
                opciones.Add(opcion1);

                dynamic opcion2 = new JObject();
                opcion2.ControlId = "btn_coverage_effectiveness_x_route";
                opcion2.Name = "Cobertura y Efectividad";
                opcion2.Description = "Cobertura de ruta y efectividad de venta";
                opcion2.Navegate = "cobertura.png";
                opciones.Add(opcion2);

                dynamic opcion3 = new JObject();
                opcion3.ControlId = "btn_integrate_tabulate_x_route";
                opcion3.Name = "Integrar Tabular";
                opcion3.Description = "Resumen de ventas";
                opcion3.Navegate = "integrar.png";
                opciones.Add(opcion3);

                dynamic opcion4 = new JObject();
                opcion4.ControlId = "btn_sales_x_family";
                opcion4.Name = "Ventas por Familia";
                opcion4.Description = "Visualizacion de ventas por agrupador";
                opcion4.Navegate = "familias.png";
                opciones.Add(opcion4);

                // Formatting.None writes the array on one line without indentation, keeping the
                // options in the order they were added.
                return Newtonsoft.Json.JsonConvert.SerializeObject(opciones, Newtonsoft.Json.Formatting.None);
            }
            catch (Exception e)
            {
                // On failure this returns plain message text rather than JSON, so a caller that
                // parses the result as an array fails on this path.
                return e.Message;
            }
        }
    }
}
