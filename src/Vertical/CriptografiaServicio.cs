using System;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Cytenor.Esfa.Modelo.Entidades;
using Newtonsoft.Json;

namespace eSFAApi.Vertical
{
    /// <summary>
    /// Holds the AES-CBC and DES-CBC string helpers and the per-company license checks.
    /// </summary>
    public class CriptografiaServicio
    {
        /// <summary>
        /// ObtenerLicencias and ObtenerTotalLicencias filter on this field, so a verification
        /// method must set it before they run.
        /// </summary>
        protected string IdEmpresa;
        private const string Llave = "LLAVE_DE_EJEMPLO";


        /// <summary>
        /// Encripta un texto con 16 caracteres de la llave en UTF8
        /// </summary>
        /// <param name="texto">texto a encriptar</param>
        public string Encriptar(string texto)
        {
            // Null or empty text is rejected before any encryption runs.
            if (string.IsNullOrEmpty(texto))
                throw new ArgumentException("eSFALic: El texto no puede estar en blanco.");
            return EncryptCbcStr(texto, Llave);
        }

        /// <summary>
        /// Desencripta un texto con 16 caracteres de la llave en UTF8
        /// </summary>
        /// <param name="textoEncriptado">texto a desencriptar</param>
        public string Desencriptar(string textoEncriptado)
        {
            if (string.IsNullOrEmpty(textoEncriptado))
                throw new ArgumentException("eSFALic: El texto no puede estar en blanco");
            return DecryptCbcStr(textoEncriptado, Llave);
        }

        private static RijndaelManaged GetRijndaelManaged(String secretKey)
        {
            // The key is the first 16 UTF-8 bytes of secretKey. A 10-byte key leaves bytes 10 to
            // 15 as zero, and longer keys are truncated. The same array serves as the IV, so equal
            // text always gives equal ciphertext.
            var keyBytes = new byte[16];
            var secretKeyBytes = Encoding.UTF8.GetBytes(secretKey);
            Array.Copy(secretKeyBytes, keyBytes, Math.Min(keyBytes.Length, secretKeyBytes.Length));
            return new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                KeySize = 128,
                BlockSize = 128,
                Key = keyBytes,
                IV = keyBytes
            };
        }

        private static byte[] EncryptCbc(byte[] plainBytes, RijndaelManaged rijndaelManaged)
        {
            // PKCS7 always adds padding: 20 bytes become 32, and 16 bytes also become 32.
            return rijndaelManaged.CreateEncryptor()
                .TransformFinalBlock(plainBytes, 0, plainBytes.Length);
        }

        private static byte[] DecryptCbc(byte[] encryptedData, RijndaelManaged rijndaelManaged)
        {
            // Wrong key bytes or altered data fail the padding check with a
            // CryptographicException.
            return rijndaelManaged.CreateDecryptor()
                .TransformFinalBlock(encryptedData, 0, encryptedData.Length);
        }

        private static string EncryptCbcStr(string plainText, string key)
        {
            var plain = Encoding.UTF8.GetBytes(plainText);
            return Convert.ToBase64String(EncryptCbc(plain, GetRijndaelManaged(key)));
        }

        private static string DecryptCbcStr(string encryptedText, string key)
        {
            // Input that is not valid Base64 throws a FormatException here.
            var encrypted = Convert.FromBase64String(encryptedText);

            return Encoding.UTF8.GetString(DecryptCbc(encrypted, GetRijndaelManaged(key)));
        }

        /// <summary>
        /// Cifra codificando bytes con Base64
        /// </summary>
        public string Cifrar(string textoPlano)
        {
            // Vector de inicialización estático
            var saltDwg = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            try
            {
                // Algoritmo simétrico de tipo block cipher que cifra bloques de 64 bits (8 bytes)
                var mcry = new DesEngine();

                // Clave estática
                var salt = Encoding.UTF8.GetBytes("CLAVE_DE_EJEMPLO".Substring(0, 8));

                // Bytes a cifrar
                var secretInputBytes = Encoding.UTF8.GetBytes(textoPlano);

                // PaddedBufferedBlockCipher pads with PKCS7 by default, and Init(true) sets it to
                // encrypt.
                var decEngine = new PaddedBufferedBlockCipher(new CbcBlockCipher(mcry)); // default => CBC

                decEngine.Init(true, new ParametersWithIV(new KeyParameter(salt), saltDwg));

                // Realiza ajustes pad si necesario
                var outputBytes = new byte[decEngine.GetOutputSize(secretInputBytes.Length)];

                // ProcessBytes writes only whole blocks. DoFinal writes the padded last block at
                // offset length, and GetOutputSize rounds up, so 10 input bytes give 16.
                var length = decEngine.ProcessBytes(secretInputBytes, 0, secretInputBytes.Length,
                    outputBytes, 0);
                decEngine.DoFinal(outputBytes, length);

                return Convert.ToBase64String(outputBytes);
            }
            catch (Exception e)
            {
                // Any failure returns the exception message in place of ciphertext.
                return e.Message;
            }
        }

