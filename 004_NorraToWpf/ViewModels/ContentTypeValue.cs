/*
 * Content kinds numbered from 1, with None placed fifth rather than first.
 */
namespace NorraTo.Wpf.ViewModels
{
    public enum ContentTypeValue
    {
        DeviceToDevice = 1,
        DeviceToAbonent,
        SelectedDeviceToAbonent,
        AbonentToAbonent,
        None,
        DeviceToSelectedDevice
    }
}
