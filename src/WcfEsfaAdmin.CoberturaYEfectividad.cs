/*
 * Builds a JSON report of coverage and effectiveness for one route on one day. It uses that day's
 * key performance indicator rows and the customers scheduled on the route for that weekday. The
 * latest reading supplies the current figures. With two or more readings, the average minutes per
 * visit and an estimated finish time are added. Failures come back as JSON with Exito false
 * instead of being thrown.
 */
using System.ServiceModel;
using System.Linq;
using System.Data.Entity;
using System;
using Newtonsoft.Json.Linq;
using Cytenor.Esfa.Modelo.Entidades;
using Newtonsoft.Json;
using System.Device.Location;

namespace eSFAApi
{
    public partial class WcfEsfaAdmin : IWcfEsfaAdmin
    {
            //FUNCION PARA BUSCAR LA INFORMACION DE COBERTURA Y EFECTIVIDAD
       public virtual string ObtenerCoberturaYEfectividad(string routeId, string fecha)
        {
            using (eSFAEntities bd = new eSFAEntities())
            {
            //ASIGNO LA CLASE DINAMICA AL JOBEJCT
            dynamic retorno = new JObject();

            try
            {
                // fecha must hold three dash-separated integers in year, month, day order; a
                // missing or non-numeric part throws and ends in the catch branch.
                String[] fields = fecha.Split('-');
                DateTime thisDay = new DateTime(int.Parse(fields[0]), int.Parse(fields[1]), int.Parse(fields[2]));
                // TruncateTime compares only the date part, so readings at any hour of that day
                // match; ordering by curr_date makes the last element the latest reading.
                var ListaKPI = bd.T_KEY_PERFORMANCE_INDICATORS.Where(x => DbFunctions.TruncateTime(x.curr_date) == DbFunctions.TruncateTime(thisDay) 
                && x.route_id.Equals(routeId)).OrderBy(x => x.curr_date).ToList();

                // An empty day is reported through the catch branch with this message.
                if(ListaKPI.Count == 0)
                    throw new Exception("No hay informacion el dia de hoy para esta ruta");

                var ultimoKPI = ListaKPI.LastOrDefault();

                //LASIGNO Y OBTENGO EL DIA QUE ESTOY VISITANDO EN ESTE MOMENTO
                String diaActual = "0";
                // The schedule day is the requested date's weekday.
                switch (thisDay.DayOfWeek)
                {
                    // Weekdays map to the digits "0" for Sunday through "6" for Saturday, which
                    // are compared as strings against DAY_.
                    case DayOfWeek.Sunday:
                        diaActual = "0";
                        break;
                    case DayOfWeek.Monday:
                        diaActual = "1";
                        break;
                    case DayOfWeek.Tuesday:
                        diaActual = "2";
                        break;
                    case DayOfWeek.Wednesday:
                        diaActual = "3";
                        break;
                    case DayOfWeek.Thursday:
                        diaActual = "4";
                        break;
                    case DayOfWeek.Friday:
                        diaActual = "5";
                        break;
                    case DayOfWeek.Saturday:
                        diaActual = "6";
                        break;
                }

                // obtengo el total de clientes a visitar en el dia actual
                int clientesActual = bd.T_CUSTOMERS_X_T_ROUTE.Count(x => x.ROUTE_ID.Equals(routeId) && x.DAY_.Equals(diaActual) && x.WEEK_.Equals("1"));

                //GUARDAR LA INFO EN UN OBJETO DYNAMICO
                retorno.VisitasRealizadas = Convert.ToInt32(Math.Round(clientesActual * ultimoKPI.coverage.Value, 0));
                retorno.ClientesXRuta = clientesActual;
                retorno.Coverage = ultimoKPI.coverage;
                retorno.Effectiveness = ultimoKPI.effectiveness;

                if (ListaKPI.Count > 1)
                {
                    var tiempo = ultimoKPI.curr_date - ListaKPI.FirstOrDefault().curr_date;
                    // The span from the first to the last reading is divided by the number of
                    // gaps. For example, 5 readings over 120 minutes give 30 minutes per visit.
                    var minxvisita = tiempo.Value.TotalMinutes / (ListaKPI.Count - 1);
                    retorno.TiempoXVisita = minxvisita;
                    
                    // Each customer not yet covered adds the average minutes. With 20 customers at
                    // coverage 0.45, 9 are done, so the 11 remaining add 330 minutes to the last
                    // reading.
                    retorno.HoraEstimada = ((DateTime) ultimoKPI.curr_date).AddMinutes(

                        minxvisita * 
                        (clientesActual - Math.Round(clientesActual * Convert.ToDouble(ultimoKPI.coverage.Value),0))
                        
                        );
                }

                retorno.Exito = true;

                return JsonConvert.SerializeObject(retorno, Formatting.None);
            }
            catch (Exception ex)
            {
                // Fields set before the failure stay in retorno and are serialized along with the
                // error.
                retorno.Exito = false;
                retorno.Mensaje = ex.Message;
                return JsonConvert.SerializeObject(retorno, Formatting.None);
            }
            }

        }
    }
}
