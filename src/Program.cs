/*
 * Opens one WebServiceHost per service class at the base address (first argument, else a local
 * default) plus the class name and ".svc/", prints each address, then blocks forever so the hosts
 * keep serving; a base without a trailing slash loses its last path segment.
 */
using System;
using System.ServiceModel.Web;
using System.Threading;

namespace eSFAApi
{
    /// <summary>
    /// Sirve los cuatro servicios como los servia IIS: &lt;base&gt;/WcfEsfaAdmin.svc/, /WcfIxdenex.svc/, etc.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var baseUri = new Uri(args.Length > 0 ? args[0] : "http://localhost:8080/");
            foreach (var servicio in new[] { typeof(WcfEsfaAdmin), typeof(WcfIxdenex), typeof(WcfJaltatia), typeof(WcfOlm) })
            {
                var host = new WebServiceHost(servicio, new Uri(baseUri, servicio.Name + ".svc/"));
                host.Open();
                Console.WriteLine(host.BaseAddresses[0]);
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
