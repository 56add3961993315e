/*
 * Base startup class that AppHost passes to UseStartup; subclasses override ConfigureServices and
 * Configure to add services and middleware. Configure can take ICalabashServiceProvider as a
 * parameter because AppHost registers it as a singleton.
 */
using Calabash.Common;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System.Reflection;

namespace Calabash.App.Common
{
    public class Startup
	{
		public Startup(IConfiguration configuration)
		{
			Configuration = configuration;
		}

        [Obfuscation(Exclude = true)]
        public virtual void ConfigureServices(IServiceCollection services)
		{
           
		}

		protected IConfiguration Configuration { get; }

		[Obfuscation(Exclude = true)]
        public virtual void Configure(IApplicationBuilder app,ICalabashServiceProvider serviceProvider, IWebHostEnvironment env)
		{
			// Detailed exception pages are shown only in the Development environment.
			if (env.IsDevelopment())
			{
				app.UseDeveloperExceptionPage();
			}

        }
	}
}
