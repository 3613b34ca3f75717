/*
 * Two caller kinds, admin or device, numbered from 1.
 */
namespace NorraTo.Wpf.ViewModels
{
    public enum CallerType
    {
        Admin = 1,
        Device
    }
}
