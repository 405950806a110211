// Stands in for the app's web API: answers to notifications.
using System;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ApiServer
{
    public static class NotificationRoutes
    {
        public static void Map(WebApplication app, Store store)
        {
            // The first answer to a message is kept; every caller learns which device gave it.
            app.MapPost("/notification/notificationresponse/{deviceId}/{p}", (string deviceId, string p, NotificationRequest request) =>
            {
                IResult error = ApiServerApp.CheckDevice(store, deviceId, p, out Device device);
                if (error != null)
                {
                    return error;
                }
                NotificationAnswer answer;
                lock (store)
                {
                    string messageId = request.MessageId ?? string.Empty;
                    if (!store.NotificationAnswers.TryGetValue(messageId, out answer))
                    {
                        answer = new NotificationAnswer { Response = request.Response, Country = device.Country, PhoneNumber = device.PhoneNumber };
                        store.NotificationAnswers[messageId] = answer;
                        Console.WriteLine($"Notification {messageId} answered {answer.Response} by {device.Country} {device.PhoneNumber}");
                    }
                }
                return Results.Json(answer);
            });
        }
    }
}
