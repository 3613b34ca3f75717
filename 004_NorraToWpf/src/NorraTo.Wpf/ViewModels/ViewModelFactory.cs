using System;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Domain.Models.Redundancy.Enums;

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
    }
}
