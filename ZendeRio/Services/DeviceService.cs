/*
 * Keeps one device record in memory and mirrors it both in named platform preferences on the phone
 * and on a REST server reached through the shared HTTP client. On construction the record is read
 * back from preferences; if no Id is stored, a fresh record with a new GUID is made instead. Later
 * calls create, update, delete or query the record on the server, and the record is written back
 * to preferences after a successful save or migration and on each status update. Every server URL
 * carries a passcode computed from the device UUID, and every logged copy of a URL shows that
 * segment as ***. Status values reported by the server are checked and broadcast through
 * MessagingCenter. A separate preference store holds an optional timestamped debug log.
 */
using System;
using System.Net;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Essentials;
using Newtonsoft.Json;
using Xamarin.Forms;

using static ZendeRio.Constants;
using ZendeRio.Models;
using Device = ZendeRio.Models.Device;

[assembly: Xamarin.Forms.Dependency(typeof(ZendeRio.Services.DeviceService))]
namespace ZendeRio.Services
{
    /// <summary>
    /// The assembly attribute registers this class with DependencyService, so callers that resolve
    /// it through DependencyService.Get with the default fetch target share one instance and
    /// therefore one Device.
    /// </summary>
    public class DeviceService : AllelioService
    {

        /// <summary>
        /// Device fields and the last save error live in this store, so clearing it in
        /// DeleteDeviceLocally resets the device without touching the debug log kept under the
        /// second name.
        /// </summary>
        private static readonly string SHARED_PREFERENCE_NAME = "ZendeRio";
        private static readonly string SHARED_LOG_PREFERENCE_NAME = "ZendeRioLog";

        /// <summary>
        /// The platform helper is looked up again on every access rather than cached, so it must
        /// already be registered when the constructor runs, because LoadDeviceLocally logs through
        /// it.
        /// </summary>
        private IPlatformUtil platformUtil
        {
            get { return DependencyService.Get<IPlatformUtil>(); }
        }

        /// <summary>
        /// Can be null when loading from preferences threw. It is replaced as a whole by a
        /// successful create, a delete or a migration, so a reference to the old object held
        /// elsewhere goes stale.
        /// </summary>
        public Device Device { get; protected set; }

        public DeviceService() : base ()
        {
            // Runs the preference load once per instance; no server call happens at construction.
            Device = LoadDeviceLocally();
        }

        private string GetDeviceParamValue(string paramKey)
        {
            // A missing key comes back as an empty string, which LoadDeviceLocally treats as
            // nothing stored.
            return Preferences.Get(paramKey, string.Empty, SHARED_PREFERENCE_NAME);
        }

        private void SetDeviceParamValue(string paramKey, string paramValue)
        {
            Preferences.Set(paramKey, paramValue, SHARED_PREFERENCE_NAME);
        }

        /// <summary>
        /// Removes every key in the device store, including the stored ReasonPhrase; the in-memory
        /// Device is left for the caller to replace.
        /// </summary>
        private void DeleteDeviceLocally()
        {
            Preferences.Clear(SHARED_PREFERENCE_NAME);
        }

        public bool LogDebugEnabled()
        {
            return LogDebug;
        }

        public void DeleteDebug()
        {
            Preferences.Remove("Debug", SHARED_LOG_PREFERENCE_NAME);
        }

        /// <summary>
        /// Returns empty while logging is off, even if an earlier log is still stored.
        /// </summary>
        public string GetDebug()
        {
            if (!LogDebug)
                return string.Empty;

            return Preferences.Get("Debug", string.Empty, SHARED_LOG_PREFERENCE_NAME);
        }

        /// <summary>
        /// Appends one entry to the stored log; the log grows on each call until DeleteDebug
        /// removes it.
        /// </summary>
        public void SaveDebug(string str)
        {
            if (!LogDebug)
                return;

            // For a stored log "A" and str "x", the new value is "A", a newline, the local time in
            // the current culture's format, then " - x"; GetDebug can be reused here because
            // LogDebug was just checked.
            Preferences.Set("Debug", GetDebug() + Environment.NewLine +
                DateTime.Now.ToString() + " - " + str, SHARED_LOG_PREFERENCE_NAME);
        }

