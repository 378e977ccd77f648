// Stand-in for the Miretra backend: its entry point. `dotnet run --project stubs/MiretraApi --urls http://127.0.0.1:5080`
// serves it until stopped; MiretraApiServer.Start(url) serves it in-process (tests) and answers a handle
// that stops it when disposed. Each start seeds a new in-memory store from data.json.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace MiretraApi
{
    public static class MiretraApiServer
    {
        public static void Main(string[] args)
        {
            Build(args, out _).Run();
        }

        /// <summary>
        /// Starts the stand-in on the given address; port 0 takes a free port.
        /// </summary>
        public static RunningApi Start(string url = "http://127.0.0.1:0")
        {
            var app = Build(new[] { "--urls", url }, out var store);
            app.StartAsync().GetAwaiter().GetResult();
            var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            return new RunningApi(app, new Uri(address.TrimEnd('/') + "/"), store);
        }

        private static WebApplication Build(string[] args, out Store store)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            store = Store.Load(Path.Combine(AppContext.BaseDirectory, "data.json"));
            builder.Services.AddSingleton(store);
            builder.Services.AddSignalR();

            var app = builder.Build();
            SharedRoutes.Map(app, store);
            DriverRoutes.Map(app, store);
            BackOfficeRoutes.Map(app, store);
            CustomerRoutes.Map(app, store);
            return app;
        }
    }

    public sealed class RunningApi : IDisposable
    {
        private readonly WebApplication _app;

        internal RunningApi(WebApplication app, Uri baseAddress, Store store)
        {
            _app = app;
            BaseAddress = baseAddress;
            Store = store;
        }

        public Uri BaseAddress { get; }

        public Store Store { get; }

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
