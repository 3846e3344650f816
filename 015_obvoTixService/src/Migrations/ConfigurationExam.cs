namespace obvoTix.Service.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Collections.Generic;
    using Models;

    internal sealed class ConfigurationExam : DbMigrationsConfiguration<obvoTix.Service.Models.ExamContext>
    {
        public ConfigurationExam()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(obvoTix.Service.Models.ExamContext context)
        {
            // Without a match expression, AddOrUpdate matches on the key, so the fresh Guid below
            // never matches and each Seed run adds another exam.
            context.Exams.AddOrUpdate(new Exam[]
            {
                new Exam
                {
                    ID = System.Guid.NewGuid(),
                    Title = "Initial Exam",
                    Description = "Lorem Ipsum",
                    Created = System.DateTime.UtcNow,
                    Enabled = true,
                    Password = "obvoTix 3.0",
                    Url = "https://klassenarbeiten.example/sites/00000",
                    WhitelistUrls = new List<string>() { "www.heise.de", "www.google.de" }
                }
            });
        }
    }
}