        /// <summary>
        /// The stored Id decides the path: without one, a new unsaved Device is returned; with one,
        /// all fields are rebuilt from their stored strings.
        /// </summary>
        private Device LoadDeviceLocally()
        {
            try
            {
                string uuid = string.Empty;
                string id = GetDeviceParamValue("Id");
                if (string.IsNullOrWhiteSpace(id))
                {
                    // The new GUID is not written to preferences here, so each launch makes a
                    // different UUID, and therefore a different passcode, until a save stores it.
                    uuid = GetUUID();
                    platformUtil.AllelioLog("D", TAG, "DeviceService - new uuid: " + uuid);
                    return new Device(uuid);
                }

                uuid = GetDeviceParamValue("UUID");
                // Status is stored as decimal text and read back with Convert.ToInt32; any
                // exception while building the record lands in the catch below.
                Device device = new Device(uuid)
                {
                    Id = id,
                    Status = Convert.ToInt32(GetDeviceParamValue("Status")),
                    FirstName = GetDeviceParamValue("FirstName"),
                    LastName = GetDeviceParamValue("LastName"),
                    PhoneNumber = GetDeviceParamValue("PhoneNumber"),
                    Country = GetDeviceParamValue("Country"),
                    Email = GetDeviceParamValue("Email"),
                    Description = GetDeviceParamValue("Description")
                };
                return device;
            }
            catch (Exception ex)
            {
                // On failure the constructor leaves Device null, so later callers must cope with a
                // missing record.
                platformUtil.AllelioLog("E", TAG, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Writes nine fields as separate string keys; the token is not among them, so it lives
        /// only in memory.
        /// </summary>
        private void SaveDeviceLocally(Device device)
        {
            SetDeviceParamValue("Id", device.Id);
            SetDeviceParamValue("UUID", device.UUID);
            SetDeviceParamValue("Status", device.Status.ToString());
            SetDeviceParamValue("FirstName", device.FirstName);
            SetDeviceParamValue("LastName", device.LastName);
            SetDeviceParamValue("PhoneNumber", device.PhoneNumber);
            SetDeviceParamValue("Country", device.Country);
            SetDeviceParamValue("Email", device.Email);
            SetDeviceParamValue("Description", device.Description);
        }

        /// <summary>
        /// Kept in the device store until the next failed save overwrites it or DeleteDeviceLocally
        /// clears it.
        /// </summary>
        private void SaveDeviceSaveErrorReasonPhrase(string reasonPhrase)
        {
            SetDeviceParamValue("ReasonPhrase", reasonPhrase);
        }

        public string GetDeviceSaveErrorReasonPhrase()
        {
            return GetDeviceParamValue("ReasonPhrase");
        }

        // GetDeviceStatusAsync gets the status of device with passcode embedded
        public async Task<int> GetDeviceStatusAsync()
        {
            // An HTTP error and an exception both yield DeviceStatus.ERROR, so the caller cannot
            // tell a server refusal from a network failure.
            try
            {
                var passcode = Util.GetPasscode(Device.UUID);
                var getDeviceStatusUrl = new Uri(apiUri + "devices/status/" + Device.Id + "/" + passcode + "/");

                platformUtil.AllelioLog("D", TAG, "GetDeviceStatusAsync - URI: " + apiUri + "devices/status/" + Device.Id + "/***/");
                var response = await client.GetAsync(getDeviceStatusUrl);
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("E", TAG, "GetDeviceStatusAsync - failure: " + response.ReasonPhrase);
                    return DeviceStatus.ERROR;
                }

                string responseJson = await response.Content.ReadAsStringAsync();
                platformUtil.AllelioLog("D", TAG, "GetDeviceStatusAsync - response content: " + responseJson);

                // Expects a body such as {"Status":2}, which yields 2; Json.NET matches the
                // property name without regard to case.
                DeviceStatusReply reply = JsonConvert.DeserializeObject<DeviceStatusReply>(responseJson);
                return reply.Status;
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
                return DeviceStatus.ERROR;
            }
        }

        // Update the device token if necessary
        public async Task<bool> UpdateTokenAsync(string token, DateTime updateTokenReqAt)
        {
            // Whether the server is contacted depends on whether the device has an Id yet and
            // whether the token differs from the one last accepted.
            try
            {
                // Before the device exists on the server there is nothing to update, so the token
                // and its request time are kept only on the in-memory Device and success is
                // reported without a request.
                if (string.IsNullOrWhiteSpace(Device.Id))
                {
                    Device.Token.Value = token;
                    Device.Token.UpdateTokenReqAt = updateTokenReqAt.ToString();
                    return true;
                }

                // An identical token already known to the server needs no request; an empty local
                // token always falls through to the request.
                if (Device.Token != null && !string.IsNullOrWhiteSpace(Device.Token.Value) && Device.Token.Value.Equals(token))
                {
                    platformUtil.AllelioLog("I", TAG, "UpdateTokenAsync: Received token is the same as the server token hence no refresh needed");
                    return true;
                }

                UpdateFCMTokenRequest updateReq = new UpdateFCMTokenRequest();
                updateReq.Token = token;
                // The request time is sent as text formatted by the current culture.
                updateReq.UpdateTokenReqAt = updateTokenReqAt.ToString();

                var passcode = Util.GetPasscode(Device.UUID);
                HttpContent content = new StringContent(JsonConvert.SerializeObject(updateReq), Encoding.UTF8, "application/json");
                var updateDeviceTokenUrl = new Uri(apiUri + "devices/updatetoken/" + Device.Id + "/" + passcode + "/");
                platformUtil.AllelioLog("D", TAG, "UpdateTokenAsync - URI: " + apiUri + "devices/updatetoken/" + Device.Id + "/***/");
                var response = await client.PutAsync(updateDeviceTokenUrl, content);

                if (!response.IsSuccessStatusCode)
                {
                    string errorContent = await response.Content.ReadAsStringAsync();
                    // A 403 body is read as a device status number; PublishDeviceStatusChange
                    // ignores it unless it is a valid integer status that differs from the current
                    // one, and false is still returned.
                    if (response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        // publish device status result
                        PublishDeviceStatusChange(errorContent);
                    }
                    platformUtil.AllelioLog("E", TAG, string.Format("UpdateTokenAsync - StatusCode: {0} ErrorContent: {1}", response.StatusCode, errorContent));
                    return false;
                }

                // The server now holds this token, so it is kept as the current one.
                Device.Token = new Token { Value = token, UpdateTokenReqAt = updateReq.UpdateTokenReqAt };
                // Only here does the local token change after a server call, so a failed update
                // leaves the previous token to be compared next time.
                return true;
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Saves every device field, not just the status, and always returns true.
        /// </summary>
        public bool UpdateDeviceStatus(int deviceStatus)
        {
            Device.Status = deviceStatus;
            SaveDeviceLocally(Device);
            return true;
        }

        /// <summary>
        /// Accepts only text that parses as an int and passes DeviceStatus.IsValidStatus; for
        /// example "2" is saved if valid, while "2.0" or "abc" change nothing.
        /// </summary>
        public void UpdateDeviceStatus(string deviceStatus)
        {
            if (string.IsNullOrWhiteSpace(deviceStatus))
                return;

            if (!Int32.TryParse(deviceStatus, out int status))
                return;

            if (!DeviceStatus.IsValidStatus(status))
                return;

            UpdateDeviceStatus(status);
        }

        /// <summary>
        /// Runs the same checks as UpdateDeviceStatus(string) and also skips a status equal to the
        /// current one, so a repeated report sends no message; Device.Status itself is not changed
        /// here.
        /// </summary>
        public void PublishDeviceStatusChange(string deviceStatus)
        {
            if (string.IsNullOrWhiteSpace(deviceStatus))
                return;

            if (!Int32.TryParse(deviceStatus, out int status))
                return;

            if (!DeviceStatus.IsValidStatus(status))
                return;

            if (status == Device.Status)
                return;

            // The nested initializer adds to the Data dictionary the message already holds rather
            // than assigning a new one; the original string, not the parsed int, is stored.
            var message = new AllelioMessage
            {
                Data =
                {
                    { AllelioMessageDataTags.DeviceStatus, deviceStatus }
                }
            };
            // MessagingCenter delivers this only to subscribers registered for sender type
            // AllelioMessage on the DEVICE_STATUS_CHANGE channel.
            MessagingCenter.Send(message, MessageChannel.DEVICE_STATUS_CHANGE);
        }

        /// <summary>
        /// An empty Id selects a server create, otherwise an update; preferences are written only
        /// when that call succeeds.
        /// </summary>
        public async Task<bool> SaveDeviceAsync()
        {
            platformUtil.AllelioLog("D", TAG, "SaveDeviceAsync");
            bool success;
            if (string.IsNullOrWhiteSpace(Device.Id))
            {
                success = await SaveNewDevice();
            }
            else
            {
                success = await UpdateDevice();
            }
            // On failure the helpers have already set Device.Status to ERROR in memory and stored
            // the reason phrase, but the device fields in preferences keep their old values.
            if (!success)
            {
                platformUtil.AllelioLog("E", TAG, "Failed to save device");
                return false;
            }
            SaveDeviceLocally(Device);
            return true;
        }

        private async Task<bool> SaveNewDevice()
        {
            try
            {
                // The whole Device is posted; the URL has no device Id because the server has not
                // assigned one yet.
                HttpContent content = new StringContent(JsonConvert.SerializeObject(Device), Encoding.UTF8, "application/json");
                var passcode = Util.GetPasscode(Device.UUID);
                var createDeviceUrl = new Uri(apiUri + "devices/create/" + passcode + "/");
                platformUtil.AllelioLog("D", TAG, "SaveNewDevice - URI: " + apiUri + "devices/create/***/");
                var response = await client.PostAsync(createDeviceUrl, content);
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("W", TAG, "SaveNewDevice - Response: " + response.ReasonPhrase);
                    SaveDeviceSaveErrorReasonPhrase(response.ReasonPhrase);
                    Device.Status = DeviceStatus.ERROR;
                    return false;
                }
                var dev = await response.Content.ReadAsStringAsync();
                // The server's copy replaces the local object, and its Id makes the next
                // SaveDeviceAsync take the update path.
                Device = JsonConvert.DeserializeObject<Device>(dev);
                return true;
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
                Device.Status = DeviceStatus.ERROR;
                return false;
            }
        }

        private async Task<bool> UpdateDevice()
        {
            try
            {
                // The server's reply body is never read, so the local object stays the record that
                // SaveDeviceAsync persists.
                HttpContent content = new StringContent(JsonConvert.SerializeObject(Device), Encoding.UTF8, "application/json");
                var passcode = Util.GetPasscode(Device.UUID);
                var updateDeviceUrl = new Uri(apiUri + "devices/update/" + Device.Id + "/" + passcode + "/");
                platformUtil.AllelioLog("D", TAG, "UpdateDevice - URI: " + apiUri + "devices/update/" + Device.Id + "/***/");
                var response = await client.PutAsync(updateDeviceUrl, content);
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("W", TAG, "UpdateDevice - ResponseCode: " + response.StatusCode.ToString());
                    SaveDeviceSaveErrorReasonPhrase(response.ReasonPhrase);
                    Device.Status = DeviceStatus.ERROR;
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
                Device.Status = DeviceStatus.ERROR;
                return false;
            }
        }

        /*
         * Delete the device from server side
         */
        public async Task<bool> DeleteDeviceAsync()
        {
            // Every path that succeeds leaves a new in-memory Device; every failure marks the
            // current one with ERROR.
            try
            {
                // do not contact server
                if (string.IsNullOrWhiteSpace(Device.Id))
                {
                    // Without an Id, the stored keys are cleared, but the in-memory Device object
                    // is kept as it is.
                    DeleteDeviceLocally();
                    return true;
                }

                var passcode = Util.GetPasscode(Device.UUID);
                var deleteDeviceUrl = new Uri(apiUri + "devices/delete/" + Device.Id + "/" + passcode + "/");
                var response = await client.DeleteAsync(deleteDeviceUrl);

                // A 404 means the server no longer knows this Id, so it is handled like a
                // successful delete and local state is reset.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    DeleteDeviceLocally();
                    Device = null;
                    // The replacement gets a fresh GUID and is not saved, so until the next save
                    // each launch starts with a new UUID.
                    Device = new Device(GetUUID());
                    return true;
                }

                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("W", TAG, "DeleteDeviceAsync - ResponseCode: " + response.StatusCode.ToString());
                    // The stored record and the in-memory fields stay as they were, apart from the
                    // ERROR status.
                    Device.Status = DeviceStatus.ERROR;
                    return false;
                }

                DeleteDeviceLocally();
                Device = null;
                Device = new Device(GetUUID());
                return true;
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
                Device.Status = DeviceStatus.ERROR;
                return false;
            }
        }

        /*
         * UUID is the "primary key" of all objects after sign-up
         * It is an immutable key unique to an iOS or Android app instance
         */
        private string GetUUID(string data = null)
        {
            // With JSON such as {"UUID":"abc"} the result is "abc"; the calls in this class pass
            // no data and get a new 36-character GUID string instead.
            try
            {
                if (!string.IsNullOrWhiteSpace(data))
                {
                    Newtonsoft.Json.Linq.JObject obj = Newtonsoft.Json.Linq.JObject.Parse(data);
                    Device d = obj.ToObject<Device>();
                    if (d != null && !string.IsNullOrWhiteSpace(d.UUID))
                    {
                        return d.UUID;
                    }
                }
                return Guid.NewGuid().ToString();
            }
            catch (Exception)
            {
                // A parse failure yields an empty string, not a GUID.
                return string.Empty;
            }
        }

        public async Task<string> SendSmsAsync(string uuid, string deviceId)
        {
            try
            {
                // Uses the passed UUID and Id rather than the stored Device, so this works for a
                // record that is not yet the current one.
                var passcode = Util.GetPasscode(uuid);

                var sendSmsUrl = new Uri(apiUri + "devices/sendsms/" + deviceId + "/" + passcode + "/");
                platformUtil.AllelioLog("D", TAG, "SendSmsAsync - URI: " + apiUri + "devices/sendsms/" + deviceId + "/***/");
                var response = await client.GetAsync(sendSmsUrl);
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("W", TAG, "SendSmsAsync - ResponseCode: " + response.StatusCode.ToString());
                    return string.Empty;
                }

                // The response body is returned unparsed; an empty string signals any failure.
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
                return string.Empty;
            }
        }

