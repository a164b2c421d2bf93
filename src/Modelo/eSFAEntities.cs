using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Cytenor.Esfa.Modelo.Entidades
{
    /// <summary>
    /// Contexto del modelo de la base de datos eSFA; la cadena de conexion se llama eSFAEntities en la configuracion.
    /// </summary>
    public partial class eSFAEntities : DbContext
    {
        static eSFAEntities()
        {
            // La base de datos ya existe: el modelo no la crea ni la valida.
            Database.SetInitializer<eSFAEntities>(null);
        }

        public eSFAEntities() : base("name=eSFAEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Cada clase se mapea a la tabla con su propio nombre.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        public virtual DbSet<T_ROUTE> T_ROUTE { get; set; }
        public virtual DbSet<T_KEY_PERFORMANCE_INDICATORS> T_KEY_PERFORMANCE_INDICATORS { get; set; }
        public virtual DbSet<T_CUSTOMERS_X_T_ROUTE> T_CUSTOMERS_X_T_ROUTE { get; set; }
        public virtual DbSet<T_SYSTEM_COMPANY> T_SYSTEM_COMPANY { get; set; }
        public virtual DbSet<T_USER> T_USER { get; set; }
        public virtual DbSet<t_kpi_sales> t_kpi_sales { get; set; }
        public virtual DbSet<t_kpi_sales_row> t_kpi_sales_row { get; set; }
        public virtual DbSet<t_kpi_log> t_kpi_log { get; set; }
        public virtual DbSet<T_SHIPMENT_PRIORITY> T_SHIPMENT_PRIORITY { get; set; }
        public virtual DbSet<T_ESFA_LICENSES> T_ESFA_LICENSES { get; set; }
        public virtual DbSet<T_CUSTOMER> T_CUSTOMER { get; set; }
    }
}
