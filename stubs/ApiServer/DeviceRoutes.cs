// Stands in for the app's web API: country codes and the device routes.
using System;
using System.Linq;
using System.Security.Cryptography;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

using static ApiServer.DeviceStatuses;

namespace ApiServer
{
    public static class DeviceRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            // Routes without a device id check the passcode against the UUID in the posted body.
            app.MapPost("/countrycode/get/{p}", (string p, Device body) =>
            {
                if (!Passcode.IsValid(body.UUID, p))
                {
                    return Results.Unauthorized();
                }
                return Results.Json(store.Countries);
            });

            app.MapPost("/devices/create/{p}", (string p, Device device, HttpContext context) =>
            {
                if (!Passcode.IsValid(device.UUID, p))
                {
                    return Results.Unauthorized();
                }
                lock (store)
                {
                    if (store.Devices.Any(d => IsLive(d) && d.Country == device.Country && d.PhoneNumber == device.PhoneNumber))
                    {
                        return ApiServerApp.Refuse(context, StatusCodes.Status409Conflict, "Phone number already registered");
                    }
                    device.Id = Guid.NewGuid().ToString();
                    device.Status = INACTIVE;
                    store.Devices.Add(device);
                    return Results.Json(device);
                }
            });

            app.MapPut("/devices/update/{id}/{p}", (string id, string p, Device changes) =>
            {
                IResult error = ApiServerApp.CheckDevice(store, id, p, out Device device);
                if (error != null)
                {
                    return error;
                }
                lock (store)
                {
                    device.FirstName = changes.FirstName;
                    device.LastName = changes.LastName;
                    device.Email = changes.Email;
                    device.Description = changes.Description;
                    // The phone number is fixed once it has been verified.
                    if (device.Status == INACTIVE)
                    {
                        device.Country = changes.Country;
                        device.PhoneNumber = changes.PhoneNumber;
                    }
                }
                return Results.Ok();
            });

            app.MapGet("/devices/status/{id}/{p}", (string id, string p) =>
            {
                IResult error = ApiServerApp.CheckDevice(store, id, p, out Device device);
                return error ?? Results.Json(new { device.Status });
            });

            app.MapPut("/devices/updatetoken/{id}/{p}", (string id, string p, UpdateTokenRequest request) =>
            {
                IResult error = ApiServerApp.CheckDevice(store, id, p, out Device device);
                if (error != null)
                {
                    return error;
                }
                lock (store)
                {
                    if (device.Status == DISABLED || device.Status == DELETED || device.Status == MIGRATED)
                    {
                        return ApiServerApp.StatusRefusal(device);
                    }
                    device.Token = new Token { Value = request.Token, UpdateTokenReqAt = request.UpdateTokenReqAt };
                }
                return Results.Ok();
            });

            app.MapDelete("/devices/delete/{id}/{p}", (string id, string p) =>
            {
                IResult error = ApiServerApp.CheckDevice(store, id, p, out Device device);
                if (error != null)
                {
                    return error;
                }
                lock (store)
                {
                    store.Devices.Remove(device);
                }
                return Results.Ok();
            });

            app.MapGet("/devices/sendsms/{id}/{p}", (string id, string p) =>
            {
                IResult error = ApiServerApp.CheckDevice(store, id, p, out Device device);
                if (error != null)
                {
                    return error;
                }
                SmsMessage message;
                lock (store)
                {
                    string countryCode = store.Countries.FirstOrDefault(c => c.Name == device.Country)?.Code;
                    message = new SmsMessage
                    {
                        MessageId = Guid.NewGuid().ToString(),
                        DeviceId = id,
                        Phone = "+" + countryCode + device.PhoneNumber,
                        Code = RandomNumberGenerator.GetInt32(100000, 1000000),
                        SentAt = DateTime.UtcNow
                    };
                    SmsGateway.Send(store, message);
                }
                // Plain text: the app posts the id back as it reads it.
                return Results.Text(message.MessageId, "text/plain");
            });

            app.MapPost("/devices/verifysmscode/{id}/{p}", (string id, string p, VerifySmsRequest request) =>
            {
                IResult error = ApiServerApp.CheckDevice(store, id, p, out Device device);
                if (error != null)
                {
                    return error;
                }
                lock (store)
                {
                    SmsMessage message = store.SmsOutbox.FirstOrDefault(m => m.MessageId == request.SmsMessageId && m.DeviceId == id);
                    if (message == null || message.Code != request.AuthCode
                        || (DateTime.UtcNow - message.SentAt).TotalSeconds > SmsGateway.CodeLifetimeSeconds)
                    {
                        return Results.BadRequest();
                    }
                    if (device.Status == INACTIVE)
                    {
                        device.Status = ACTIVE;
                    }
                    store.VerifiedDeviceIds.Add(id);
                }
                return Results.Ok();
            });

            app.MapPost("/devices/getusingphonenumber/{p}", (string p, Device query) =>
            {
                if (!Passcode.IsValid(query.UUID, p))
                {
                    return Results.Unauthorized();
                }
                lock (store)
                {
                    Device found = store.Devices
                        .Where(d => d.Status != DELETED && d.Country == query.Country && d.PhoneNumber == query.PhoneNumber)
                        .OrderBy(d => d.Status == MIGRATED ? 1 : 0)
                        .FirstOrDefault();
                    return found == null ? Results.NotFound() : Results.Json(found);
                }
            });

            // The body is this phone's device carrying the old device's country and number.
            app.MapPost("/devices/migratedevice/{p}", (string p, Device phone, HttpContext context) =>
            {
                if (!Passcode.IsValid(phone.UUID, p))
                {
                    return Results.Unauthorized();
                }
                lock (store)
                {
                    Device old = store.Devices.FirstOrDefault(d => IsLive(d) && d.Country == phone.Country && d.PhoneNumber == phone.PhoneNumber);
                    if (old == null)
                    {
                        return ApiServerApp.Refuse(context, StatusCodes.Status404NotFound, "No device to migrate");
                    }
                    if (!store.VerifiedDeviceIds.Remove(old.Id))
                    {
                        return ApiServerApp.Refuse(context, StatusCodes.Status403Forbidden, "Phone number not verified");
                    }
                    old.Status = MIGRATED;

                    phone.Id = Guid.NewGuid().ToString();
                    phone.Status = ACTIVE;
                    phone.FirstName = old.FirstName;
                    phone.LastName = old.LastName;
                    phone.Email = old.Email;
                    phone.Description = old.Description;
                    store.Devices.Add(phone);

                    foreach (Asset asset in store.Accounts.Concat<Asset>(store.CreditCards).Concat(store.IoTs))
                    {
                        if (asset.DeviceId == old.Id)
                        {
                            asset.DeviceId = phone.Id;
                        }
                    }
                    return Results.Json(phone);
                }
            });
        }

        /// <summary>
        /// A device that still holds its phone number: not deleted and not migrated away.
        /// </summary>
        private static bool IsLive(Device device)
        {
            return device.Status != DELETED && device.Status != MIGRATED;
        }
    }
}
