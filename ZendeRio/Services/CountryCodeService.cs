/*
 * Keeps an in-memory map from country name to country code, fetched from the API on first use.
 * GetCountries and GetCountryCode call LoadCountryCodes whenever the map is empty.
 * LoadCountryCodes posts the device as JSON to an address ending in a UUID-derived passcode, then
 * fills the map. Failures are only logged, and a 403 also passes the body to the device service's
 * status-change publish. The map then stays empty, so the next call sends the request again.
 */
using ZendeRio.Models;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(ZendeRio.Services.CountryCodeService))]
namespace ZendeRio.Services
{
    class CountryCodeService : AllelioService
    {
        /// <summary>
        /// Keyed by country name with the code as the value. Because the list is sorted, its Keys
        /// come back in name order for GetCountries.
        /// </summary>
        private readonly SortedList<string, string> _CountryCodes;

        IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();
        DeviceService deviceService => DependencyService.Get<DeviceService>();

        public CountryCodeService()
        {
            _CountryCodes = new SortedList<string, string>();
        }
        public async Task<IList<string>> GetCountries()
        {
            if (_CountryCodes.Count == 0)
            {
                await LoadCountryCodes();
            }
            return _CountryCodes.Keys.ToList();
        }
        public async Task<string> GetCountryCode(string countryName)
        {
            if (_CountryCodes.Count == 0)
            {
                await LoadCountryCodes();
            }

            // A null or unknown name gives an empty string. SMSViewModel then builds a phone
            // number that is just a plus sign before the device number.
            if (countryName != null && _CountryCodes.ContainsKey(countryName))
            {
                return _CountryCodes[countryName];
            }
            return string.Empty;
        }

        public async Task LoadCountryCodes(ZendeRio.Models.Device device = null)
        {
            try
            {
                // Once the map is filled, this instance never reloads it.
                if (this._CountryCodes.Count > 0)
                {
                    return;
                }

                if (device == null)
                {
                    device = deviceService.Device;
                }

                // The request body is the whole serialised device object, not just its UUID.
                var content = new StringContent(JsonConvert.SerializeObject(device), Encoding.UTF8, "application/json");

                string code = Util.GetPasscode(device.UUID);
                Uri apiCountryCode = new Uri(this.apiUri + "countrycode/get/" + code);

                var response = await client.PostAsync(apiCountryCode, content);

                if (!response.IsSuccessStatusCode)
                {
                    string error = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        deviceService.PublishDeviceStatusChange(error);
                    }
                    platformUtil.AllelioLog("E", Constants.TAG, $"LoadCountryCodes - failed! StatusCode: {response.StatusCode} ErrorContent: {error}");
                    return;
                }

                string result = await response.Content.ReadAsStringAsync();

                // An empty body leaves the map empty, so the next lookup sends the request again.
                if (String.IsNullOrWhiteSpace(result))
                {
                    platformUtil.AllelioLog("D", Constants.TAG, "LoadCountryCodes - Failed to get Country Codes from Server!");
                    return;
                }

                var countryCodes = JsonConvert.DeserializeObject<List<CountryCode>>(result);

                if (countryCodes == null || countryCodes.Count == 0)
                {
                    platformUtil.AllelioLog("D", Constants.TAG, "LoadCountryCodes - Failed to get Country Codes from Server!");
                    return;
                }

                foreach (var cc in countryCodes)
                {
                    // Only the first code for a repeated name is kept. A null Name makes
                    // ContainsKey throw; the catch logs it, and entries added before it stay in
                    // the map.
                    if (!this._CountryCodes.ContainsKey(cc.Name))
                    {
                        this._CountryCodes.Add(cc.Name, cc.Code);
                    }
                }
            }
            catch (System.Exception ex)
            {
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
            }
        }
    }
}
