using System;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Создаёт модели представления, которым кроме служб нужен элемент (устройство, абонент, ...).
    /// Службы берутся из области программы, в которой зарегистрирована сама фабрика.
    /// </summary>
    public class ViewModelFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public ViewModelFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        private T Create<T>(params object[] parameters)
        {
            return ActivatorUtilities.CreateInstance<T>(_serviceProvider, parameters);
        }

        public DeviceVM CreateDeviceVM(Device device)
        {
            return Create<DeviceVM>(device);
        }

        public DevicesFilterVM CreateDevicesFilterVM()
        {
            return Create<DevicesFilterVM>();
        }

        // Для нового элемента (null) Create<T> не найдёт конструктор, поэтому типы аргументов задаются явно.
        public UserVM CreateUserVM(User user, bool forPasswordChange)
        {
            return (UserVM)ActivatorUtilities.CreateFactory(typeof(UserVM), new[] { typeof(User), typeof(bool) })(_serviceProvider, new object[] { user, forPasswordChange });
        }

        public GroupVM CreateGroupVM(Group group)
        {
            return (GroupVM)ActivatorUtilities.CreateFactory(typeof(GroupVM), new[] { typeof(Group) })(_serviceProvider, new object[] { group });
        }

        public IntercomGroupVM CreateIntercomGroupVM(SynIntercomGroup group)
        {
            return (IntercomGroupVM)ActivatorUtilities.CreateFactory(typeof(IntercomGroupVM), new[] { typeof(SynIntercomGroup) })(_serviceProvider, new object[] { group });
        }
    }
}
