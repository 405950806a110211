/*
 * Sends create, update and delete requests for IoT entries that belong to a device, putting the
 * device Id and a passcode computed from its UUID in each URL. SaveIoTAsync chooses between create
 * and update by whether the entry already has an Id, and it reports success when the chosen helper
 * returns a non-empty Id. A successful create writes the server's new Id back into the passed
 * object, so saving it again becomes an update. Errors are logged and reported as an empty Id or
 * false.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;

using Newtonsoft.Json;
using ZendeRio.Models;
using Xamarin.Forms;
using static ZendeRio.Constants;
using Device = ZendeRio.Models.Device;

namespace ZendeRio.Services
{
    public class IoTService : AllelioService
    {

        /// <summary>
        /// The helper is resolved through DependencyService on each access rather than cached.
        /// </summary>
        private IPlatformUtil platformUtil
        {
            get { return DependencyService.Get<IPlatformUtil>(); }
        }

        /// <summary>
        /// Both helpers return an empty string on any failure, so one emptiness check covers HTTP
        /// errors and exceptions alike.
        /// </summary>
        public async Task<bool> SaveIoTAsync(IoT iot, Device device)
        {
            platformUtil.AllelioLog("I", TAG, "SaveIoTAsync");
            string id = string.Empty;
            if (string.IsNullOrWhiteSpace(iot.Id))
            {
                id = await SaveNewIoTAsync(iot, device);
            }
            else
            {
                id = await UpdateIoTAsync(iot, device);
            }
            if (string.IsNullOrWhiteSpace(id))
            {
                platformUtil.AllelioLog("E", TAG, "Failed to IoT!");
                return false;
            }
            return true;
        }

        private async Task<string> SaveNewIoTAsync(IoT iot, Device device)
        {
            try
            {
                CreateIoTRequest createReq = new CreateIoTRequest();
                // The Id is sent empty on create, and the server's reply supplies the real one.
                createReq.Id = string.Empty;
                createReq.Description = iot.Description;
                createReq.Name = iot.Name;
                // The MAC address is sent only on create; UpdateIoTAsync leaves it out, so it
                // cannot be changed through an update.
                createReq.MacAddress = iot.MacAddress;

                HttpContent content = new StringContent(JsonConvert.SerializeObject(createReq), Encoding.UTF8, "application/json");
                var passcode = Util.GetPasscode(device.UUID);
                var createIotUrl = new Uri(apiUri + "iots/create/" + device.Id + "/" + passcode);
                platformUtil.AllelioLog("D", TAG, "SaveNewIoTAsync - URI: " + apiUri + "iots/create/" + device.Id + "/***");
                var response = await client.PostAsync(createIotUrl, content);
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("E", TAG, "SaveNewIoTAsync - ResponseCode: " + response.StatusCode.ToString());
                    return string.Empty;
                }
                // The body is read as JSON with an Id property, for example {"Id":"7"}, which sets
                // iot.Id to "7".
                var createIotResponse = await response.Content.ReadAsStringAsync();
                // The new Id is written into iot, so saving the same object again updates it.
                iot.Id = JsonConvert.DeserializeObject<CreateIoTResponse>(createIotResponse).Id;
                return iot.Id;
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// On success the existing Id is returned unchanged, because the response body is not read.
        /// </summary>
        private async Task<string> UpdateIoTAsync(IoT iot, Device device)
        {
            try
            {
                UpdateIoTRequest updateReq = new UpdateIoTRequest();
                updateReq.Id = iot.Id;
                updateReq.Description = iot.Description;
                updateReq.Name = iot.Name;

                HttpContent content = new StringContent(JsonConvert.SerializeObject(updateReq), Encoding.UTF8, "application/json");
                var passcode = Util.GetPasscode(device.UUID);
                var updateIotUrl = new Uri(apiUri + "iots/update/" + device.Id + "/" + passcode + "/");

                platformUtil.AllelioLog("D", TAG, "UpdateIoTAsync - URI: " + apiUri + "iots/update/" + device.Id + "/***/");
                var response = await client.PutAsync(updateIotUrl, content);
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("W", TAG, "UpdateIoTAsync - ResponseCode: " + response.StatusCode.ToString());
                    return string.Empty;
                }
                return iot.Id;
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Takes the raw Ids and UUID instead of objects, so the entry, the device and the passcode
        /// source are supplied separately by the caller.
        /// </summary>
        public async Task<bool> DeleteIoTAsync(string id, string deviceId, string uuid)
        {
            platformUtil.AllelioLog("I", TAG, "DeleteIoTAsync");
            var passcode = Util.GetPasscode(uuid);
            var deleteIotUrl = new Uri(apiUri + "iots/delete/" + id + "/" + deviceId + "/" + passcode + "/");
            platformUtil.AllelioLog("D", TAG, "DeleteIoTAsync - URI: " + apiUri + "iots/delete/" + id + "/" + deviceId + "/***/");

            try
            {
                var response = await client.DeleteAsync(deleteIotUrl);
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("W", TAG, "DeleteIoTAsync - ResponseCode: " + response.StatusCode.ToString());
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
                return false;
            }
        }
    }
}
