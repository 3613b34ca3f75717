using System;
using Microsoft.Extensions.DependencyInjection;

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

        public Admin.HeaderItem CreateHeaderItem(Domain.Models.Device device, Domain.Models.Abonent abonent)
        {
            return new Admin.HeaderItem(device, abonent);
        }

        public AdminMonitoringVM CreateAdminMonitoringVM(Action<bool> selectedChanged)
        {
            return Create<AdminMonitoringVM>(selectedChanged);
        }
    }
}
