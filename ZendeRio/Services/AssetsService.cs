/*
 * Fetches the current device's assets from the API and turns them into one list of Asset objects.
 * LoadAssets builds a GET address from the device Id and a passcode derived from the device UUID.
 * It deserialises the JSON into the private Assets container, and GetInitializedAssets converts
 * each entry into its model type. Every failure path gives an empty list instead of throwing: a
 * missing device Id, an error status or an exception. A 403 also passes the response body to the
 * device service's status-change publish.
 */
using ZendeRio.Models;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(ZendeRio.Services.AssetsService))]
namespace ZendeRio.Services
{
    class AssetsService : AllelioService
    {
        /// <summary>
        /// Both dependencies are looked up through DependencyService on every access; neither is
        /// cached.
        /// </summary>
        IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();
        DeviceService deviceService => DependencyService.Get<DeviceService>();

        /// <summary>
        /// Deserialisation target for the response. The constructor creates empty lists, so if the
        /// JSON leaves out a key that list is empty, not null. The Count checks in
        /// GetInitializedAssets rely on this.
        /// </summary>
        private class Assets
        {
            public Assets()
            {
                Accounts = new List<GetOnlineAccountRequest>();
                CreditCards = new List<GetCreditCardRequest>();
                IoTs = new List<GetIoTRequest>();
            }
            public List<GetOnlineAccountRequest> Accounts { get; set; }
            public List<GetCreditCardRequest> CreditCards { get; set; }
            public List<GetIoTRequest> IoTs { get; set; }
        }

        public async Task<List<Asset>> LoadAssets()
        {
            try
            {
                ZendeRio.Models.Device device = deviceService.Device;
                // With no device Id the address cannot be built, so no request is made and the
                // result is empty.
                if (string.IsNullOrWhiteSpace(device.Id))
                {
                    return new List<Asset>();
                }

                string code = Util.GetPasscode(device.UUID);
                Uri apiAssets = new Uri(this.apiUri + "assets/get/" + device.Id + "/" + code);
                // The logged address shows *** in place of the passcode, so the passcode is kept
                // out of the log.
                platformUtil.AllelioLog("D", Constants.TAG, "LoadAssets - URI: " + this.apiUri + "assets/get/" + device.Id + "/***");

                var response = await client.GetAsync(apiAssets);

                if (!response.IsSuccessStatusCode)
                {
                    string error = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        deviceService.PublishDeviceStatusChange(error);
                    }
                    platformUtil.AllelioLog("E", Constants.TAG, $"LoadAssets - failed! StatusCode: {response.StatusCode} ErrorContent: {error}");
                    return new List<Asset>();
                }

                string result = await response.Content.ReadAsStringAsync();
                platformUtil.AllelioLog("D", Constants.TAG, "AssetsService::LoadAssets - Assets received, length: " + result?.Length);

                // An empty body or a literal JSON null deserialises to null. Swapping in an empty
                // Assets gives an empty list instead of an exception in GetInitializedAssets.
                Assets assets = JsonConvert.DeserializeObject<Assets>(result);
                if (assets == null)
                {
                    platformUtil.AllelioLog("D", Constants.TAG, "LoadAssets - Did not receive any assets from server!");
                    assets = new Assets();
                }

                return GetInitializedAssets(assets);
            }
            catch (System.Exception ex)
            {
                // Network errors, malformed JSON and any other exception are logged by message
                // only and also give an empty list. Callers therefore cannot tell a failure from a
                // device with no assets.
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
                return new List<Asset>();
            }
        }

        /// <summary>
        /// The result holds all online accounts, then all credit cards, then all IoT entries, each
        /// in the order the server sent them. An explicit JSON null for one of the lists makes its
        /// Count throw; LoadAssets catches that and returns an empty list.
        /// </summary>
        private List<Asset> GetInitializedAssets(Assets assets)
        {
            List<Asset> result = new List<Asset>();

            if (assets.Accounts.Count > 0)
            {
                foreach (var acc in assets.Accounts)
                {
                    OnlineAccount a = new OnlineAccount()
                    {
                        Id = acc.Id,
                        FirstName = acc.FirstName,
                        LastName = acc.LastName,
                        Username = acc.Username,
                        MerchantSite = acc.MerchantSite,

                        Description = acc.Description,
                        IsActive = acc.IsActive
                    };
                    result.Add(a);
                }
            }
            if (assets.CreditCards.Count > 0)
            {
                foreach (var cc in assets.CreditCards)
                {
                    CreditCard c = new CreditCard()
                    {
                        Id = cc.Id,
                        FirstName = cc.FirstName,
                        LastName = cc.LastName,
                        CardNumber = cc.CardNumber,
                        ZipCode = cc.ZipCode,
                        CardLogoUri = cc.CardLogoUri,

                        Description = cc.Description,
                        CardProvider = cc.CardProvider,
                        IsActive = cc.IsActive
                    };
                    result.Add(c);
                }
            }
            if (assets.IoTs.Count > 0)
            {
                foreach (var iot in assets.IoTs)
                {
                    IoT i = new IoT()
                    {
                        Id = iot.Id,
                        Name = iot.Name,
                        MacAddress = iot.MacAddress,

                        Description = iot.Description,
                        IsActive = iot.IsActive
                    };

                    result.Add(i);
                }
            }
            return result;
        }
    }
}
