/*
 * Drives the device registration screen. It copies the shared Device held by DeviceService into
 * editable fields. It validates the fields and writes them back on save, deletes the device, and
 * shows a status message. Save, delete and the initial load all use IsBusy as a guard, so only one
 * of them runs at a time. The same flag turns both commands' CanExecute on and off. Many
 * properties are worked out from Device.Status and send no notice of their own. After every status
 * change the code raises their notifications by hand and rebuilds Feedback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Xamarin.Forms;

using ZendeRio.Models;
using ZendeRio.Services;

namespace ZendeRio.ViewModels
{
    public class DeviceViewModel : BaseViewModel
    {
        /// <summary>
        /// Expression-bodied members, so the service is looked up again from DependencyService on
        /// every access.
        /// </summary>
        DeviceService _DeviceService => DependencyService.Get<DeviceService>();
        IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();
        CountryCodeService _CountryCodeService => DependencyService.Get<CountryCodeService>();
        bool _IsBusy = false;
        bool _DisplayConfirmButton = false;
        string _Feedback = string.Empty;
        string _FirstName = string.Empty;
        string _LastName = string.Empty;
        string _Email = string.Empty;
        string _PhoneNumber = string.Empty;
        string _Description = string.Empty;
        string _SelectedCountry = string.Empty;
        /// <summary>
        /// Stays null until LoadDevice, or a delete, assigns a list.
        /// </summary>
        IList<string> _Countries = null;

        public Command DeleteDeviceCommand { get; }
        public Command SaveDeviceCommand { get; }

        public DeviceViewModel()
        {
            Title = "Device Info";
            // Each command can run only while IsBusy is false. The IsBusy setter re-evaluates that
            // test.
            SaveDeviceCommand = new Command(async () => await SaveDevice(), () => !IsBusy);
            DeleteDeviceCommand = new Command(async () => await DeleteDevice(), () => !IsBusy);

            DisplayConfirmButton = false;
            // LoadDevice is async void, so the constructor returns at its first await, and errors
            // surface only through its own catch block.
            LoadDevice();
        }

        public bool IsBusy {
            get => _IsBusy;
            set {
                // Both commands re-query CanExecute on each IsBusy write, so their buttons disable
                // while work is running.
                SetProperty(ref _IsBusy, value);
                SaveDeviceCommand.ChangeCanExecute();
                DeleteDeviceCommand.ChangeCanExecute();
            }
        }

        public string Feedback {
            get => _Feedback;
            set => SetProperty(ref _Feedback, value);
        }

        public string FirstName {
            get => _FirstName;
            set => SetProperty(ref _FirstName, value);
        }

        public string LastName {
            get => _LastName;
            set => SetProperty(ref _LastName, value);
        }

        public string Email {
            get => _Email;
            set => SetProperty(ref _Email, value);
        }

        public string PhoneNumber {
            get => _PhoneNumber;
            set => SetProperty(ref _PhoneNumber, value);
        }

        public string Description {
            get => _Description;
            set => SetProperty(ref _Description, value);
        }

        public bool DisplayConfirmButton {
            get => _DisplayConfirmButton;
            set {
                SetProperty(ref _DisplayConfirmButton, value);
                // DisplaySaveDeleteGrid is the inverse of this flag and has no setter, so its
                // change is announced here.
                OnPropertyChanged(nameof(DisplaySaveDeleteGrid));
            }
        }

        /// <summary>
        /// Editable only while the device is UN_INITIALIZED or INACTIVE. The property sends no
        /// notice when the status changes, so every status change below raises it explicitly.
        /// </summary>
        public bool EnableCountryField {
            get {
                return (_DeviceService.Device.Status == DeviceStatus.UN_INITIALIZED ||
                            _DeviceService.Device.Status == DeviceStatus.INACTIVE);
            }
        }

        public bool EnablePhoneNumberField {
            get {
                return (_DeviceService.Device.Status == DeviceStatus.UN_INITIALIZED ||
                            _DeviceService.Device.Status == DeviceStatus.INACTIVE);
            }
        }

        /// <summary>
        /// The Save/Delete grid and the confirm button are never shown together.
        /// </summary>
        public bool DisplaySaveDeleteGrid {
            get {
                return !DisplayConfirmButton;
            }
        }

        public string DeviceName {
            get {
                if(_DeviceService.Device == null) {
                    return string.Empty;
                }
                return _DeviceService.Device.Name;
            }
        }

        public string SelectedCountry
        {
            get { return _SelectedCountry; }
            set { SetProperty(ref _SelectedCountry, value); }
        }

        public IList<string> Countries
        {
            get {
                return _Countries;
            }
            set {
                SetProperty(ref _Countries, value);
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins. A device with an empty Id gets the
        /// not-registered text whatever its status. For example, an empty Id with status DISABLED
        /// still gets the registration prompt. ACTIVE, UN_INITIALIZED with an Id, and any other
        /// status fall through to the ready message.
        /// </summary>
        private string GetFeedbackMessage() {
            if(string.IsNullOrWhiteSpace(_DeviceService.Device.Id)) {
                return "This device is not registered. Please specify information above and click on Save to register the device." +
                        Environment.NewLine + Environment.NewLine +
                        "Device will not be able to received notification, if it is not registered.";
            }
            else if(_DeviceService.Device.Status == DeviceStatus.DISABLED) {
                return "This device has been disabled. Please contact Allelio, if you would like to enable this device.";
            }
            else if(_DeviceService.Device.Status == DeviceStatus.INACTIVE) {
                return "This device needs to activated. Please click the Confirm Phone Number button to activate the device.";
            }
            else if(_DeviceService.Device.Status == DeviceStatus.ERROR) {
                return "This device has not been saved successfully. Please click on Save button again to save device information.";
            }
            else if(_DeviceService.Device.Status == DeviceStatus.MIGRATED) {
                return "This device has been migrated to another device." +
                        Environment.NewLine +
                        "Please contact Allelio support, if you believe this migration is invalid.";
            }
            return "This device is ready to receive notifications.";
        }

        /// <summary>
        /// Collects one line for each empty required field, so an empty first name and an empty
        /// email give two lines. Feedback is overwritten only on failure. Description is not
        /// checked.
        /// </summary>
        private bool hasValidInputs() {
            string feedBackMsg = string.Empty;
            if(string.IsNullOrWhiteSpace(FirstName)) {
                feedBackMsg = "First Name field cannot be empty." + Environment.NewLine;
            }
            if(string.IsNullOrWhiteSpace(LastName)) {
                feedBackMsg += "Last Name field cannot be empty." + Environment.NewLine;
            }
            if(string.IsNullOrWhiteSpace(PhoneNumber)) {
                feedBackMsg += "Phone number field cannot be empty." + Environment.NewLine;
            }
            if(string.IsNullOrWhiteSpace(SelectedCountry)) {
                feedBackMsg += "Please select Country." + Environment.NewLine;
            }
            if(string.IsNullOrWhiteSpace(Email)) {
                feedBackMsg += "Email field cannot be empty." + Environment.NewLine;
            }

            if(!string.IsNullOrWhiteSpace(feedBackMsg)) {
                Feedback = feedBackMsg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills the form from the shared Device. If IsBusy is already set it returns at once
        /// without loading.
        /// </summary>
        private async void LoadDevice() {
            if (IsBusy) {
                return;
            }
            IsBusy = true;

            try {
                platformUtil.AllelioLog("D", Constants.TAG, "LoadDevice");

                // display confirm button, if required
                if(!string.IsNullOrWhiteSpace(_DeviceService.Device.Id)) {
                    DisplayConfirmButton = _DeviceService.Device.Status == DeviceStatus.INACTIVE;
                }

                FirstName = _DeviceService.Device.FirstName;
                LastName = _DeviceService.Device.LastName;
                Email = _DeviceService.Device.Email;
                PhoneNumber = _DeviceService.Device.PhoneNumber;
                if(!string.IsNullOrWhiteSpace(_DeviceService.Device.Description))
                    Description = _DeviceService.Device.Description;
                else
                    Description = " ";

                // An unregistered device loads the full country list, using a throwaway Device
                // with a new GUID as its Id. A registered device gets a one-item list holding its
                // stored country or the default, so the choice cannot change.
                if(string.IsNullOrWhiteSpace(_DeviceService.Device.Id)) {
                    await _CountryCodeService.LoadCountryCodes(new Models.Device(Guid.NewGuid().ToString()));
                    Countries = await _CountryCodeService.GetCountries();
                }
                else {
                    IList<string> lst = new List<string>();
                    if(!string.IsNullOrWhiteSpace(_DeviceService.Device.Country))
                        lst.Add(_DeviceService.Device.Country);
                    else
                        lst.Add(Constants.DEFAULT_COUNTRY);
                    Countries = lst;           
                }

                // The selection falls back to the default country when none is stored.
                if(string.IsNullOrWhiteSpace(_DeviceService?.Device?.Country)) {
                    SelectedCountry = Constants.DEFAULT_COUNTRY;
                }
                else {
                    SelectedCountry = _DeviceService?.Device?.Country;
                }

                // These computed properties have no setters, so the view learns of their new
                // values only from these calls.
                OnPropertyChanged(nameof(DeviceName));
                OnPropertyChanged(nameof(EnableCountryField));
                OnPropertyChanged(nameof(EnablePhoneNumberField));
                Feedback = GetFeedbackMessage();
            }
            catch (Exception ex) {
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
            }
            finally {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Validates the form, writes it into the shared Device and saves it. It returns true only
        /// when the save succeeds. An early return from validation still passes through finally,
        /// which clears IsBusy.
        /// </summary>
        private async Task<bool> SaveDevice() {
            if ( IsBusy ) {
                return false;
            }
            IsBusy = true;

            try {
                platformUtil.AllelioLog("D", Constants.TAG, "SaveDevice");

                if ( !hasValidInputs() )
                    return false;

                // The form values are written into the shared Device before the save. They stay
                // there even if the save fails.
                _DeviceService.Device.FirstName = FirstName;
                _DeviceService.Device.LastName = LastName;
                _DeviceService.Device.PhoneNumber = PhoneNumber;
                _DeviceService.Device.Country = SelectedCountry;
                _DeviceService.Device.Email = Email;
                _DeviceService.Device.Description = Description;

                bool isSuccess = await _DeviceService.SaveDeviceAsync();

                if ( !isSuccess ) {
                    // The wording depends on whether the Device already has an Id. No Id gives
                    // "Save" and an existing Id gives "Update". The service supplies the failure
                    // reason that follows.
                    if(string.IsNullOrWhiteSpace(_DeviceService.Device.Id))
                        Feedback = "Failed to Save Device Information - " + _DeviceService.GetDeviceSaveErrorReasonPhrase();
                    else
                        Feedback = "Failed to Update Device Information - " + _DeviceService.GetDeviceSaveErrorReasonPhrase();
                    return isSuccess;
                }

                // A save can move the device to INACTIVE, which needs phone confirmation, so the
                // confirm button is worked out again from the new status.
                DisplayConfirmButton = _DeviceService.Device.Status == DeviceStatus.INACTIVE;

                OnPropertyChanged(nameof(EnableCountryField));
                OnPropertyChanged(nameof(EnablePhoneNumberField));
                Feedback = GetFeedbackMessage();

                return isSuccess;
            }
            catch (Exception ex) {
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
                return false;
            }
            finally {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Deletes the device through the service. On success it clears the form and reloads the
        /// full country list with the default selected. On failure it only sets the failure
        /// message.
        /// </summary>
        private async Task<bool> DeleteDevice() {
            if ( IsBusy ) {
                return false;
            }
            IsBusy = true;

            try {
                bool isSuccess = await _DeviceService.DeleteDeviceAsync();

                if ( !isSuccess ) {
                    Feedback = "Failed to Delete Device";
                } else {
                    FirstName = string.Empty;
                    LastName = string.Empty;
                    PhoneNumber = string.Empty;
                    // The list is not reloaded through LoadCountryCodes here. It uses whatever
                    // GetCountries currently returns.
                    Countries = await _CountryCodeService.GetCountries();
                    SelectedCountry = Constants.DEFAULT_COUNTRY;
                    Email = string.Empty;
                    Description = string.Empty;
                    DisplayConfirmButton = false;
                    OnPropertyChanged(nameof(EnableCountryField));
                    OnPropertyChanged(nameof(EnablePhoneNumberField));
                    Feedback = GetFeedbackMessage();
                }

                return isSuccess;
            }
            catch (Exception ex) {
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
                return false;
            }
            finally {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Passes the status string to the service, then refreshes everything that depends on
        /// Device.Status, in the same order as after a save.
        /// </summary>
        public void UpdateDeviceStatus(string deviceStatus) {
            _DeviceService.UpdateDeviceStatus(deviceStatus);

            DisplayConfirmButton = _DeviceService.Device.Status == DeviceStatus.INACTIVE;

            OnPropertyChanged(nameof(EnableCountryField));
            OnPropertyChanged(nameof(EnablePhoneNumberField));
            Feedback = GetFeedbackMessage();
        }

        /// <summary>
        /// Copies the Device fields into the form again without the IsBusy guard. Unlike
        /// LoadDevice, Country and Description are copied as they are, with no default country and
        /// no single-space substitution.
        /// </summary>
        public void RefreshDeviceInfo() {
            if(_DeviceService == null)
                return;

            FirstName = _DeviceService.Device.FirstName;
            LastName = _DeviceService.Device.LastName;
            Email = _DeviceService.Device.Email;
            PhoneNumber = _DeviceService.Device.PhoneNumber;
            SelectedCountry = _DeviceService.Device.Country;
            Description = _DeviceService.Device.Description;

            DisplayConfirmButton = _DeviceService.Device.Status == DeviceStatus.INACTIVE;

            OnPropertyChanged(nameof(EnableCountryField));
            OnPropertyChanged(nameof(EnablePhoneNumberField));
            Feedback = GetFeedbackMessage();
        }
    }
}
