/*
 * Lists the assets tied to this device and shows a hint line below them. The list is loaded once
 * and then cached. A message on the assets-updated channel forces a reload. After each successful
 * load the hint is worked out again from the asset count and the device status.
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
    public class AssetsViewModel : BaseViewModel
    {
        IPlatformUtil platformUtil => DependencyService.Get<IPlatformUtil>();
        AssetsService assetsService => DependencyService.Get<AssetsService>();
        DeviceService _DeviceService => DependencyService.Get<DeviceService>();
        bool _IsBusy = false;
        string _Feedback = string.Empty;
        List<Asset> _Assets = new List<Asset>();

        public AssetsViewModel()
        {
            Title = "Assets Controlled by Device";

            // Any message on this channel reloads the list with forceReload, which skips the cache
            // check in LoadAssets.
            MessagingCenter.Subscribe<string>(this, Constants.MessageChannel.ASSETS_UPDATED_CHANGE, async (msg) => {
                await LoadAssets(forceReload: true);
            }, null);

            Feedback = GetFeedback();
        }

        public async Task LoadAssets(bool forceReload = false) {
          // The cache test is a non-empty list. An empty result therefore never counts as cached,
          // and the next call fetches again.
          if(Assets.Count > 0 && !forceReload) {
            return;
          }

          try {
            IsBusy = true;
            Assets = await assetsService.LoadAssets();
            Feedback = GetFeedback();
            return;
          } catch(Exception e) {
            platformUtil.AllelioLog("E", Constants.TAG, e.Message);
            return;
          } finally {
            IsBusy = false;
          }
        }

        public bool IsBusy {
            get { return _IsBusy; }
            set { SetProperty(ref _IsBusy, value); }
        }

        public string Feedback {
            get { return _Feedback; }
            set { SetProperty(ref _Feedback, value); }
        }

        public List<Asset> Assets {
            get { return _Assets; }
            set { SetProperty(ref _Assets, value); }
        }

        /// <summary>
        /// With assets the hint asks the user to pick one. With no assets and a device that is not
        /// ACTIVE it explains why. Otherwise it returns a single space rather than an empty string.
        /// </summary>
        private string GetFeedback() {
            if(Assets.Count > 0) {
                return "Select an asset above to see details.";
            }
            else {
                if(_DeviceService.Device.Status != DeviceStatus.ACTIVE) {
                    return "This device is not active and hence no assets can be associated with this device.";
                }
                return " ";
            }
        }
    }
}