        public async Task<bool> VerifySmsAsync(Device deviceIn, string smsMessageId, int authCode)
        {
            try
            {
                // Success is decided by the HTTP status alone; the response body is not read and
                // no device state changes.
                VerifySmsRequest verifyReq = new VerifySmsRequest();
                verifyReq.SmsMessageId = smsMessageId;
                verifyReq.AuthCode = authCode;

                HttpContent content = new StringContent(JsonConvert.SerializeObject(verifyReq), Encoding.UTF8, "application/json");
                var passcode = Util.GetPasscode(deviceIn.UUID);
                var verifySmsUrl = new Uri(apiUri + "devices/verifysmscode/" + deviceIn.Id + "/" + passcode + "/");
                platformUtil.AllelioLog("D", TAG, "VerifySmsAsync - URI: " + apiUri + "devices/verifysmscode/" + deviceIn.Id + "/***/");
                var response = await client.PostAsync(verifySmsUrl, content);
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("W", TAG, "VerifySmsAsync - ResponseCode: " + response.StatusCode.ToString());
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


        public async Task<Device> GetDeviceUsingPhoneNumberAsync(string country, string phoneNumber)
        {
            try
            {
                // The throwaway Device gets a fresh GUID, so the passcode comes from that new UUID
                // rather than from the stored device's UUID.
                Device device = new Device(GetUUID());
                device.Country = country;
                device.PhoneNumber = phoneNumber;
                HttpContent content = new StringContent(JsonConvert.SerializeObject(device), Encoding.UTF8, "application/json");
                var passcode = Util.GetPasscode(device.UUID);
                // These SaveDebug calls write nothing unless LogDebug is on.
                SaveDebug("GetDeviceUsingPhoneNumberAsync - called");
                var url = apiUri + "devices/getusingphonenumber/" + passcode + "/";
                SaveDebug("GetDeviceUsingPhoneNumberAsync - url: " + apiUri + "devices/getusingphonenumber/***/");
                var getDeviceUsingPhoneNumUrl = new Uri(url);
                platformUtil.AllelioLog("D", TAG, "GetDeviceUsingPhoneNumberAsync - URI: " + apiUri + "devices/getusingphonenumber/***/");
                var response = await client.PostAsync(getDeviceUsingPhoneNumUrl, content);
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("E", TAG, "GetDeviceUsingPhoneNumberAsync - failure: " + response.ReasonPhrase);
                    SaveDebug("PostAsync Failed: " + response.ReasonPhrase);
                    return null;
                }

                var resp = await response.Content.ReadAsStringAsync();
                // The server's record is returned without touching the current Device or
                // preferences; null signals any failure.
                return JsonConvert.DeserializeObject<Device>(resp);
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
                SaveDebug("GetDeviceUsingPhoneNumberAsync - " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns the SUCCESS constant on success, the HTTP reason phrase on a rejected request,
        /// or a fixed message after an exception, so callers must compare the result against
        /// SUCCESS.
        /// </summary>
        public async Task<string> CompleteDeviceMigration(Device migrateFromDevice)
        {
            try
            {
                // Set the new device information
                Device.Country = migrateFromDevice.Country;
                // These copies happen before the request and stay in memory even if it fails, but
                // they are not saved in that case.
                Device.PhoneNumber = migrateFromDevice.PhoneNumber;

                HttpContent content = new StringContent(JsonConvert.SerializeObject(Device), Encoding.UTF8, "application/json");
                var passcode = Util.GetPasscode(Device.UUID);
                var completeDeviceMigrationUrl = new Uri(apiUri + "devices/migratedevice/" + passcode);
                platformUtil.AllelioLog("D", TAG, "CompleteDeviceMigrationAsync - URI: " + apiUri + "devices/migratedevice/***");

                SaveDebug("Before calling migratedevice ...");
                var response = await client.PostAsync(completeDeviceMigrationUrl, content);
                if (!response.IsSuccessStatusCode)
                {
                    platformUtil.AllelioLog("E", TAG, "CompleteDeviceMigrationAsync - failure: " + response.ReasonPhrase);
                    SaveDebug("PostAsync failed: " + response.ReasonPhrase);
                    return response.ReasonPhrase;
                }

                SaveDebug("PostAsync succeeded. Saving device locally");

                var resp = await response.Content.ReadAsStringAsync();
                // The server's answer becomes the current Device and is saved right away.
                Device = JsonConvert.DeserializeObject<Device>(resp);
                SaveDeviceLocally(Device);

                SaveDebug("SaveDeviceLocally succeeded");
                return SUCCESS;
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", TAG, ex.Message);
                SaveDebug("CompleteDeviceMigration exception: " + ex.Message);
                return "Device Migration Failed. Please contact Allelio support.";
            }
        }

        /// <summary>
        /// Holds only the shape needed to read the status reply in GetDeviceStatusAsync.
        /// </summary>
        private class DeviceStatusReply
        {
            public int Status { get; set; }

            public DeviceStatusReply()
            {
            }
        }
    }
}
