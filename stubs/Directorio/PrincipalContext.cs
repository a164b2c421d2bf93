// Reemplazo del directorio del dominio (ver README): Mono no trae System.DirectoryServices.AccountManagement y aqui
// no hay dominio. Acepta solo las cuentas de la appSetting CuentasAD ("usuario:clave;usuario2:clave2") y rechaza
// cualquier otra credencial.
using System.Configuration;
using System.Linq;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain = 1
    }

    public enum ContextOptions
    {
        Negotiate = 1
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name)
        {
        }

        public bool ValidateCredentials(string userName, string password, ContextOptions options)
        {
            return (ConfigurationManager.AppSettings["CuentasAD"] ?? string.Empty)
                .Split(';')
                .Contains(userName + ":" + password);
        }

        public void Dispose()
        {
        }
    }
}
