/*
 * Entity Framework context that opens the connection string named CallTracEntities from
 * configuration.
 */
namespace ComplianceApplication
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public partial class CallTracEntities : DbContext
    {
        public CallTracEntities()
            : base("name=CallTracEntities")
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Code First from building the model, so the mapping must come
            // from model metadata and not from these classes.
            throw new UnintentionalCodeFirstException();
        }
    }
}
