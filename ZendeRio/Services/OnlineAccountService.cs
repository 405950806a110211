/*
 * SaveOnlineAccountAsync picks between create and update by whether the account already has an Id,
 * and reduces both paths to a returned id, where blank means failure. Each request URL is built
 * from the inherited apiUri, the device Id and a passcode that Util.GetPasscode derives from the
 * device UUID, and bodies are sent as JSON through Newtonsoft. The debug log lines record each URL
 * without its passcode segment. Non-success statuses and exceptions are logged and turned into
 * empty strings or false, so callers never see them as thrown errors.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;
using ZendeRio.Models;
using Device = ZendeRio.Models.Device;

namespace ZendeRio.Services
{
    /// <summary>
    /// Creates, updates and deletes a device's stored logins on the back end, using the apiUri and
    /// client it inherits from AllelioService.
    /// </summary>
    public class OnlineAccountService : AllelioService
    {
        /// <summary>
        /// The expression-bodied property asks DependencyService for the implementation on each
        /// access rather than storing it.
        /// </summary>
        private IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();

        public async Task<bool> SaveOnlineAccountAsync(OnlineAccount account, Device device)
        {
            platformUtil.AllelioLog("I", Constants.TAG, "SaveOnlineAccountAsync");
            string id = string.Empty;
            // A null, empty or whitespace Id counts as new: Id "" goes to create and Id "abc" goes
            // to update.
            if (string.IsNullOrWhiteSpace(account.Id))
            {
                id = await SaveNewOnlineAccountAsync(account, device);
            }
            else
            {
                id = await UpdateOnlineAccountAsync(account, device);
            }

            // Both helpers return an empty string on every failure path, so a blank id is the only
            // failure signal checked here.
            if (string.IsNullOrWhiteSpace(id))
            {
                platformUtil.AllelioLog("E", Constants.TAG, "Failed to save account!");
                return false;
            }

            return true;
        }

        private async Task<string> SaveNewOnlineAccountAsync(OnlineAccount oAccount, Device device)
        {
            try
            {
                // Id is sent empty, and the server's reply supplies the real id further down.
                var request = new CreateOnlineAccountRequest
                {
                    Id = string.Empty,
                    Description = oAccount.Description,
                    FirstName = oAccount.FirstName,
                    LastName = oAccount.LastName,
                    Username = oAccount.Username,
                    MerchantSite = oAccount.MerchantSite
                };

                var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                // The passcode comes from the device UUID, not its Id, and travels as the last
                // path segment.
                string passcode = Util.GetPasscode(device.UUID);
                var uri = new Uri(apiUri + "onlineaccounts/create/" + device.Id + "/" + passcode);
                // The logged URI stops at the device id, so the passcode segment never reaches the
                // log.
                platformUtil.AllelioLog("D", Constants.TAG, $"SaveNewOnlineAccountAsync - URI: {apiUri}onlineaccounts/create/{device.Id}");
                var response = await client.PostAsync(uri, content);
                // A non-success status returns empty before the body is read, and oAccount.Id
                // stays blank, so a retry takes the create path again.
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("E", Constants.TAG, $"SaveNewOnlineAccountAsync - ResponseCode: {response.StatusCode.ToString()}");
                    return string.Empty;
                }

                var strResponse = await response.Content.ReadAsStringAsync();
                platformUtil.AllelioLog("D", Constants.TAG, $"SaveNewOnlineAccountAsync - response: {strResponse}");
                // If the body is empty or the JSON null, DeserializeObject returns null; reading
                // Id then throws, and the catch returns empty.
                var accountResponse = JsonConvert.DeserializeObject<CreateOnlineAccountResponse>(strResponse);
                // This id is the success signal; a blank one makes SaveOnlineAccountAsync report
                // failure. It is written into oAccount, so saving it again updates it.
                oAccount.Id = accountResponse.Id;
                return oAccount.Id;
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
                return string.Empty;
            }
        }

        private async Task<string> UpdateOnlineAccountAsync(OnlineAccount oAccount, Device device)
        {
            try
            {
                // Username and MerchantSite are not sent, so an update can change only the names
                // and description of an existing login.
                var request = new UpdateOnlineAccoutRequest
                {
                    Id = oAccount.Id,
                    Description = oAccount.Description,
                    FirstName = oAccount.FirstName,
                    LastName = oAccount.LastName
                };

                var content = new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, "application/json");
                string passcode = Util.GetPasscode(device.UUID);
                var uri = new Uri(apiUri + "onlineaccounts/update/" + device.Id + "/" + passcode + "/");
                platformUtil.AllelioLog("D", Constants.TAG, $"UpdateOnlineAccountAsync - URI: {apiUri}onlineaccounts/update/{device.Id}/");
                // Uses PUT, and the reply body is never read; success is judged from the status
                // code alone.
                var response = await client.PutAsync(uri, content);
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("W", Constants.TAG, $"UpdateOnlineAccountAsync - ResponseCode: {response.StatusCode.ToString()}");
                    return string.Empty;
                }

                // Returns the caller's own Id unchanged, which is non-blank because
                // SaveOnlineAccountAsync only routes accounts with an Id here.
                return oAccount.Id;
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Takes raw ids instead of objects; uuid is used only to derive the passcode and is never
        /// sent by itself.
        /// </summary>
        public async Task<bool> DeleteOnlineAccountAsync(string id, string deviceId, string uuid)
        {
            platformUtil.AllelioLog("I", Constants.TAG, "DeleteOnlineAccountAsync");
            string passcode = Util.GetPasscode(uuid);
            // The passcode and Uri are built before the try, so an exception from either reaches
            // the caller instead of becoming false.
            var uri = new Uri(apiUri + "onlineaccounts/delete/" + id + "/" + deviceId + "/" + passcode + "/");
            platformUtil.AllelioLog("D", Constants.TAG, $"DeleteOnlineAccountAsync - URI: {apiUri}onlineaccounts/delete/{id}/{deviceId}/");
            try
            {
                var response = await client.DeleteAsync(uri);
                // Any non-success status, such as a missing record, is logged as a warning and
                // reported as false.
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("W", Constants.TAG, $"DeleteOnlineAccountAsync - ResponseCode: {response.StatusCode.ToString()}");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
                return false;
            }
        }
    }
}
