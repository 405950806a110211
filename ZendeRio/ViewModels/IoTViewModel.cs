/*
 * Holds one IoT item and copies its name, MAC address and description into bindable strings. The
 * copy happens only when ReInit is called. Assigning IoT alone leaves the display fields
 * unchanged.
 */
using ZendeRio.Models;
using System;

namespace ZendeRio.ViewModels
{
    public class IoTViewModel : BaseViewModel
    {
        public IoTViewModel()
        {
            Title = "Internet of Things";
        }

        /// <summary>
        /// With no item, all three fields become single spaces. Otherwise Name and MacAddress are
        /// copied as they are.
        /// </summary>
        public void ReInit() {
            if(this.IoT == null) {
                Name = " ";
                MacAddress = " ";
                Description = " ";

            }
            else {
                Name = IoT.Name;
                MacAddress = IoT.MacAddress;

                // A blank description becomes a single space, the same as the no-item case.
                if(!String.IsNullOrWhiteSpace(IoT.Description)) {
                    Description = IoT.Description;
                }
                else {
                    Description = " ";
                }

            }
        }

        private IoT _IoT;
        public IoT IoT
        {
            get { return _IoT; }
            set { SetProperty(ref _IoT, value); }
        }

        private string _Name = String.Empty;
        public string Name
        {
            get { return _Name; }
            set { SetProperty(ref _Name, value); }
        }

        private string _MacAddress = String.Empty;
        public string MacAddress
        {
            get { return _MacAddress; }
            set { SetProperty(ref _MacAddress, value); }
        }

        private string _Description = String.Empty;
        public string Description
        {
            get { return _Description; }
            set { SetProperty(ref _Description, value); }
        }
    }
}
