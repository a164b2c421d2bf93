/*
 * Declares the JSON-over-HTTP WCF contract for the admin API. Read-only queries are GET routes
 * whose path segments bind to string parameters, while login, new-client creation and KPI requests
 * are POSTs carrying a JSON body that binds to a DTO. Every operation returns a string, so with
 * JSON response format the result goes out as a JSON string literal and callers must parse any
 * structured content inside it.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using Cytenor.Esfa.Modelo.Entidades.DTO;

namespace eSFAApi
{
    [ServiceContract]
    public interface IWcfEsfaAdmin
    {
        [OperationContract]
        [WebGet(UriTemplate = "/Routes/{user}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerRutas(string user);

        [OperationContract]
        [WebGet(UriTemplate = "/Ops/{user}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerOpcionesRuta(string user);

        /// <summary>
        /// Each {name} in the UriTemplate must match a parameter name, compared case-insensitively,
        /// or the service fails to open. The fecha value arrives as raw path text and is not parsed
        /// here, so a value containing '/' will not match this route.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/RouteExecution/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerEjecucionRuta(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/CE/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerCoberturaYEfectividad(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/IT/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerIntegrarTabular(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/VXF/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerVentasPorFamilia(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/VXO/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerVentasPorObjetivo(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/ED1/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerEjecucionDia1(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/ED2/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerEjecucionDia2(string routeId, string fecha);

        [OperationContract]
        [WebGet(UriTemplate = "/NSR/{routeId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerRazonesDeNoVenta(string routeId, string fecha);

        /// <summary>
        /// Keyed by user rather than route, unlike the report routes above it, though it keeps the
        /// same two-segment shape.
        /// </summary>
        [OperationContract]
        [WebGet(UriTemplate = "/NOT/{userId}/{fecha}", ResponseFormat = WebMessageFormat.Json)]
        string ObtenerNotificaciones(string userId, string fecha);


        /// <summary>
        /// With a bare body style the request body is the UserT JSON object itself, not one wrapped
        /// in a property named after the parameter.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/Login", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
             BodyStyle = WebMessageBodyStyle.Bare, Method = "POST")]
        string Login(UserT content);

        [OperationContract]
        [WebInvoke(UriTemplate = "/CrearNuevoCliente", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
             BodyStyle = WebMessageBodyStyle.Bare, Method = "POST")]
        string CrearNuevoCliente(NuevoClienteT content);

        /// <summary>
        /// KPI is a POST so that the KpiT criteria can travel in the body rather than in path
        /// segments.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/KPI", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json,
             BodyStyle = WebMessageBodyStyle.Bare, Method = "POST")]
        string KPI(KpiT content);
    }
}
