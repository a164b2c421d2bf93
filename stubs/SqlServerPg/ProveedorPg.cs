// Reemplazo de SQL Server (ver README): proveedor de EF6 y de ADO.NET propio que deja escribir el SQL al
// proveedor de SQL Server de Entity Framework y lo ejecuta en PostgreSQL por medio de Npgsql.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.SqlServer;
using System.Data.SqlClient;
using System.Linq;
using Npgsql;

namespace SqlServerPg
{
    /// <summary>
    /// Fabrica de ADO.NET registrada en system.data/DbProviderFactories.
    /// </summary>
    public sealed class FabricaPg : DbProviderFactory
    {
        public static readonly FabricaPg Instance = new FabricaPg();

        public override DbConnection CreateConnection() => new ConexionPg();
        public override DbCommand CreateCommand() => new ComandoPg();
        public override DbParameter CreateParameter() => new SqlParameter();
    }

    /// <summary>
    /// Servicios de EF6 registrados en entityFramework/providers: el SQL lo genera el proveedor de SQL Server.
    /// </summary>
    public sealed class ServiciosPg : DbProviderServices
    {
        public static readonly ServiciosPg Instance = new ServiciosPg();

        /// <summary>
        /// Fixed at "2008" whatever server sits behind the connection, whereas SqlProviderServices
        /// derives the token from the SQL Server version, so the generated SQL here always follows
        /// that one dialect.
        /// </summary>
        protected override string GetDbProviderManifestToken(DbConnection connection) => "2008";

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
            => SqlProviderServices.Instance.GetProviderManifest(manifestToken);

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
            => new DefinicionPg(SqlProviderServices.Instance.CreateCommandDefinition(providerManifest, commandTree).CreateCommand());

        private sealed class DefinicionPg : DbCommandDefinition
        {
            public DefinicionPg(DbCommand prototipo) : base(prototipo, Copiar)
            {
            }

            private static DbCommand Copiar(DbCommand origen)
            {
                var comando = new ComandoPg { CommandText = origen.CommandText };
                foreach (ICloneable parametro in origen.Parameters)
                    comando.Parameters.Add(parametro.Clone());
                return comando;
            }
        }
    }

    /// <summary>
    /// Conexion que envuelve a NpgsqlConnection y repite sus cambios de estado, como EF necesita.
    /// </summary>
    public sealed class ConexionPg : DbConnection
    {
        internal readonly NpgsqlConnection Interna = new NpgsqlConnection();

        public ConexionPg()
        {
            Interna.StateChange += (s, e) => OnStateChange(e);
        }

        public override string ConnectionString { get => Interna.ConnectionString; set => Interna.ConnectionString = value; }
        public override string Database => Interna.Database;
        public override string DataSource => Interna.DataSource;
        public override string ServerVersion => Interna.ServerVersion;
        public override ConnectionState State => Interna.State;
        protected override DbProviderFactory DbProviderFactory => FabricaPg.Instance;

        public override void ChangeDatabase(string databaseName) => Interna.ChangeDatabase(databaseName);
        public override void Open() => Interna.Open();
        public override void Close() => Interna.Close();
        protected override DbCommand CreateDbCommand() => new ComandoPg { Connection = this };

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
            => new TransaccionPg(this, Interna.BeginTransaction(isolationLevel));

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Interna.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class TransaccionPg : DbTransaction
    {
        private readonly ConexionPg conexion;
        internal readonly NpgsqlTransaction Interna;

        public TransaccionPg(ConexionPg conexion, NpgsqlTransaction interna)
        {
            this.conexion = conexion;
            Interna = interna;
        }

        protected override DbConnection DbConnection => conexion;
        public override IsolationLevel IsolationLevel => Interna.IsolationLevel;
        public override void Commit() => Interna.Commit();
        public override void Rollback() => Interna.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Interna.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Comando con parametros SqlParameter; al ejecutarse traduce el T-SQL y los copia a un NpgsqlCommand.
    /// </summary>
    public sealed class ComandoPg : DbCommand
    {
        private readonly SqlParameterCollection parametros = new SqlCommand().Parameters;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; } = 30;
        /// <summary>
        /// A StoredProcedure value is kept but never passed on: Preparar sends CommandText to
        /// Npgsql as plain text, unlike SqlCommand, which calls the procedure by name.
        /// </summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection => parametros;

        /// <summary>
        /// Does nothing, unlike SqlCommand.Cancel, which asks the server to stop a running command;
        /// here a command runs until it ends or reaches CommandTimeout.
        /// </summary>
        public override void Cancel()
        {
        }

        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter() => new SqlParameter();
        public override int ExecuteNonQuery() => Preparar().ExecuteNonQuery();
        public override object ExecuteScalar() => Preparar().ExecuteScalar();
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => new LectorEnMemoria(Preparar().ExecuteReader(behavior));

        private NpgsqlCommand Preparar()
        {
            var comando = new NpgsqlCommand(TraductorSql.Traducir(CommandText), ((ConexionPg)Connection).Interna,
                (Transaction as TransaccionPg)?.Interna) { CommandTimeout = CommandTimeout };
            foreach (SqlParameter p in parametros)
                comando.Parameters.Add(new NpgsqlParameter(p.ParameterName, p.Value ?? DBNull.Value) { DbType = p.DbType });
            return comando;
        }
    }

