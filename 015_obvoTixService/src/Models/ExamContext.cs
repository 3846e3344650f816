/*
 * Entity Framework context for exams and their logs. It adds a convention that also maps
 * non-public properties marked [Column], such as the whitelist string on Exam.
 */
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Linq;
using System.Reflection;
using System.ComponentModel.DataAnnotations.Schema;
using System;
using System.Collections.Generic;

namespace obvoTix.Service.Models
{
    public class ExamContext : DbContext
    {
        public ExamContext()
               : base("ExamContext")
        {

        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Conventions.Add(new NonPublicColumnAttributeConvention());
        }

        public DbSet<Exam> Exams { get; set; }
        public DbSet<ExamLog> ExamLogs { get; set; }
    }

    public sealed class NonPublicColumnAttributeConvention : Convention
    {
        public NonPublicColumnAttributeConvention()
        {
            // Applies only to entity types for which NonPublicProperties returns a non-null set,
            // and maps each returned property as a column.
            this.Types().Having(NonPublicProperties)
                .Configure((config, properties) =>
                {
                    foreach (var propInfo in properties)
                    {
                        config.Property(propInfo);
                    }
                });
        }

        /// <summary>
        /// Finds non-public instance properties that carry ColumnAttribute, including inherited
        /// attributes. It returns null instead of an empty array when there are none, and that is
        /// how Having leaves the type out.
        /// </summary>
        private IEnumerable<PropertyInfo> NonPublicProperties(Type type)
        {

            var properties = type.GetProperties(BindingFlags.NonPublic
                                                | BindingFlags.GetProperty
                                                | BindingFlags.SetProperty
                                                | BindingFlags.Instance)
                                                .Where(propInfo => propInfo.GetCustomAttributes(
                                                    typeof(ColumnAttribute), true).Length > 0);
            return properties.ToArray().Length == 0 ? null : properties.ToArray();
        }
    }
}
