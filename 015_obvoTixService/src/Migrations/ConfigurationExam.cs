/*
 * Sets up migrations for the exam context with automatic migrations turned off. It also seeds one
 * enabled exam that has a title, a password, a URL and two whitelisted hosts.
 */
namespace obvoTix.Service.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Collections.Generic;
    using Models;

    internal sealed class ConfigurationExam : DbMigrationsConfiguration<obvoTix.Service.Models.ExamContext>
    {
        public ConfigurationExam()
        {
            // With this set to false, schema changes come only from explicit migration classes
            // such as the numbered exam migrations, and never from model drift.
            AutomaticMigrationsEnabled = false;
        }

        /// <summary>
        /// Entity Framework runs Seed after migrations are applied, so this code runs on every
        /// database update and has to be safe to repeat.
        /// </summary>
        protected override void Seed(obvoTix.Service.Models.ExamContext context)
        {
            // AddOrUpdate matches on the title, so the fresh Guid below does not cause
            // each Seed run to add another exam.
            context.Exams.AddOrUpdate(e => e.Title, new Exam[]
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
