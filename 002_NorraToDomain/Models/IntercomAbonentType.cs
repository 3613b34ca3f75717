/*
 * Three kinds from 0 to 2 with two alias names, where None is the default.
 */
namespace NorraTo.Domain.Models
{
    public enum IntercomAbonentType
    {
        None,
        Device,
        User,
        DeviceAbonent = Device,
        DispatcherGroupAbonent = User
    }
}
