/*
 * Wires up services and the HTTP pipeline. ConfigureServices registers data protection with
 * file-stored keys, MVC, session, the wide text encoder, forwarded-header trust, the data and
 * business classes, and a VarString settings object filled from configuration. Configure builds
 * the middleware chain in the order the framework needs: forwarded headers, error handling,
 * session, HTTPS redirection, static files, routing, auth, then endpoints. Static files are not
 * served for requests that map into the key directory, which sits under the web root.
 */
using System;
using System.IO;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption.ConfigurationModel;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Point.MVC6.Variable;
using Microsoft.Extensions.Hosting;
using Point.BLL;
using Point.DAL;
using Point.IDAL;
using Point.MVC6.Protection;
using Rotativa.AspNetCore;
using Microsoft.Extensions.WebEncoders;


namespace Point.MVC6
{
    public class Startup
    {
        /// <summary>
        /// Relative path, resolved against the process's current directory; it is both the
        /// data-protection key store and the folder that IsKeyFile hides from static file serving.
        /// </summary>
        private const string KeyPath = "./wwwroot/key";

        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Runs first so the key lifetime, application name and algorithms are registered
            // before the line below adds the same key directory again.
            MyProtection.SetDataProtection(services, KeyPath, "Point.MVC6");
            services.AddDataProtection().PersistKeysToFileSystem(new DirectoryInfo(KeyPath));
            
            
           services.AddMvc();
            services.AddSession();
            // Enable Korean
            services.Configure<WebEncoderOptions>(options => {
               // Lets the HTML encoder pass every Unicode range through as-is, so text outside
               // Basic Latin is not written out as numeric character entities.
               options.TextEncoderSettings = new TextEncoderSettings(UnicodeRanges.All);
            });
            services.Configure<ForwardedHeadersOptions>(options =>
            {
                // The client IP and the scheme (http/https) are taken from these headers, so HTTPS
                // redirection and HSTS act on the scheme the client actually used.
                options.ForwardedHeaders = ForwardedHeaders.XForwardedFor |
                                           ForwardedHeaders.XForwardedProto;
                // Forwarded headers are honored only when the request comes from this known proxy
                // or from loopback, which the options trust by default.
                options.KnownProxies.Add(IPAddress.Parse("10.0.0.100"));
            });


            services.AddControllersWithViews();
            // Transient: a new PointBLL is built on each resolve, and any IPointDAL it asks for
            // resolves to a new PointDAL.
            services.AddTransient<Point.BLL.PointBLL>();
            services.AddTransient<Point.IDAL.IPointDAL, Point.DAL.PointDAL>();


            services.Configure<VarString>(opt =>
            {
                opt.GENC = Configuration["ConnectionStrings:mduConnection"];
                opt.GPhone1 = Configuration["ConnectionStrings:mduConnection"];
                opt.GPhone2 = Configuration["ConnectionStrings:mduConnection"];
                opt.GPhone3 = Configuration["ConnectionStrings:mduConnection"];
                opt.GPhone4 = Configuration["ConnectionStrings:mduConnection"];
                opt.GPhone5 = Configuration["ConnectionStrings:mduConnection"];
                opt.GPhone6 = Configuration["ConnectionStrings:mduConnection"];
                opt.GPhone7 = Configuration["ConnectionStrings:mduConnection"];
                opt.GPhone8 = Configuration["ConnectionStrings:mduConnection"];
                opt.GPhone9 = Configuration["ConnectionStrings:mduConnection"];
                opt.GPhone10 = Configuration["ConnectionStrings:mduConnection"];
                // Convert returns 0 for a missing key (null); a value that is not a number throws
                // FormatException when the options are first read.
                opt.GConr = Convert.ToInt32(Configuration["GConr"]);
                opt.GConrName = Configuration["ConnectionStrings:mduConnection"];
                opt.GAmt = Convert.ToDouble(Configuration["GAmt"]);
                opt.GcAmt = Convert.ToDouble(Configuration["GcAmt"]);
                opt.GPoint = Convert.ToDouble(Configuration["GPoint"]);
                opt.GcPoint = Convert.ToDouble(Configuration["GcPoint"]);
                opt.Re_Phone = Configuration["ConnectionStrings:mduConnection"];
                opt.User_Id = Configuration["ConnectionStrings:mduConnection"];
                opt.User_Name = Configuration["ConnectionStrings:mduConnection"];
                opt.User_Unit1 = Convert.ToDouble(Configuration["User_Unit1"]);
                opt.User_Unit2 = Convert.ToDouble(Configuration["User_Unit2"]);
                opt.GKakaoKey = Configuration["ConnectionStrings:mduConnection"];
                opt.LocalKakaoKey = Configuration["ConnectionStrings:mduConnection"];
                opt.AutoSend = Configuration["ConnectionStrings:mduConnection"];
                opt.SendName = Configuration["ConnectionStrings:mduConnection"];
                opt.GTemplate = Configuration["ConnectionStrings:mduConnection"];
                opt.GKakaoPhone = Configuration["ConnectionStrings:mduConnection"];
                opt.KakaoApi = Configuration["KakaoApi"];
            });
            // Exposes the bound options value so classes can take VarString directly; IOptions
            // caches it, so every resolve gets the same instance.
            services.AddSingleton<VarString>(resolver =>
                resolver.GetRequiredService<IOptions<VarString>>().Value);
        }
        

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            // Placed first so that each later middleware sees the forwarded client address and
            // scheme.
            app.UseForwardedHeaders();
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // Outside Development, unhandled exceptions re-run the pipeline at /Home/Error.
                app.UseExceptionHandler("/Home/Error");
                app.UseHsts();
            }

            // Must come before the endpoints so controllers can read HttpContext.Session.
            app.UseSession();
            app.UseHttpsRedirection();
            // The static files branch runs only when IsKeyFile is false, so files in the key
            // folder fall through to routing instead of being served.
            app.UseWhen(context => !IsKeyFile(env, context.Request.Path), branch => branch.UseStaticFiles());
            // Routing has to come before authentication and authorization, and these before
            // UseEndpoints, so the matched endpoint is known when access is checked.
            app.UseRouting();
            app.UseAuthentication();
            app.UseAuthorization();

             app.UseEndpoints(endpoints =>
             {
                 endpoints.MapControllerRoute(
                     name: "default",
                     pattern: "{controller=Home}/{action=Index}/{id?}");
            });

            // Tells Rotativa to look for its tool files in the Rotativa folder under the web root.
            RotativaConfiguration.Setup(env.WebRootPath, "Rotativa");
        }

        /// <summary>
        /// Returns true when the request path maps to a physical file inside the key directory.
        /// Example: with a current directory of /app, a request for /key/k.xml maps to
        /// /app/wwwroot/key/k.xml, which starts with /app/wwwroot/key/, so the result is true.
        /// </summary>
        private static bool IsKeyFile(IWebHostEnvironment env, PathString path)
        {
            // Paths with no physical file behind them give null or empty here and are treated as
            // not a key file.
            var physicalPath = env.WebRootFileProvider?.GetFileInfo(path.Value ?? string.Empty)?.PhysicalPath;
            if (string.IsNullOrEmpty(physicalPath))
            {
                return false;
            }
            // The trailing separator stops a sibling such as /app/wwwroot/keyring/x from matching
            // the /app/wwwroot/key prefix.
            var keyDirectory = Path.GetFullPath(KeyPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                               + Path.DirectorySeparatorChar;
            return Path.GetFullPath(physicalPath).StartsWith(keyDirectory, StringComparison.OrdinalIgnoreCase);
        }
        
    }
}
