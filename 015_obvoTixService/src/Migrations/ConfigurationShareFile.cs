/*
 * Sets up migrations for the share-file context with automatic migrations turned off. It seeds one
 * share record whose file list and user list are stored as JSON strings.
 */
namespace obvoTix.Service.Migrations
{
    using System.Data.Entity.Migrations;
    using System;
    using Models;
    using System.Collections.Generic;
    using Newtonsoft.Json;

    internal sealed class ConfigurationShareFile : DbMigrationsConfiguration<obvoTix.Service.Models.ShareFileContext>
    {
        public ConfigurationShareFile()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(obvoTix.Service.Models.ShareFileContext context)
        {
            // Both JSON strings are written with TypeNameHandling.All, which embeds $type
            // metadata, so any code that reads Files or Item back must deserialize with matching
            // type handling. The fixed ID makes AddOrUpdate update this row instead of adding a
            // copy.
            context.ShareFiles.AddOrUpdate(s => s.ID, new ShareFile[]
                {
                new ShareFile { ID= new Guid("c1d4ca8b-5618-4abe-9601-b8453e78c7b8"), Title="MigrationShare", TimeStamp=DateTime.Now, Files=JsonConvert.SerializeObject(new List<string>{ "test1.pdf","test2.pdf" }, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All }), Initiator="administrator", Path="C:\\tmp", Item=JsonConvert.SerializeObject(new List<User>{new User { Username= "m.muster", Role= Helper.UserType.Student} }, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All }) }
            }
            );
        }
    }
}
