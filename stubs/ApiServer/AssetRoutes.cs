// Stands in for the app's web API: a device's online accounts, credit cards and IoT devices.
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ApiServer
{
    public static class AssetRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            app.MapGet("/assets/get/{deviceId}/{p}", (string deviceId, string p) =>
            {
                IResult error = ApiServerApp.CheckActiveDevice(store, deviceId, p, out _);
                if (error != null)
                {
                    return error;
                }
                lock (store)
                {
                    return Results.Json(new
                    {
                        Accounts = store.Accounts.Where(a => a.DeviceId == deviceId).ToList(),
                        CreditCards = store.CreditCards.Where(c => c.DeviceId == deviceId).ToList(),
                        IoTs = store.IoTs.Where(i => i.DeviceId == deviceId).ToList()
                    });
                }
            });

            MapAssets(app, store, "onlineaccounts", store.Accounts, (stored, changes) =>
            {
                stored.FirstName = changes.FirstName;
                stored.LastName = changes.LastName;
                stored.Description = changes.Description;
            });
            MapAssets(app, store, "creditcards", store.CreditCards, (stored, changes) =>
            {
                stored.FirstName = changes.FirstName;
                stored.LastName = changes.LastName;
                stored.Description = changes.Description;
            });
            MapAssets(app, store, "iots", store.IoTs, (stored, changes) =>
            {
                stored.Name = changes.Name;
                stored.Description = changes.Description;
            });
        }

        /// <summary>
        /// Create, update and delete for one kind of asset; update copies the fields its request
        /// carries through the given action.
        /// </summary>
        private static void MapAssets<T>(WebApplication app, Store store, string name, List<T> assets, Action<T, T> update) where T : Asset
        {
            app.MapPost("/" + name + "/create/{deviceId}/{p}", (string deviceId, string p, T asset) =>
            {
                IResult error = ApiServerApp.CheckActiveDevice(store, deviceId, p, out _);
                if (error != null)
                {
                    return error;
                }
                asset.Id = Guid.NewGuid().ToString();
                asset.DeviceId = deviceId;
                asset.IsActive = true;
                if (asset is CreditCard card)
                {
                    card.CardProvider = CardProvider(card.CardNumber);
                }
                lock (store)
                {
                    assets.Add(asset);
                }
                return Results.Json(new { asset.Id });
            });

            app.MapPut("/" + name + "/update/{deviceId}/{p}", (string deviceId, string p, T changes) =>
            {
                IResult error = ApiServerApp.CheckActiveDevice(store, deviceId, p, out _);
                if (error != null)
                {
                    return error;
                }
                lock (store)
                {
                    T stored = assets.FirstOrDefault(a => a.Id == changes.Id && a.DeviceId == deviceId);
                    if (stored == null)
                    {
                        return Results.NotFound();
                    }
                    update(stored, changes);
                }
                return Results.Ok();
            });

            app.MapDelete("/" + name + "/delete/{id}/{deviceId}/{p}", (string id, string deviceId, string p) =>
            {
                IResult error = ApiServerApp.CheckActiveDevice(store, deviceId, p, out _);
                if (error != null)
                {
                    return error;
                }
                lock (store)
                {
                    if (assets.RemoveAll(a => a.Id == id && a.DeviceId == deviceId) == 0)
                    {
                        return Results.NotFound();
                    }
                }
                return Results.Ok();
            });
        }

        /// <summary>
        /// The card's network from its leading digits.
        /// </summary>
        private static string CardProvider(string cardNumber)
        {
            string digits = new string((cardNumber ?? string.Empty).Where(char.IsDigit).ToArray());
            int Prefix(int length) => digits.Length >= length ? int.Parse(digits.Substring(0, length)) : -1;

            if (Prefix(1) == 4)
            {
                return "Visa";
            }
            if ((Prefix(2) >= 51 && Prefix(2) <= 55) || (Prefix(4) >= 2221 && Prefix(4) <= 2720))
            {
                return "Mastercard";
            }
            if (Prefix(2) == 34 || Prefix(2) == 37)
            {
                return "American Express";
            }
            if (Prefix(4) == 6011 || Prefix(2) == 65 || (Prefix(3) >= 644 && Prefix(3) <= 649))
            {
                return "Discover";
            }
            return "Unknown";
        }
    }
}