    /// <summary>
    /// Lector con las filas ya leidas: SQL Server, con MultipleActiveResultSets, deja abrir una consulta mientras se
    /// recorre otra en la misma conexion; PostgreSQL no, asi que cada resultado se lee entero y se cierra enseguida.
    /// </summary>
    public sealed class LectorEnMemoria : DbDataReader
    {
        private readonly string[] nombres;
        private readonly Type[] tipos;
        private readonly string[] tiposBd;
        private readonly List<object[]> filas = new List<object[]>();
        private readonly int afectadas;
        private int actual = -1;
        private bool cerrado;

        public LectorEnMemoria(DbDataReader lector)
        {
            using (lector)
            {
                var columnas = Enumerable.Range(0, lector.FieldCount).ToArray();
                nombres = columnas.Select(lector.GetName).ToArray();
                tipos = columnas.Select(lector.GetFieldType).ToArray();
                tiposBd = columnas.Select(lector.GetDataTypeName).ToArray();
                while (lector.Read())
                {
                    var valores = new object[lector.FieldCount];
                    lector.GetValues(valores);
                    filas.Add(valores);
                }
            }
            afectadas = lector.RecordsAffected;
        }

        public override int FieldCount => nombres.Length;
        public override bool HasRows => filas.Count > 0;
        public override bool IsClosed => cerrado;
        public override int RecordsAffected => afectadas;
        public override int Depth => 0;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read() => ++actual < filas.Count;
        /// <summary>
        /// Always false, unlike SqlDataReader.NextResult, which moves to the next result of a
        /// batch: the constructor keeps only the first result of the PostgreSQL reader and any
        /// later ones are dropped when it is disposed.
        /// </summary>
        public override bool NextResult() => false;
        public override void Close() => cerrado = true;
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override string GetName(int ordinal) => nombres[ordinal];
        public override Type GetFieldType(int ordinal) => tipos[ordinal];
        public override string GetDataTypeName(int ordinal) => tiposBd[ordinal];

        public override int GetOrdinal(string name)
        {
            var ordinal = Array.FindIndex(nombres, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (ordinal < 0)
                throw new IndexOutOfRangeException(name);
            return ordinal;
        }

        public override object GetValue(int ordinal) => filas[actual][ordinal];
        public override bool IsDBNull(int ordinal) => GetValue(ordinal) is DBNull;

        public override int GetValues(object[] values)
        {
            var cantidad = Math.Min(values.Length, FieldCount);
            Array.Copy(filas[actual], values, cantidad);
            return cantidad;
        }

        // Las conversiones dejan leer, por ejemplo, el count(*) de PostgreSQL (bigint) como el int de SQL Server.
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal));
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal));
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal));
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal));
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal));
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal));
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal));
        public override Guid GetGuid(int ordinal) => (Guid)GetValue(ordinal);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal));
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal));
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal));
        public override string GetString(int ordinal) => Convert.ToString(GetValue(ordinal));

        /// <summary>
        /// Throws, whereas SqlDataReader.GetBytes copies a slice of a binary value into buffer;
        /// GetChars below does the same for text, so such columns can only be read whole through
        /// GetValue.
        /// </summary>
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
            => throw new NotSupportedException();

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
            => throw new NotSupportedException();
    }
}