        /// <summary>
        /// Verifica si la licencia existe y ha sido asignada al usuario
        /// </summary>
        /// <param name="licencia">Licencia que se esta verificando</param>
        /// <param name="idEmpresa">Identificador de la empresa</param>
        /// <param name="routeId"></param>
        /// <returns></returns>
        public bool VerificarLicenciaSincronizacion(T_ESFA_LICENSES licencia, string idEmpresa, string routeId)
        {
            IdEmpresa = idEmpresa;
            try
            {
                //Desencriptar la cantidad y las licencias actuales
                var split = Desencriptar(ObtenerTotalLicencias()).Split('$');

                // The decrypted record is split on '$': index 0 is the company, 2 is the allowed
                // count and 3 is the used count. A short record throws IndexOutOfRangeException.
                var cantidad = Convert.ToInt32(split[2]);
                var cantidadUsos = Convert.ToInt32(split[3]);

                // The license's own company is compared, not the idEmpresa argument.
                if (!licencia.SYSTEM_COMPANY_ID.Equals(split[0]))
                    throw new Exception("El ID de la empresa es diferente al resguardado en Licencias.");

                //Licencias guardadas
                var licencias = ObtenerLicencias();

                // The stored count must equal the row count, or the data is treated as corrupt.
                if (licencias.Length != cantidadUsos)
                    throw new Exception("Servidor de Licencias corrupto. ");

                if (licencias.Any(x => x.ROUTE_ID.Equals(routeId) && x.LICENSE.Equals(licencia.LICENSE)))
                    return true;

                throw new Exception("No existe una licencia para este dispositivo.");
            }
            catch (Exception e)
            {
                // Callers get only a base Exception that carries the message.
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Verifica si la licencia existe y ha sido asignada al usuario
        /// </summary>
        /// <param name="licencia">Licencia que se esta verificando</param>
        /// <param name="idEmpresa">Identificador de la empresa</param>
        /// <param name="routeId"></param>
        /// <returns></returns>
        public bool VerificaLicencia(string licencia, string idEmpresa, string routeId)
        {
            IdEmpresa = idEmpresa;
            try
            {
                //Desencriptar la cantidad y las licencias actuales
                var split = Desencriptar(ObtenerTotalLicencias()).Split('$');

                //Licencias guardadas
                var licencias = ObtenerLicencias();

                //Datos estadisticos del contador de licencias
                var cantidad = Convert.ToInt32(split[2]);
                var cantidadUsos = Convert.ToInt32(split[3]);

                if (licencias.Length != cantidadUsos)
                    throw new Exception("Servidor de Licencias corrupto. ");

                // Si existe el ID de la ruta y la licencia
                // En caso de sincronización batch de las ventas
                if (licencias.Any(x => x.ROUTE_ID.Equals(routeId) && x.LICENSE.Equals(licencia)))
                    return true;

                // Si existe el ID de la licencia
                if (licencias.Any(x => x.LICENSE.Equals(licencia)))
                    throw new Exception("Este dispositivo no coincide con la licencia asignada a la ruta");

                // Si no existe el ID de la licencia pero si el de ruta
                if (licencias.Any(x => x.ROUTE_ID.Equals(routeId)))
                    throw new Exception("La ruta no coincide con la licencia asignada al dispositivo");

                // With 5 allowed and 5 used, this is rejected. With 4 used, the device is inserted
                // and the count becomes 5.
                if (cantidad <= cantidadUsos)
                    throw new Exception("Se ha excedio la cantidad de licencias permitidas.");

                // The row is saved before the counter is rewritten, in a separate context. If the
                // update fails, later checks report the license server as corrupt.
                InsertarLicencia(licencia, idEmpresa, routeId);

                // InvariantCulture keeps the digits parsable by Convert.ToInt32.
                split[3] = (cantidadUsos + 1).ToString(CultureInfo.InvariantCulture);

                // All other fields, including index 1, are written back unchanged.
                var union = string.Join("$", split);

                // Encriptar la cantidad de usos, el número de licencias permitido y la empresa
                ActualizarLicencia(Encriptar(union), idEmpresa);

                return true;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Obtiene las licencias guardadas de la empresa
        /// </summary>
        /// <returns></returns>
        protected T_ESFA_LICENSES[] ObtenerLicencias()
        {
            using (var db = new eSFAEntities())
            {
                return db.T_ESFA_LICENSES.Where(x => x.SYSTEM_COMPANY_ID.Equals(IdEmpresa)).ToArray();
            }
        }

        /// <summary>
        /// Obtiene el registro encriptado con el total de licencias de la empresa
        /// </summary>
        /// <returns></returns>
        protected string ObtenerTotalLicencias()
        {
            using (var db = new eSFAEntities())
            {
                //split[0] = Empresa
                //split[2] = Cantidad de licencias permitidas 
                //split[3] = Cantidad de licencias en Uso
            
                //Retorno el campo de licencias de la base de datos
                var query = db.T_SYSTEM_COMPANY.FirstOrDefault(x => x.SYSTEM_COMPANY_ID.Equals(IdEmpresa));

                // A missing company yields an empty string, which Desencriptar rejects.
                return query != null ? query.RECORD : string.Empty;
            }
        }

        /// <summary>
        /// Inserta una licencia a la tabla T_ESFA_LICENSES
        /// </summary>
        protected bool InsertarLicencia(string licenciaEncriptada, string companiaId, string rutaId)
        {
            using (var db = new eSFAEntities())
            {
                db.T_ESFA_LICENSES.Add(new T_ESFA_LICENSES
                {
                    LICENSE = licenciaEncriptada,
                    SYSTEM_COMPANY_ID = companiaId,
                    ROUTE_ID = rutaId
                });

                db.SaveChanges();
            }
            return true;
        }

        /// <summary>
        /// Actualiza la licencia usada actualmente
        /// </summary>
        protected bool ActualizarLicencia(string licenciaEncriptada, string companiaId)
        {
            using (var db = new eSFAEntities())
            {
                // Entity Framework turns {0} and {1} into SQL parameters rather than formatting
                // them into the text.
                db.Database.ExecuteSqlCommand(
                    "update t_system_company set record = {0} where system_company_id = {1}",
                    licenciaEncriptada, companiaId);
            }
            return true;
        }
    }
}
