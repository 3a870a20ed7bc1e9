/*
 * Entity Framework context over PostgreSQL that exposes the settings and slot tables. Each new
 * instance creates the database and schema if they do not exist yet.
 */
using Microsoft.EntityFrameworkCore;
using Sellerix.Probability.DAL.Models;
using System;

namespace Sellerix.Probability.DAL
{
    public class ProbabilityContext : DbContext
    {
        public ProbabilityContext()
        {
            // Runs on every construction, so whichever context is made first in a process can
            // create the database.
            Database.EnsureCreated();
        }

        public DbSet<CustomParameter> CustomParameters { get; set; }

        public DbSet<BaseItemSlot> BaseItemSlots { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The PROBABILITY_CONNECTION environment variable wins; otherwise a built-in local
            // connection string is used.
            optionsBuilder.UseNpgsql(Environment.GetEnvironmentVariable("PROBABILITY_CONNECTION")
                ?? "Host=localhost;Database=probability;Username=postgres;Password=postgres");
        }
    }
}
