/*
 * Hosts a local ASP.NET Core web server on a fixed loopback port and publishes that port to other
 * processes. The constructor opens or creates a named event and clears it. Run sets up logging,
 * extends PATH and collects [Inject] types through BuilderHelper, then builds the host with the
 * Autofac factory and resolves the Application from the startup services. It then starts the
 * server, writes the port into named shared memory and signals the event. When the application's
 * Run returns, the event is cleared and the host is stopped, with progress and status text
 * reported to the startup controller along the way.
 */
using Autofac.Extensions.DependencyInjection;
using Calabash.Common;
using Calabash.Util.Win32;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Windows;

namespace Calabash.App.Common
{
    /// <summary>
    /// Base for a concrete host. TStartup must derive from Startup because it is passed to
    /// UseStartup, and only subclasses can call the protected Run.
    /// </summary>
    public abstract class AppHost<TStartup> where TStartup : Startup
    {
        private readonly IApplicationHostConfigure configure;
        private readonly string[] environment_path;
        private readonly string[] assemblies;

        private readonly int listener_port;
        private readonly IStartupController startupController;
        /// <summary>
        /// Kept in a field so the named mapping that holds the port stays open while this object
        /// lives; Windows discards a named mapping once every handle to it is closed.
        /// </summary>
        private MemoryMappedFile mmf;
        /// <summary>
        /// Four bytes, the size of the int port written by WriteHttpPortShareMemory.
        /// </summary>
        private const int BUFFER_SIZE = 4;

        /// <summary>
        /// Handle of the named event that tells other processes the port in shared memory can be
        /// read.
        /// </summary>
        private IntPtr http_port_ready_event;

        protected AppHost(IApplicationHostConfigure configure, IStartupController startupController, string[] environment_path, string[] assemblies, int listener_port)
        {
            this.configure = configure;
            this.environment_path = environment_path;
            this.assemblies = assemblies;
            this.listener_port = listener_port;
            this.startupController = startupController;

            string event_name = GetHttpPortReadyEventName();
            // An event that already has this name is reused, so hosts using the same name share
            // one signal; a new event is created only when opening fails.
            http_port_ready_event = Win32Helper.OpenEvent(Win32Helper.EVENT_ALL_ACCESS, false, event_name);
            if (http_port_ready_event == IntPtr.Zero)
            {
                http_port_ready_event = Win32Helper.CreateEvent(IntPtr.Zero, true, false, event_name);
            }
            // Clears any leftover signal, so nothing waiting on the event sees it as ready before
            // this instance has written its port.
            Win32Helper.ResetEvent(http_port_ready_event);
        }

        /// <summary>
        /// Joins the per-user roaming application data folder with the AppId; LoggerProvider writes
        /// its logs under this path.
        /// </summary>
        protected virtual string GetAppDataPath(IApplicationHostConfigure configure)
        {
            string appname = configure.AppId;
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appname);
        }

