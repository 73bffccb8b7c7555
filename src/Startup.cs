/*
 * Configures the host's services and request pipeline, and brings the MySQL schema up to date at
 * startup. Configure first lets EnsureCreated build the database if it is missing. ExecuteStrings
 * then adds the inhabiles table and the evidencias.FechaModificacion column when they are missing.
 * Finally, the culture is fixed to es-MX and the middleware is assembled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SGI2.Models;

namespace SGI2 {
    public class Startup {

        private readonly IConfiguration _configuration;

        public Startup(IConfiguration configuration)
        {
            this._configuration = configuration;
        }

        public void ConfigureServices(IServiceCollection services) {
            // Raises the multipart body size limit to its maximum, so this setting never rejects a
            // form upload for its size.
            services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(opt => opt.MultipartBodyLengthLimit = long.MaxValue);
            // Session data is kept in the in-memory distributed cache, so it lives in this process
            // only and is lost on restart.
            services.AddDistributedMemoryCache();
            services.AddSession();

            // Uses cookie authentication under the "Cookies" scheme. Users who are not signed in
            // are sent to /Home/Index, and forbidden ones to /Home/AccessDenied.
            services.AddAuthentication("Cookies").AddCookie(options => {
                options.LoginPath = "/Home/Index";
                options.AccessDeniedPath = "/Home/AccessDenied";
                options.LogoutPath = "/Home/Logout";
                options.Cookie.Name = "sgiv3cookie";
            });
            string cadena = this._configuration.GetConnectionString("SGIDatabase");

            services.AddDbContext<sgidb3Context>(options => {
                // AutoDetect connects to the server with the same connection string to read its
                // version.
                options.UseMySql(cadena, ServerVersion.AutoDetect(cadena));
                }, ServiceLifetime.Scoped
                 , ServiceLifetime.Scoped
                );
            services.AddMvc();
        }

        private void ExecuteStrings(sgidb3Context ctx){
            // The foreign key references periodos, so this must run after that table exists, which
            // is why Configure calls EnsureCreated first.
            var inhabiles = @"CREATE TABLE IF NOT EXISTS `inhabiles` (`Id` int NOT NULL AUTO_INCREMENT, `FechaInicio` date NOT NULL,`FechaTermino` date NOT NULL, `Descripcion` text NOT NULL, `IdPeriodo` int NOT NULL, PRIMARY KEY (`Id`), KEY `fkinhabilperiodo_idx` (`IdPeriodo`), CONSTRAINT `fkinhabilperiodo` FOREIGN KEY (`IdPeriodo`) REFERENCES `periodos` (`Id`)) ENGINE=InnoDB;";
            ctx.Database.ExecuteSqlRaw(inhabiles);

            //Se agrega el campo
            var update = 
            @"
            SELECT 1 AS Id, 1 AS IdProceso, '' AS Descripcion, 0 AS Eliminado 
            FROM INFORMATION_SCHEMA.COLUMNS 
            WHERE TABLE_NAME = 'evidencias' 
            AND COLUMN_NAME = 'FechaModificacion'
        ";

            // The SELECT returns columns shaped like an Evidencia (Id, IdProceso, Descripcion,
            // Eliminado), so EF can map it through Evidencias. It yields a row only when
            // FechaModificacion already exists.
            var existe = ctx.Evidencias.FromSqlRaw(update).Any();
            if (!existe )
             {

                 string aplicar = @"
            ALTER TABLE `evidencias`
            ADD COLUMN `FechaModificacion` DATE NOT NULL DEFAULT '0001-01-01';";
                ctx.Database.ExecuteSqlRaw(aplicar);
            }

        }

        public IWebHostEnvironment HostEnvironment { get; set; }
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, sgidb3Context ctx) {

            HostEnvironment = env;
            using (var serviceScope = app.ApplicationServices.GetRequiredService<IServiceScopeFactory>().CreateScope())
            {
                var ctxx = serviceScope.ServiceProvider.GetService<sgidb3Context>();
                // EnsureCreated builds the whole model only when the database is missing. On an
                // existing database it changes nothing, hence the manual steps in ExecuteStrings.
                ctxx.Database.EnsureCreated();
            }

            ExecuteStrings(ctx);

            var options = new RequestLocalizationOptions
            {
                SupportedCultures = new List<CultureInfo>
                {
                new CultureInfo("es-MX")
                },
                SupportedUICultures = new List<CultureInfo>
                {
                new CultureInfo("es-MX")
                },

                DefaultRequestCulture = new Microsoft.AspNetCore.Localization.RequestCulture("es-MX"),
                FallBackToParentCultures = true,
                FallBackToParentUICultures = true,
                RequestCultureProviders = null
                 

            };

             System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("es-MX");
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("es-MX");            
            System.Globalization.CultureInfo.CurrentCulture = new CultureInfo("es-MX");
              System.Globalization.CultureInfo.CurrentUICulture = new CultureInfo("es-MX");
              // With RequestCultureProviders null, no request can choose another culture, so each
              // request runs in es-MX, matching the thread defaults set above.
              app.UseRequestLocalization(options);
            if (env.IsDevelopment())
                app.UseDeveloperExceptionPage();
            // Static files are served before routing and authentication, so they need no login.
            app.UseFileServer();

            app.UseRouting();
            
            app.UseForwardedHeaders(new ForwardedHeadersOptions
            {
                ForwardedHeaders = Microsoft.AspNetCore.HttpOverrides.ForwardedHeaders.XForwardedFor | Microsoft.AspNetCore.HttpOverrides.ForwardedHeaders.XForwardedProto
            });

            app.UseAuthentication();
            app.UseAuthorization();
            app.UseSession();
            app.UseEndpoints(endpoints => {
                endpoints.MapDefaultControllerRoute();
            });
        }
    }
}
