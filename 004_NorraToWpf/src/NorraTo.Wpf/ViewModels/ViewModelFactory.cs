using System;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Domain.Models;
using NorraTo.Wpf.ViewModels.ConfigMatrix;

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

        public GeometryMatrixVM CreateGeometryMatrixVM(int rows, int columns, int items)
        {
            return new GeometryMatrixVM(rows, columns, items);
        }

        public OperatorMatrixManager CreateOperatorMatrixManager(OperatorBoard operatorBoard, bool openOnlyConfig = false)
        {
            return Create<OperatorMatrixManager>(operatorBoard, openOnlyConfig);
        }

        public OperatorMatrixVM CreateOperatorMatrixVM(OperatorBoard operatorBoard)
        {
            return Create<OperatorMatrixVM>(operatorBoard);
        }

        public ConfigMatrixVM CreateConfigMatrixVM(OperatorBoard operatorBoard, GeometryBaseVM currentGeometryMatrix)
        {
            return Create<ConfigMatrixVM>(operatorBoard, currentGeometryMatrix);
        }

        public OperatorMonitoringVM CreateOperatorMonitoringVM(OperatorBoard operatorBoard)
        {
            return Create<OperatorMonitoringVM>(operatorBoard);
        }

        public CommandVM CreateCommandVM(OperatorMatrixVM matrixModel)
        {
            return Create<CommandVM>(matrixModel);
        }

        public EmergencyCallVM CreateEmergencyCallVM()
        {
            return Create<EmergencyCallVM>();
        }
    }
}
