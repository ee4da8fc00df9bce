/*
 * Exposes the compliance application's database tables to Entity Framework as queryable, trackable
 * sets, using a database-first model whose connection comes from Utility.getEntityConnection().
 */
namespace ComplianceApplication
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class belrerenEntities : DbContext
    {
        /// <summary>
        /// Each new context uses whatever connection Utility.getEntityConnection() returns when it
        /// is constructed.
        /// </summary>
        public belrerenEntities()
            : base(Utility.getEntityConnection())
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from building a Code First model, so the
            // mapping must come from existing model metadata.
            throw new UnintentionalCodeFirstException();
        }
    
        /// <summary>
        /// Entity Framework fills these settable DbSet properties when the context is created.
        /// </summary>
        public virtual DbSet<tbl_ComplianceAudit> tbl_ComplianceAudit { get; set; }
        public virtual DbSet<tbl_ddi> tbl_ddi { get; set; }
        public virtual DbSet<tbl_ExcludedCli> tbl_ExcludedCli { get; set; }
        public virtual DbSet<tbl_extensions> tbl_extensions { get; set; }
        public virtual DbSet<tbl_login> tbl_login { get; set; }
        public virtual DbSet<tbl_system> tbl_system { get; set; }
        public virtual DbSet<tbl_connections> tbl_connections { get; set; }
        public virtual DbSet<tblvrcall> tblvrcalls { get; set; }
        public virtual DbSet<tmsdata> tmsdatas { get; set; }
        public virtual DbSet<tbl_departments> tbl_departments { get; set; }
        public virtual DbSet<tbl_RecordingPolicy> tbl_RecordingPolicy { get; set; }
    }
}
