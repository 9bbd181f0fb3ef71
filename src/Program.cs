/*
 * Starts the app by building the default generic host, with web host defaults, and running it. The
 * Startup class supplies the services and request pipeline.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

namespace Point.MVC6
{
    public class Program
    {
        public static void Main(string[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // Startup's ConfigureServices and Configure are called by the host while it is
                    // being built.
                    webBuilder.UseStartup<Startup>();
                });
    }
}
