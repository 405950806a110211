/*
 * Moves an existing device's registration to this phone after SMS verification. StartMigration
 * looks up the old device by country and phone number, rejects missing, unregistered or disabled
 * ones, asks for an SMS code, then shows the verify view with a countdown from ExpiryTimer. Verify
 * checks the code through DeviceService, stops the countdown and completes the migration. If the
 * countdown runs out first, the Resend view appears, and Resend runs StartMigration again.
 * _MigrateFromDevice and _SmsMessageId carry the found device and SMS id from the start step to
 * Verify, and IsBusy blocks overlapping calls.
 */
using ZendeRio.Models;
using ZendeRio.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZendeRio.ViewModels
{
    public class PhoneMigrationViewModel : BaseViewModel
    {
        private IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();

        private DeviceService _DeviceService => DependencyService.Get<DeviceService>();

        private CountryCodeService _CountryCodeService => DependencyService.Get<CountryCodeService>();

        /// <summary>
        /// Computed once in the constructor; when this device is already ACTIVE, all three commands
        /// stay disabled for the life of this view model.
        /// </summary>
        private bool IsDeviceActive;

        /// <summary>
        /// Set by Verify after a correct code so the countdown stops on its next tick without
        /// showing the Resend view; ExpiryTimer clears it again.
        /// </summary>
        private bool _CancelTimer = false;

        /// <summary>
        /// Counts timer starts; a timer that is no longer the latest stops on its next tick.
        /// </summary>
        private int _TimerRuns = 0;

        /// <summary>
        /// Device found by StartMigration and passed by Verify to VerifySmsAsync and
        /// CompleteDeviceMigration.
        /// </summary>
        private Models.Device _MigrateFromDevice;

        private bool _IsBusy;
        /// <summary>
        /// The setter re-evaluates all three commands, since each is enabled only while IsBusy is
        /// false.
        /// </summary>
        public bool IsBusy
        {
            get => _IsBusy;
            set
            {
                SetProperty(ref _IsBusy, value);
                StartMigrationCommand.ChangeCanExecute();
                VerifyCommand.ChangeCanExecute();
                ResendCommand.ChangeCanExecute();
            }
        }

        private IList<string> _Countries;
        public IList<string> Countries
        {
            get => _Countries;
            set => SetProperty(ref _Countries, value);
        }

        private string _SMSCode;
        public string SMSCode
        {
            get => _SMSCode;
            set => SetProperty(ref _SMSCode, value);
        }

        /// Controls for Expiry/Countdown ---- Begin
        private bool _DisplayEntrySMSCode = false;
        public bool DisplayEntrySMSCode
        {
            get => _DisplayEntrySMSCode;
            set => SetProperty(ref _DisplayEntrySMSCode, value);
        }

        /// <summary>
        /// The bar itself is stored here so the timer can animate it; ResetExpiryComponents skips
        /// the animation while it is null.
        /// </summary>
        private ProgressBar _ProgressBarCountdown = null;
        public ProgressBar ProgressBarCountdown
        {
            get => _ProgressBarCountdown;
            set => SetProperty(ref _ProgressBarCountdown, value);
        }

        private bool _DisplayProgressBar = false;
        public bool DisplayProgressBar
        {
            get => _DisplayProgressBar;
            set => SetProperty(ref _DisplayProgressBar, value);
        }

        private string _ExpiryCountdown;
        public string ExpiryCountdown
        {
            get => _ExpiryCountdown;
            set => SetProperty(ref _ExpiryCountdown, value);
        }

        private bool _DisplaySMSCodeTimeout = false;
        public bool DisplaySMSCodeTimeout
        {
            get => _DisplaySMSCodeTimeout;
            set => SetProperty(ref _DisplaySMSCodeTimeout, value);
        }
        /// Controls for Expiry/Countdown ---- End

        public Command StartMigrationCommand { get; }

        public Command VerifyCommand { get; }

        public Command ResendCommand { get; }

        /// <summary>
        /// Message id returned by SendSmsAsync. A blank value is treated as a failed send, and
        /// Verify passes the id along with the typed code.
        /// </summary>
        private string _SmsMessageId = string.Empty;

        private string _SelectedCountry = string.Empty;
        public string SelectedCountry
        {
            get => _SelectedCountry;
            set => SetProperty(ref _SelectedCountry, value);
        }

        private string _PhoneNumber = string.Empty;
        public string PhoneNumber
        {
            get => _PhoneNumber;
            set => SetProperty(ref _PhoneNumber, value);
        }

        private bool _DisplayStartMigrationButton = true;
        public bool DisplayStartMigrationButton
        {
            get => _DisplayStartMigrationButton;
            set
            {
                SetProperty(ref _DisplayStartMigrationButton, value);
                StartMigrationCommand.ChangeCanExecute();
            }
        }

        private bool _DisplayVerifyButton = true;
        public bool DisplayVerifyButton
        {
            get => _DisplayVerifyButton;
            set
            {
                SetProperty(ref _DisplayVerifyButton, value);
                VerifyCommand.ChangeCanExecute();
            }
        }

        private bool _DisplayResendButton = true;
        public bool DisplayResendButton
        {
            get => _DisplayResendButton;
            set
            {
                SetProperty(ref _DisplayResendButton, value);
                ResendCommand.ChangeCanExecute();
            }
        }

        private string _Feedback = string.Empty;
        public string Feedback
        {
            get => _Feedback;
            set => SetProperty(ref _Feedback, value);
        }

        public PhoneMigrationViewModel()
        {
            Title = "Phone Migration";

            // Must be set before the commands are created, because their CanExecute delegates read
            // it.
            IsDeviceActive = (_DeviceService?.Device?.Status == DeviceStatus.ACTIVE);

            StartMigrationCommand = new Command(async () => await StartMigration(), () => !IsBusy && !IsDeviceActive);
            VerifyCommand = new Command(async () => await Verify(), () => !IsBusy && !IsDeviceActive);
            ResendCommand = new Command(async () => await Resend(), () => !IsBusy && !IsDeviceActive);
            // Not awaited, so Countries stays null until GetCountries completes and the property
            // change updates the bindings.
            LoadCountries();
            SelectedCountry = Constants.DEFAULT_COUNTRY;
            DisplayStartMigrationView();

            Feedback = "Please specify Country and Phone number of your device and click on Start Migration to start migration of data to this device.";
        }

        private async void LoadCountries()
        {
            Countries = await _CountryCodeService.GetCountries();
        }

        // Display Views -------------------- Begin
        private void DisplayStartMigrationView()
        {
            // Each Display...View shows exactly one of the three buttons; only the verify view
            // shows the code entry, the bar and the countdown text.
            DisplayStartMigrationButton = true;
            DisplayVerifyButton = false;
            DisplayResendButton = false;
            HideExpiryComponents();
        }

        private void DisplayVerifyView()
        {
            DisplayStartMigrationButton = false;
            DisplayVerifyButton = true;
            DisplayResendButton = false;
            DisplayExpiryComponents();
        }

        private void DisplayResendView()
        {
            DisplayStartMigrationButton = false;
            DisplayVerifyButton = false;
            DisplayResendButton = true;
            HideExpiryComponents();
        }

        private void HideAllView()
        {
            HideAllButtons();
            HideExpiryComponents();
        }

        private void HideAllButtons()
        {
            DisplayStartMigrationButton = false;
            DisplayVerifyButton = false;
            DisplayResendButton = false;
        }

        private void DisplayExpiryComponents()
        {
            DisplayEntrySMSCode = true;
            DisplayProgressBar = true;
            DisplaySMSCodeTimeout = true;
            // Both the show and hide paths reset, so a new countdown starts from zero either way.
            ResetExpiryComponents();
        }

        private void HideExpiryComponents()
        {
            DisplayEntrySMSCode = false;
            DisplayProgressBar = false;
            DisplaySMSCodeTimeout = false;
            ResetExpiryComponents();
        }
        // Display Views -------------------- End

        private async void ResetExpiryComponents()
        {
            // ResetExpiryComponents is async void, so callers carry on before it finishes. With a
            // bar present, the count text changes only after the 500 ms animation back to 0;
            // without one, it changes at once to " 0 / N", where N is MAX_SMS_TIMEOUT.
            if (!(ProgressBarCountdown is null))
                await ProgressBarCountdown.ProgressTo(0, 500, Easing.Linear);
            ExpiryCountdown = " 0 / " + $"{Constants.MAX_SMS_TIMEOUT}";
        }

        /// <summary>
        /// Every early return still runs the finally block, which clears IsBusy. A rejection before
        /// the SMS is sent changes only Feedback and leaves the current buttons shown, while an
        /// exception returns to the start view.
        /// </summary>
        private async Task StartMigration()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                if (string.IsNullOrWhiteSpace(PhoneNumber))
                {
                    Feedback = "Please input Phone number before proceeding!";
                    return;
                }
                _MigrateFromDevice = await _DeviceService.GetDeviceUsingPhoneNumberAsync(SelectedCountry, PhoneNumber);
                if (_MigrateFromDevice == null)
                {
                    // The text names the country and number that were searched for.
                    string countryCode = await _CountryCodeService.GetCountryCode(SelectedCountry);
                    Feedback = "No device found for +" + countryCode + " " + PhoneNumber + " that can be used for migration. Please contact Allelio support for further assistance.";
                    _DeviceService.SaveDebug("Device Migration Failed after GetDeviceUsingPhoneNumberAsync");
                    return;
                }
                // Uninitialized or inactive devices are treated as unregistered, and the text uses
                // the found device's own country and number.
                if (_MigrateFromDevice.Status == DeviceStatus.UN_INITIALIZED || _MigrateFromDevice.Status == DeviceStatus.INACTIVE)
                {
                    string countryCode = await _CountryCodeService.GetCountryCode(_MigrateFromDevice.Country);
                    Feedback = "No device registered for the given +" + countryCode + " " + _MigrateFromDevice.PhoneNumber + ". Please use Device page to register this device, instead of Phone Migration.";
                    return;
                }
                if (_MigrateFromDevice.Status == DeviceStatus.DISABLED)
                {
                    string countryCode = await _CountryCodeService.GetCountryCode(_MigrateFromDevice.Country);
                    Feedback = "A device for +" + countryCode + " " + _MigrateFromDevice.PhoneNumber + " was found in a disabled state. Please contact Allelio support for further help.";
                    return;
                }
                // The found device's UUID and Id identify where the code is sent; the returned id
                // is kept for Verify.
                _SmsMessageId = await _DeviceService.SendSmsAsync(_MigrateFromDevice.UUID, _MigrateFromDevice.Id);
                if (string.IsNullOrWhiteSpace(_SmsMessageId))
                {
                    Feedback = "System Unavailable. Please try again later.";
                    return;
                }
                // The verify view is shown first, which resets the bar and count, and then the
                // timer starts; starting a timer also retires any countdown left over from an
                // earlier send.
                DisplayVerifyView();
                Feedback = "Please input SMS code received above and click on Verify to complete Phone Migration.";
                ExpiryTimer();
            }
            catch (Exception e)
            {
                platformUtil.AllelioLog("E", Constants.TAG, e.Message);
                _DeviceService.SaveDebug("StartMigration - " + e.Message);
                DisplayStartMigrationView();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Repeats the whole lookup and SMS send using the current SelectedCountry and PhoneNumber,
        /// so a changed number is looked up again.
        /// </summary>
        private async Task Resend()
        {
            await StartMigration();
        }

        /// <summary>
        /// The code must be six characters long and parse as an int, so "000123" passes and is sent
        /// as 123. A wrong code only changes Feedback and leaves the countdown running. A
        /// CompleteDeviceMigration result other than Constants.SUCCESS is shown as Feedback
        /// unchanged, and an exception switches to the Resend view.
        /// </summary>
        private async Task Verify()
        {
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                if (string.IsNullOrWhiteSpace(SMSCode) || SMSCode.Length != 6)
                {
                    Feedback = "Please specify auth code recieved via SMS before proceeding!";
                    return;
                }
                int code = 0;
                if (!int.TryParse(SMSCode, out code))
                {
                    Feedback = "Please specify auth code received via SMS";
                    return;
                }
                bool migrationAllowed = await _DeviceService.VerifySmsAsync(_MigrateFromDevice, _SmsMessageId, code);
                if (!migrationAllowed)
                {
                    Feedback = "SMS Code specified is incorrect. Please provide the correct code.";
                    return;
                }
                _CancelTimer = true;
                // Only whether the token is present is written to the debug log, never its value.
                _DeviceService.SaveDebug("Token (before call to CompleteDeviceMigration): " + (string.IsNullOrWhiteSpace(_DeviceService.Device.Token?.Value) ? "empty" : "present"));
                string response = await _DeviceService.CompleteDeviceMigration(_MigrateFromDevice);
                if (!response.Equals(Constants.SUCCESS))
                {
                    Feedback = response;
                    return;
                }
                HideAllView();
                Feedback = "Congratulations! You device has been successfully migrated.";
                return;
            }
            catch (Exception e)
            {
                platformUtil.AllelioLog("E", Constants.TAG, e.Message);
                _DeviceService.SaveDebug("Verify exception - " + e.Message);
                Feedback = "System is currently unavailable. Please try again later.";
                DisplayResendView();
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Starts a one-second Xamarin.Forms timer that keeps running while its callback returns
        /// true. Each tick adds 1 / MAX_SMS_TIMEOUT to progress. With a maximum of 4, ticks one to
        /// four give 0.25 to 1.0 and counts "1 / 4" to "4 / 4", and the fifth tick sees 1.0 and
        /// stops.
        /// </summary>
        private bool ExpiryTimer()
        {
            float maxValue = 1.0f;
            float progressMax = Constants.MAX_SMS_TIMEOUT;
            bool isTimerRunning = true;
            float progress = 0.0f;
            int counter = 1;
            // Cleared on each start, so a new code gets a fresh countdown; an older timer stops.
            _CancelTimer = false;
            int timerRun = ++_TimerRuns;
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), (() =>
            {
                if (progress >= 1.0f || _CancelTimer || timerRun != _TimerRuns)
                {
                    // Only a timer that reached full progress and is still the latest one switches
                    // to the Resend view; a timer stopped by Verify or replaced by a newer one
                    // stops without changing the screen.
                    if (progress >= 1.0f && timerRun == _TimerRuns)
                    {
                        DisplayResendView();
                        ResetExpiryComponents();
                        Feedback = "Please click on Resend Button to receive a new SMS Code.";
                    }
                    isTimerRunning = false; // this return will stop the timer
                }
                else
                {
                    progress += (maxValue / progressMax);
                    // The discard starts a 500 ms animation without waiting for it, so the tick
                    // returns at once.
                    _ = ProgressBarCountdown.ProgressTo(progress, 500, Easing.Linear);
                    ExpiryCountdown = $"{counter}" + " / " + $"{progressMax}";
                    counter += 1;
                }
                return isTimerRunning;
            }));
            return true;
        }
    }
}
