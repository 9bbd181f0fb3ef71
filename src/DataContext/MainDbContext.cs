using System;
using Microsoft.EntityFrameworkCore;
using Point.Model;

namespace Point.DataContext
{
    public static class DbManager
    {
        // The shop database of the partner that logged in (its CS_DB); login sets it.
        public static string DbName { get; set; }

        // MariaDB on this machine; the environment variable POINT_DB_SERVER replaces this part.
        public static readonly string Server = Environment.GetEnvironmentVariable("POINT_DB_SERVER")
            ?? "Server=127.0.0.1;Port=3306;User ID=point;Password=point;";

        private static readonly ServerVersion Version = ServerVersion.Parse("10.11-mariadb");

        public static void Use(DbContextOptionsBuilder options, string database)
        {
            options.UseMySql(Server + "Database=" + database, Version);
        }
    }

    // The shop's database: members, stores, staff, sales and memos.
    public class MainDbContext : DbContext
    {
        public DbSet<Customer> Customer { get; set; }
        public DbSet<Code_Conr> Code_Conr { get; set; }
        public DbSet<Code_Sawon> Code_Sawon { get; set; }
        public DbSet<Sale_Tran> Sale_Tran { get; set; }
        public DbSet<Cust_Memo> Cust_Memo { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            DbManager.Use(optionsBuilder, DbManager.DbName);
        }
    }
}
