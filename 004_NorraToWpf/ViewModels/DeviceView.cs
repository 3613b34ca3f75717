/*
 * Pairs one domain device with a settable selection flag, so a list can show each device as
 * checked or unchecked.
 */
using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels
{
    public class DeviceView
    {
        public DeviceView(Device device)
        {
            Selected = false;
            Device = device;
        }

        public bool Selected { get; set; }

        public Device Device { get; private set; }
    }
}
