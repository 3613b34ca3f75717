using System;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Domain.Models.Redundancy.Enums;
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

        // Для нового элемента (null) Create<T> не найдёт конструктор, поэтому типы аргументов задаются явно.
        private T CreateTyped<T>(Type[] argumentTypes, params object[] arguments)
        {
            return (T)ActivatorUtilities.CreateFactory(typeof(T), argumentTypes)(_serviceProvider, arguments);
        }

        public AbonentsFilterVM CreateAbonentsFilterVM()
        {
            return Create<AbonentsFilterVM>();
        }

        public EditRedundancyConfigDialogVM CreateEditRedundancyConfigDialogVM(RedundancyRole server)
        {
            return Create<EditRedundancyConfigDialogVM>(server);
        }

        public EditRedundancyParamsDialogVM CreateEditRedundancyParamsDialogVM(RedundancyRole server)
        {
            return Create<EditRedundancyParamsDialogVM>(server);
        }

        public DeviceVM CreateDeviceVM(Device device)
        {
            return Create<DeviceVM>(device);
        }

        public DevicesFilterVM CreateDevicesFilterVM()
        {
            return Create<DevicesFilterVM>();
        }

        public UserVM CreateUserVM(User user, bool forPasswordChange)
        {
            return CreateTyped<UserVM>(new[] { typeof(User), typeof(bool) }, user, forPasswordChange);
        }

        public GroupVM CreateGroupVM(Group group)
        {
            return CreateTyped<GroupVM>(new[] { typeof(Group) }, group);
        }

        public IntercomGroupVM CreateIntercomGroupVM(SynIntercomGroup group)
        {
            return CreateTyped<IntercomGroupVM>(new[] { typeof(SynIntercomGroup) }, group);
        }
    }
}
