// Stands in for the app's web API: the SMS gateway, which only prints and keeps the texts.
using System;

namespace ApiServer
{
    public static class SmsGateway
    {
        /// <summary>
        /// How long a code stays valid, as the app's Constants.MAX_SMS_TIMEOUT.
        /// </summary>
        public const int CodeLifetimeSeconds = 59;

        /// <summary>
        /// Call with the Store locked.
        /// </summary>
        public static void Send(Store store, SmsMessage message)
        {
            Console.WriteLine($"SMS to {message.Phone}: {message.Code}");
            store.SmsOutbox.Add(message);
        }
    }
}
