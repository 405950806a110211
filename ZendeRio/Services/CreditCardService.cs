/*
 * Creates, updates and deletes a device's credit cards on the API. SaveCreditCardAsync sends a
 * card with no Id to SaveNewCreditCardAsync and any other card to UpdateCreditCardAsync, then
 * reduces the returned Id to a bool. Both helpers return an empty string on any failure. Each
 * address ends in a passcode derived from the device UUID and is logged with that passcode masked.
 * A 403 passes the response body to the device service's status-change publish, and errors are
 * logged and reported as failure instead of thrown.
 */
using ZendeRio.Models;

using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

using Xamarin.Forms;

using AllelioCore;

namespace ZendeRio.Services
{
    public class CreditCardService : AllelioService
    {
        IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();
        DeviceService deviceService => DependencyService.Get<DeviceService>();

        /// <summary>
        /// On success the update helper returns cc.Id, which is non-blank by the branch that chose
        /// it; the create helper returns the Id the server assigned.
        /// </summary>
        public async Task<bool> SaveCreditCardAsync(CreditCard cc, ZendeRio.Models.Device device)
        {
            platformUtil.AllelioLog("I", Constants.TAG, "SaveCreditCardAsync");
            string id = string.Empty;

            // Null, empty and whitespace-only Ids all count as a new card.
            if (string.IsNullOrWhiteSpace(cc.Id))
            {
                id = await SaveNewCreditCardAsync(cc, device);
            }
            else
            {
                id = await UpdateCreditCardAsync(cc, device);
            }

            // A blank value means the chosen helper failed; that helper has already logged the
            // reason.
            if (string.IsNullOrWhiteSpace(id))
            {
                platformUtil.AllelioLog("E", Constants.TAG, "Failed to CreditCard!");
                return false;
            }
            return true;
        }
        private async Task<string> SaveNewCreditCardAsync(CreditCard cc, ZendeRio.Models.Device device)
        {
            try
            {
                // The create body includes the card number, zip code and logo address, with Id
                // left empty for the server to assign.
                var content = new StringContent(JsonConvert.SerializeObject(new CreateCreditCardRequest()
                {
                    Id = string.Empty,
                    Description = cc.Description,
                    FirstName = cc.FirstName,
                    LastName = cc.LastName,
                    CardNumber = cc.CardNumber,
                    ZipCode = cc.ZipCode,
                    CardLogoUri = cc.CardLogoUri
                }), Encoding.UTF8, "application/json");

                string code = Util.GetPasscode(device.UUID);
                Uri apiCreditCard = new Uri(this.apiUri + "creditcards/create/" + device.Id + "/" + code);
                platformUtil.AllelioLog("D", Constants.TAG, "SaveNewCreditCardAsync - URI: " + this.apiUri + "creditcards/create/" + device.Id + "/***");

                var response = await client.PostAsync(apiCreditCard, content);

                if (!response.IsSuccessStatusCode)
                {
                    string error = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        deviceService.PublishDeviceStatusChange(error);
                    }
                    platformUtil.AllelioLog("E", Constants.TAG, $"SaveNewCreditCardAsync - StatusCode: {response.StatusCode} ErrorContent: {error}");
                    return string.Empty;
                }

                string result = await response.Content.ReadAsStringAsync();

                CreateCreditCardResponse createCardResponse = JsonConvert.DeserializeObject<CreateCreditCardResponse>(result);

                // A null or empty body deserialises to null, so this throws and the catch returns
                // empty, counted as failure. The new Id is written into cc, so saving it again updates it.
                cc.Id = createCardResponse.Id;
                return cc.Id;
            }
            catch (System.Exception ex)
            {
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
                return string.Empty;
            }
        }
        /// <summary>
        /// The update body holds only Id, Description, FirstName and LastName, so changes to card
        /// number, zip code or logo on cc are not sent by this call.
        /// </summary>
        private async Task<string> UpdateCreditCardAsync(CreditCard cc, ZendeRio.Models.Device device)
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(new UpdateCreditCardRequest()
                {
                    Id = cc.Id,
                    Description = cc.Description,
                    FirstName = cc.FirstName,
                    LastName = cc.LastName,
                }), Encoding.UTF8, "application/json");

                string code = Util.GetPasscode(device.UUID);
                // Unlike the create address, this one ends with a slash after the passcode.
                Uri apiCreditCard = new Uri(this.apiUri + "creditcards/update/" + device.Id + "/" + code + "/");

                platformUtil.AllelioLog("D", Constants.TAG, "UpdateCreditCardAsync - URI: " + this.apiUri + "creditcards/update/" + device.Id + "/***/");

                // On success the response body is not read, and the card's existing Id is returned
                // as the result.
                var response = await client.PutAsync(apiCreditCard, content);

                if (!response.IsSuccessStatusCode)
                {
                    string error = await response.Content.ReadAsStringAsync();
                    if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        deviceService.PublishDeviceStatusChange(error);
                    }
                    platformUtil.AllelioLog("E", Constants.TAG, $"UpdateCreditCardAsync - StatusCode: {response.StatusCode} ErrorContent: {error}");
                    return string.Empty;
                }
                return cc.Id;
            }
            catch (System.Exception ex)
            {
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// The passcode and address are built before the try block. An exception from GetPasscode
        /// or the Uri constructor therefore reaches the caller instead of becoming false.
        /// </summary>
        public async Task<bool> DeleteCreditCardAsync(string id, string deviceId, string uuid)
        {
            platformUtil.AllelioLog("I", Constants.TAG, "DeleteCreditCardAsync");

            string code = Util.GetPasscode(uuid);
            Uri apiCreditCard = new Uri(this.apiUri + "creditcards/delete/" + id + "/" + deviceId + "/" + code + "/");

            platformUtil.AllelioLog("D", Constants.TAG, "DeleteCreditCardAsync - URI: " + this.apiUri + "creditcards/delete/" + id + "/" + deviceId + "/***/");

            try
            {
                // Only the status code decides the result; a success body is ignored.
                var response = await client.DeleteAsync(apiCreditCard);

                if (!response.IsSuccessStatusCode)
                {
                    string error = await response.Content.ReadAsStringAsync();

                    if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        deviceService.PublishDeviceStatusChange(error);
                    }
                    platformUtil.AllelioLog("E", Constants.TAG, $"DeleteCreditCardAsync - StatusCode: {response.StatusCode} ErrorContent: {error}");
                    return false;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
                return false;
            }
        }
    }
}