        protected void Run(string[] args)
        {
            AppCommandLineArgs command_line_params = new AppCommandLineArgs();

            string app_data_path = GetAppDataPath(configure);
            AppConfigure app_config = new AppConfigure(listener_port, app_data_path);

            // Built before the host exists, so configuration steps and early failures can already
            // be logged.
            LoggerProvider logger_provider = new LoggerProvider(app_config);
            ILogger logger = ((ILoggerProvider)logger_provider).GetLogger("app");

            startupController.Process(0);
            startupController.Message("正在初始化应用......");
            Stopwatch watch = new Stopwatch();
            string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            //加载组件相关的可执行文件的变量路径
            //加载obs的可执行文件

            EnvironmentHelper.AddEnvironmentPaths(new string[] {
                    Path.Combine(BaseDirectory, "cef"),
                    Path.Combine(BaseDirectory, "obs","bin","64bit")
            });

            // Also visible to any child process started later, since child processes inherit the
            // environment.
            Environment.SetEnvironmentVariable("__CALABASH__WEB_PORT__", listener_port.ToString());

            watch.Start();

            // Must run before builder.Build. The factory's CreateBuilder calls Setup, which
            // registers only the types that Initialize collected, and ConfigureServices adds MVC
            // parts only from assemblies that are already loaded.
            BuilderHelper.Initialize(assemblies);

            IHostBuilder builder = Host.CreateDefaultBuilder(args)
               .UseServiceProviderFactory(new CustomAutofacServiceProviderFactory())
               .ConfigureAppConfiguration((context, build) =>
               {
                   //当前的程序程序集

                   var entry_assembly = System.Reflection.Assembly.GetEntryAssembly();

                   var file_list = entry_assembly.GetManifestResourceNames().ToList();

                   bool debug_model = false;

                   // bool.TryParse sets the out value to false when it fails, so a value such as
                   // "yes" leaves debug mode off and falls through to the --development check.
                   if (command_line_params.TryGetValue("--debug", out string debugval))
                   {
                       bool.TryParse(debugval, out debug_model);
                   }

                   if (!debug_model && command_line_params.TryGetValue("--development", out debugval))
                   {
                       bool.TryParse(debugval, out debug_model);
                   }

                   //不管是不是调试模式，都要进行判断
                   string current_file = file_list.Where(p => p.EndsWith(debug_model || context.HostingEnvironment.IsDevelopment() ? "config.Development.json" : "config.json")).FirstOrDefault();

                   // When no resource matches, no JSON source is added and only the
                   // CreateDefaultBuilder sources apply.
                   if (!string.IsNullOrEmpty(current_file))
                   {
                       logger.Debug(current_file);
                       var stream = entry_assembly.GetManifestResourceStream(current_file);
                       build.AddJsonStream(stream);
                   }
               })
               .ConfigureServices((services) =>
               {
                   var mvc_builder = services.AddMvc();

                   //不停的添加相关依赖的Controllers
                   foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().ToList())
                   {
                       // Every assembly loaded at this point becomes an MVC application part, so
                       // its controllers are discovered.
                       mvc_builder.AddApplicationPart(assembly);
                   }




                   services.AddControllers();
                   //添加跨域
                   services.AddCors(options =>
                   {
                       // Defines a policy named "Default" that allows any origin, method and
                       // header; it takes effect only where the pipeline or a controller applies
                       // it.
                       options.AddPolicy(name: "Default",
                                         builder =>
                                         {
                                             builder.AllowAnyOrigin();
                                             builder.AllowAnyMethod();
                                             builder.AllowAnyHeader();
                                         });
                   });


                   // Registered as existing instances, so DI hands out the same objects this
                   // method already uses.
                   services.AddSingleton(typeof(IAppCommandLineArgs), command_line_params);
                   services.AddSingleton(typeof(IApplicationHostConfigure), configure);
                   services.AddSingleton(typeof(IAppConfigure), app_config);
                   services.AddSingleton(typeof(ILoggerProvider), logger_provider);
                   services.AddSingleton(typeof(ICalabashServiceProvider), typeof(CalabashServiceProvider));
                   services.AddSingleton(typeof(IStartupController), startupController);
               })
               .ConfigureWebHostDefaults((webBuilder) =>
                {
                    // Binds only the loopback address at listener_port, so the server can be
                    // reached from this machine only.
                    webBuilder.UseStartup<TStartup>()
                              .UseUrls($"http://127.0.0.1:{listener_port}");
                });



            using (var host = builder.Build())
            {
                // Resolving each singleton-style [Inject] type whose constructor accepts an
                // IMessageBus creates it now; its name is logged, and the first one that is an
                // Application is kept.
                var app = BuilderHelper.GetStartupServiceTypes().Select(p =>
                {
                    logger.Info(p.Name);
                    return host.Services.GetService(p);
                }).ToList().Where(p => p is Application).FirstOrDefault() as Application;

                if (app == null)
                {
                    // Returns before the server starts, so the event stays cleared and no port is
                    // published.
                    logger.Debug("Server Initialize Failed");
                    return;
                }

                watch.Stop();
                logger.Debug(string.Format("应用程序初始化耗时：{0}秒", watch.Elapsed.TotalSeconds));
                startupController.Message("应用程序初始化成功......");
                startupController.Process(9);

                // The server starts before the port is published, so a process woken by the event
                // can connect right away.
                host.Start();

                WriteHttpPortShareMemory();

                logger.Debug($"http://localhost:{listener_port}");

                app.Run();
                // The event is cleared first so waiters stop treating the port as usable, and only
                // then is the server stopped.
                Win32Helper.ResetEvent(http_port_ready_event);
                host.StopAsync().Wait();
            }
        }

        /// <summary>
        /// Both names can be overridden, and any reader must use the same names.
        /// </summary>
        protected virtual string GetHttpPortShareMemory() => "CALABASH.ECA.HTTP_PORT";
        protected virtual string GetHttpPortReadyEventName() => "CALABASH.ECAH.HTT_PORT_READY";

        private void WriteHttpPortShareMemory()
        {
            // Disposes any earlier mapping so that only one handle is held.
            if (this.mmf != null)
            {
                this.mmf.Dispose();
                this.mmf = null;
            }

            this.mmf = MemoryMappedFile.CreateOrOpen(GetHttpPortShareMemory(), BUFFER_SIZE);
            using (var stream = this.mmf.CreateViewStream())
            {
                BinaryWriter writer = new BinaryWriter(stream);
                // Writes the port as four bytes in machine byte order; on x86/x64, port 5000
                // (0x1388) becomes 88 13 00 00.
                writer.Write(BitConverter.GetBytes(this.listener_port));
            }

            // Signalled only after the write has finished, so a reader woken by it finds the port
            // already in place.
            Win32Helper.SetEvent(http_port_ready_event);
        }

    }
}
