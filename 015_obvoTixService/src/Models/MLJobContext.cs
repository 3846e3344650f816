/*
 * Entity Framework context exposing stored MLJob records under the name MLJobContext.
 */
using System.Data.Entity;

namespace obvoTix.Service.Models
{
    public class MLJobContext : DbContext
    {

        public MLJobContext()
            : base("MLJobContext")
        {

        }

        public DbSet<MLJob> MLJobs { get; set; }
    }
}
