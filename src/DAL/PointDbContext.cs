using Microsoft.EntityFrameworkCore;
using Point.DataContext;
using SMS_Vellaria.Models;

namespace Point.DAL.DataContext
{
    // The SMS relay's database: partners and the SMS/MMS queues. The relay keeps its monthly
    // logs there too, read with SqlQueryExtensions.RawSqlQuery.
    public class PointDbContext : DbContext
    {
        public const string DbName = "PointSMS";

        public DbSet<RenvoLorSMS> RenvoLorSMS { get; set; }
        public DbSet<VELLARIA_SMS> VELLARIA_SMS { get; set; }
        public DbSet<VELLARIA_MMS> VELLARIA_MMS { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            DbManager.Use(optionsBuilder, DbName);
        }
    }
}
