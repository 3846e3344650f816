/*
 * Entity Framework context exposing ShareFile records as ShareFiles, using the connection string
 * or database name ShareFileContext.
 */
using System.Data.Entity;
using System.Web;
using obvoTix.Service.Helper;

namespace obvoTix.Service.Models
{
    using Context = System.Web.Http.GlobalConfiguration;

    public class ShareFileContext : DbContext
    {
        public ShareFileContext() : base("ShareFileContext")
        {
        }

        public DbSet<ShareFile> ShareFiles { get; set; }
    }
}
