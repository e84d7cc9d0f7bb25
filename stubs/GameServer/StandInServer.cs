// Stand-in of the game's servers: one Kestrel host on 127.0.0.1 answering the HTTP API (/api/...),
// the Faye realtime endpoint (/faye, Bayeux over a WebSocket), the asset bundles (/asset_bundles/...)
// and the site pages the client opens in its web view. A test starts it in-process with
// StandInServer.Start(0) (a free port) and disposes it at the end.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    public sealed class StandInServer : IDisposable
    {
        readonly WebApplication _app;

        /// <summary>The port it listens on (the free port it got when started with 0).</summary>
        public int Port { get; private set; }

        /// <summary>http://127.0.0.1:PORT: the API host, the site host, and the base of the other URLs.</summary>
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>127.0.0.1:PORT, the form the client's JALRIREN_SERVER setting takes.</summary>
        public string Host { get { return "127.0.0.1:" + Port; } }

        /// <summary>The players, sessions and masters it serves, kept in memory while it runs.</summary>
        public GameState State { get; private set; }

        /// <summary>One line per request when set (the program sets it to the console).</summary>
        public Action<string> Log { get; set; }

        internal Realtime Realtime { get; private set; }

        /// <summary>While true the realtime endpoint is down (a dropped connection): its sockets are
        /// closed and new ones refused, while the API still answers.</summary>
        public bool RealtimeDown
        {
            get { return Realtime.Down; }
            set
            {
                Realtime.Down = value;
                if (value) Realtime.CloseAll();
            }
        }

        StandInServer(WebApplication app)
        {
            _app = app;
        }

        /// <summary>
        /// Starts the stand-in on 127.0.0.1:port (0 picks a free port) with the data of dataDir
        /// (default: the data/ folder beside the assembly) and returns once it accepts requests.
        /// </summary>
        public static StandInServer Start(int port, string dataDir = null)
        {
            var state = GameState.Load(dataDir ?? DefaultDataDir());

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions {
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, SignalFreeLifetime>();
            builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, port));
            var app = builder.Build();

            var server = new StandInServer(app) { State = state };
            server.Realtime = new Realtime();
            // A realtime publish is a request too: its channel and what it carried.
            server.Realtime.Published += (channel, data) => server.WriteLog("PUBLISH " + channel + " " + (data == null ? "" : data.ToJsonString()));
            var api = new Api(server);
            var assets = new Assets(server);

            app.UseWebSockets(new WebSocketOptions { KeepAliveInterval = TimeSpan.FromSeconds(30) });
            app.Run(context => server.Dispatch(context, api, assets));

            app.StartAsync().GetAwaiter().GetResult();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            server.Port = new Uri(address).Port;
            return server;
        }

        Task Dispatch(HttpContext context, Api api, Assets assets)
        {
            var path = context.Request.Path.Value ?? "/";
            if (path == Realtime.PATH || path.StartsWith(Realtime.PATH + "/"))
            {
                return Realtime.Handle(context);
            }
            if (path.StartsWith(Assets.PATH))
            {
                return assets.Handle(context);
            }
            if (path.StartsWith("/api/") || path.StartsWith("/debug/"))
            {
                return api.Handle(context);
            }
            return SitePage(context);
        }

        /// <summary>
        /// The site pages (notices, help, textbook …) that the client shows in its web view: a plain
        /// page naming the path.
        /// </summary>
        static Task SitePage(HttpContext context)
        {
            if (!HttpMethods.IsGet(context.Request.Method))
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            }
            context.Response.ContentType = "text/html; charset=utf-8";
            var title = WebUtility.HtmlEncode(context.Request.Path.Value);
            return context.Response.WriteAsync("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + title +
                "</title></head><body><h1>" + title + "</h1><p>お知らせはありません。</p></body></html>");
        }

        internal void WriteLog(string line)
        {
            var log = Log;
            if (log != null) log(line);
        }

        static string DefaultDataDir()
        {
            var dir = Path.Combine(AppContext.BaseDirectory, "data");
            if (Directory.Exists(dir)) return dir;
            return Path.Combine(Path.GetDirectoryName(typeof(StandInServer).Assembly.Location), "data");
        }

        /// <summary>
        /// The host takes no Ctrl+C or SIGTERM of its own: the program or the test that started
        /// the stand-in decides when it stops.
        /// </summary>
        sealed class SignalFreeLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken cancellationToken) { return Task.CompletedTask; }
            public Task StopAsync(CancellationToken cancellationToken) { return Task.CompletedTask; }
        }

        public void Dispose()
        {
            Realtime.CloseAll();
            _app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
        }
    }
}
