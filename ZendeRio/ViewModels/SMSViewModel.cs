/*
 * Runs the phone verification screen: send an SMS code, type it in and verify it, with a countdown
 * after each send. The three commands share one gate and are enabled only when no request is
 * running and the device is not yet active. A successful send stores the message id from
 * DeviceService, switches to the verify view and starts ExpiryTimer, which moves to the resend
 * view when the countdown ends. A successful verification marks the device ACTIVE, cancels the
 * countdown and hides every control. The Display*View helpers choose which button shows and
 * whether the expiry controls appear.
 */
using ZendeRio.Models;
using ZendeRio.Services;

using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZendeRio.ViewModels
{
    public class SMSViewModel : BaseViewModel
    {
        /// <summary>
        /// Read once in the constructor and set after a successful verification; all three commands
        /// are disabled while it is true. The change reaches the buttons only when the IsBusy
        /// setter next re-queries CanExecute, which VerifySMSCode's finally block triggers.
        /// </summary>
        private bool IsDeviceActive;

        private IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();

        private DeviceService _DeviceService => DependencyService.Get<DeviceService>();

        private CountryCodeService _CountryCodeService => DependencyService.Get<CountryCodeService>();

        public Command SendCommand { get; }

        public Command ResendCommand { get; }

        public Command VerifyCommand { get; }


        public SMSViewModel()
        {
            Title = "Phone Number Verification";
            // A missing service or device counts as not active.
            IsDeviceActive = _DeviceService?.Device?.Status == DeviceStatus.ACTIVE;

            SendCommand = new Command(async () => { await SendSMSCode(); }, () => { return !IsBusy && !IsDeviceActive; });
            ResendCommand = new Command(async () => { await ResendSMSCode(); }, () => { return !IsBusy && !IsDeviceActive; });
            VerifyCommand = new Command(async () => { await VerifySMSCode(); }, () => { return !IsBusy && !IsDeviceActive; });

            // InitCountryCode is async void and is not awaited. The constructor finishes before
            // the code arrives, so PhoneNumber may read an empty code until then.
            InitCountryCode();
            DisplaySendView();
            Feedback = "Please click on Send SMS above to initiate phone number verification.";
        }

        private async void InitCountryCode()
        {
            _CountryCode = await _CountryCodeService.GetCountryCode(_DeviceService?.Device?.Country);
        }

        #region private data members
        private bool _CancelTimer;
        // Counts timer starts; a timer that is no longer the latest stops on its next tick.
        private int _TimerRuns;
        private bool _IsBusy;
        private bool _DisplaySendButton;
        private bool _DisplayVerifyButton;
        private bool _DisplayResendButton;
        private string _SMSCode;
        private bool _DisplaySMSCode;
        /// <summary>
        /// Supplied from outside the view model; ResetExpiryComponents skips the animation while it
        /// is null.
        /// </summary>
        private ProgressBar _ProgressBarCountdown;
        private bool _DisplayProgressBar;
        private bool _DisplaySMSCodeTimeout;
        private string _ExpiryCountdown;

        /// <summary>
        /// Holds the id from the last send and is passed to VerifySmsAsync with the typed code. A
        /// send that returns a blank value overwrites it.
        /// </summary>
        private string _SmsMessageId = string.Empty;
        private string _CountryCode = string.Empty;
        private string _Feedback = string.Empty;
        #endregion

        #region public properties

        /// <summary>
        /// Every change re-queries CanExecute on all three commands, so their buttons disable while
        /// a request runs and re-enable in each finally block.
        /// </summary>
        public bool IsBusy
        {
            get { return _IsBusy; }
            set
            {
                SetProperty(ref _IsBusy, value);
                SendCommand.ChangeCanExecute();
                ResendCommand.ChangeCanExecute();
                VerifyCommand.ChangeCanExecute();
            }
        }
        public string PhoneNumber
        {
            // Rebuilt on each read. For example, country code 44 and device number 123 give
            // +44123; with no device it is the plus sign followed by the code.
            get => '+' + _CountryCode + _DeviceService?.Device?.PhoneNumber;
        }
        public bool DisplaySendButton { get => _DisplaySendButton; set => SetProperty(ref _DisplaySendButton, value); }
        public bool DisplayVerifyButton { get => _DisplayVerifyButton; set => SetProperty(ref _DisplayVerifyButton, value); }
        public bool DisplayResendButton { get => _DisplayResendButton; set => SetProperty(ref _DisplayResendButton, value); }
        public string SMSCode { get => _SMSCode; set => SetProperty(ref _SMSCode, value); }
        public bool DisplaySMSCode { get => _DisplaySMSCode; set => SetProperty(ref _DisplaySMSCode, value); }
        public ProgressBar ProgressBarCountdown { get => _ProgressBarCountdown; set => SetProperty(ref _ProgressBarCountdown, value); }
        public bool DisplayProgressBar { get => _DisplayProgressBar; set => SetProperty(ref _DisplayProgressBar, value); }
        public bool DisplaySMSCodeTimeout { get => _DisplaySMSCodeTimeout; set => SetProperty(ref _DisplaySMSCodeTimeout, value); }
        public string ExpiryCountdown { get => _ExpiryCountdown; set => SetProperty(ref _ExpiryCountdown, value); }
        public string Feedback { get => _Feedback; set => SetProperty(ref _Feedback, value); }

        #endregion

        #region helper functions

        /// <summary>
        /// Each of the three views shows exactly one button, and only the verify view shows the
        /// code entry, progress bar and countdown. All three views reset the countdown.
        /// </summary>
        private void DisplaySendView()
        {
            DisplaySendButton = true;
            DisplayVerifyButton = false;
            DisplayResendButton = false;

            HideExpiryComponents();
        }
        private void DisplayVerifyView()
        {
            DisplaySendButton = false;
            DisplayVerifyButton = true;
            DisplayResendButton = false;

            DisplayExpiryComponents();
        }
        private void DisplayResendView()
        {
            DisplaySendButton = false;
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
            DisplaySendButton = false;
            DisplayVerifyButton = false;
            DisplayResendButton = false;
        }
        private void DisplayExpiryComponents()
        {
            DisplaySMSCode = true;
            DisplayProgressBar = true;
            DisplaySMSCodeTimeout = true;

            ResetExpiryComponents();
        }
        private void HideExpiryComponents()
        {
            DisplaySMSCode = false;
            DisplayProgressBar = false;
            DisplaySMSCodeTimeout = false;

            ResetExpiryComponents();
        }
        /// <summary>
        /// This is async void, so callers do not wait for it. When a bar is set, the label changes
        /// only after the bar's 500 ms slide back to zero finishes.
        /// </summary>
        private async void ResetExpiryComponents()
        {
            if (ProgressBarCountdown != null)
            {
                await ProgressBarCountdown.ProgressTo(0, 500, Easing.Linear);
            }
            ExpiryCountdown = $" 0 / {Constants.MAX_SMS_TIMEOUT}";
        }
        private async Task SendSMSCode()
        {
            // Blocks re-entry while another request runs; resend also comes through this method.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                _SmsMessageId = await _DeviceService.SendSmsAsync(_DeviceService.Device.UUID, _DeviceService.Device.Id);

                // A blank id is treated as failure and the screen returns to the Send view.
                if (string.IsNullOrWhiteSpace(_SmsMessageId))
                {
                    Feedback = "Internal System Error. Please try again later!";
                    DisplaySendView();
                }
                else
                {
                    DisplayVerifyView();
                    Feedback = "Please input SMS code received above and click on Verify to complete Phone verification.";

                    // Started after the verify view has reset the bar and label to zero.
                    ExpiryTimer();
                }
            }
            catch (Exception ex)
            {
                // Feedback is not changed here, so the previous message stays on screen.
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
                DisplaySendView();
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Each resend starts a new ExpiryTimer; the earlier timer sees a newer _TimerRuns value
        /// and stops.
        /// </summary>
        private async Task ResendSMSCode()
        {
            await SendSMSCode();
        }
        private async Task VerifySMSCode()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                // Exactly six characters are required before parsing. Parsing drops leading zeros,
                // so 000123 reaches VerifySmsAsync as 123.
                if (string.IsNullOrWhiteSpace(SMSCode) || SMSCode.Length != 6)
                {
                    Feedback = "Please specify auth code recieved via SMS before proceeding!";
                    // Returning inside try still runs finally, which clears IsBusy.
                    return;
                }

                int otp = 0;

                if (!Int32.TryParse(SMSCode, out otp))
                {
                    Feedback = "Please specify auth code received via SMS";
                    return;
                }

                bool verified = await _DeviceService.VerifySmsAsync(_DeviceService.Device, _SmsMessageId, otp);

                // A rejected code keeps the verify view and lets the countdown continue.
                if (!verified)
                {
                    Feedback = "SMS Code specified is incorrect. Please provide the correct code.";
                    return;
                }

                // IsDeviceActive must be true before finally clears IsBusy, so that the re-query
                // disables every command. _CancelTimer stops the countdown on its next tick.
                _DeviceService.UpdateDeviceStatus(DeviceStatus.ACTIVE);
                IsDeviceActive = true;
                _CancelTimer = true;

                HideAllView();
                Feedback = "Congratulations! You device has been successfully registered.";
            }
            catch (Exception ex)
            {
                platformUtil.AllelioLog("E", Constants.TAG, ex.Message);
                Feedback = "System is currently unavailable. Please try again later.";
                // The resend view also hides and resets the expiry controls.
                DisplayResendView();
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Ticks once a second and adds 1 / MAX_SMS_TIMEOUT to progress on each tick. With a
        /// timeout of 4, four ticks bring progress to 0.25, 0.5, 0.75 and 1.0, with labels 1 / 4
        /// through 4 / 4. The fifth tick sees progress at 1 and switches to the resend view. The
        /// method returns true in every case.
        /// </summary>
        private bool ExpiryTimer()
        {
            float maxValue = 1;
            float progressMax = Constants.MAX_SMS_TIMEOUT;
            var isTimerRunning = true;
            var progress = 0f;
            var counter = 1;

            // Cleared on each start so a timer cancelled by an earlier verification does not stop
            // the new countdown; an older timer still running stops.
            _CancelTimer = false;
            int timerRun = ++_TimerRuns;
            Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // Stops when the bar is full, when verification cancelled it, or when a newer
                // timer has started. Only the newest timer that reached full changes the view.
                if ((progress >= 1) || _CancelTimer || timerRun != _TimerRuns)
                {
                    if ((progress >= 1) && timerRun == _TimerRuns)
                    {
                        DisplayResendView();
                        ResetExpiryComponents();

                        Feedback = "Please click on Resend Button to receive a new SMS Code.";
                    }
                    isTimerRunning = false;
                }
                else
                {
                    progress += maxValue / progressMax;
                    // Not awaited; the 500 ms animation fits inside the one-second tick.
                    ProgressBarCountdown.ProgressTo(progress, 500, Easing.Linear);
                    ExpiryCountdown = $"{counter}" + " / " + $"{progressMax}";
                    counter++;
                }

                // Returning false tells StartTimer to stop calling this callback.
                return isTimerRunning;
            });
            return true;
        }
        #endregion
    }
}
