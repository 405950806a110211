// Stands in for the app's web API: entry point, set-up and the checks the routes share.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ApiServer
{
    public static class ApiServerApp
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds the server with all routes, listening on http://127.0.0.1:5080/ unless args give
        /// --urls. Its Store is a singleton: app.Services.GetRequiredService&lt;Store&gt;().
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrWhiteSpace(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            // Only warnings from ASP.NET itself, so the SMS lines stand out.
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            // Replies keep the app's property names (Id, UUID, Status...) instead of camel case.
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);

            Store store = new Store();
            string countries = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "countries.json"));
            store.Countries.AddRange(JsonSerializer.Deserialize<List<Country>>(countries));
            builder.Services.AddSingleton(store);

            WebApplication app = builder.Build();
            DeviceRoutes.Map(app, store);
            AssetRoutes.Map(app, store);
            NotificationRoutes.Map(app, store);
            return app;
        }

        /// <summary>
        /// Finds the device a route names and checks the passcode against its UUID; returns the
        /// error to answer with (404, 401), or null.
        /// </summary>
        internal static IResult CheckDevice(Store store, string id, string passcode, out Device device)
        {
            device = store.FindDevice(id);
            if (device == null)
            {
                return Results.NotFound();
            }
            if (!Passcode.IsValid(device.UUID, passcode))
            {
                return Results.Unauthorized();
            }
            return null;
        }

        /// <summary>
        /// As CheckDevice, and a device that is not ACTIVE gets 403 with its status.
        /// </summary>
        internal static IResult CheckActiveDevice(Store store, string id, string passcode, out Device device)
        {
            IResult error = CheckDevice(store, id, passcode, out device);
            if (error == null && device.Status != DeviceStatuses.ACTIVE)
            {
                return StatusRefusal(device);
            }
            return error;
        }

        /// <summary>
        /// 403 with the device's status number as plain text, which the app publishes as a status
        /// change.
        /// </summary>
        internal static IResult StatusRefusal(Device device)
        {
            return Results.Text(device.Status.ToString(), "text/plain", statusCode: StatusCodes.Status403Forbidden);
        }

        /// <summary>
        /// An error whose reason phrase (shown by the app) and body both carry the reason.
        /// </summary>
        internal static IResult Refuse(HttpContext context, int statusCode, string reason)
        {
            context.Features.Get<IHttpResponseFeature>().ReasonPhrase = reason;
            return Results.Text(reason, "text/plain", statusCode: statusCode);
        }
    }
}
