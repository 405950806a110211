// Stands in for the app's web API: the shapes it stores, reads and answers with.
using System;
using System.Text.Json.Serialization;

namespace ApiServer
{
    public class Token
    {
        public string Value { get; set; }
        public string UpdateTokenReqAt { get; set; }
    }

    /// <summary>
    /// The fields the app's Device sends; replies use the same names.
    /// </summary>
    public class Device
    {
        public string Id { get; set; }
        public string UUID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public Token Token { get; set; }
        public string Name { get; set; }
        public string Os { get; set; }
        public string OsVersion { get; set; }
        public string RegisterReqAt { get; set; }
        public string Data { get; set; }
        public string TimeZone { get; set; }
        public int Status { get; set; }
        public string Description { get; set; }
    }

    public class Country
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
    }

    /// <summary>
    /// Common part of accounts, cards and IoT devices; DeviceId names the owner and is never sent.
    /// </summary>
    public class Asset
    {
        public string Id { get; set; }
        [JsonIgnore]
        public string DeviceId { get; set; }
        public string Description { get; set; }
        public bool IsActive { get; set; }
    }

    public class OnlineAccount : Asset
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Username { get; set; }
        public string MerchantSite { get; set; }
    }

    public class CreditCard : Asset
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CardNumber { get; set; }
        public string ZipCode { get; set; }
        public string CardLogoUri { get; set; }
        public string CardProvider { get; set; }
    }

    public class IoT : Asset
    {
        public string Name { get; set; }
        public string MacAddress { get; set; }
    }

    /// <summary>
    /// One text the SMS gateway stand-in "sent"; Phone is "+" country code and number.
    /// </summary>
    public class SmsMessage
    {
        public string MessageId { get; set; }
        public string DeviceId { get; set; }
        public string Phone { get; set; }
        public int Code { get; set; }
        public DateTime SentAt { get; set; }
    }

    public class NotificationAnswer
    {
        public string Response { get; set; }
        public string Country { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class UpdateTokenRequest
    {
        public string Token { get; set; }
        public string UpdateTokenReqAt { get; set; }
    }

    public class VerifySmsRequest
    {
        public string SmsMessageId { get; set; }
        public int AuthCode { get; set; }
    }

    public class NotificationRequest
    {
        public string MessageId { get; set; }
        public string Response { get; set; }
        public string SocketId { get; set; }
    }
}
