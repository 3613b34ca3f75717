/*
 * Builds view models through ActivatorUtilities, so each constructor gets its services from the
 * held IServiceProvider plus the caller's element or flags passed as extra arguments. Most methods
 * go through Create, which matches those arguments to a constructor by their runtime types. The
 * user, group and intercom-group view models go through CreateTyped, which names the parameter
 * types up front. HeaderItem and GeometryMatrixVM are constructed directly, without the provider.
 */
using System;
using Microsoft.Extensions.DependencyInjection;
using NorraTo.Domain.Models.Redundancy.Enums;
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

        /// <summary>
        /// Arguments are matched to constructor parameters by their runtime types, and any
        /// parameter left unmatched is resolved from _serviceProvider.
        /// </summary>
        private T Create<T>(params object[] parameters)
        {
            return ActivatorUtilities.CreateInstance<T>(_serviceProvider, parameters);
        }

        // Для нового элемента (null) Create<T> не найдёт конструктор, поэтому типы аргументов задаются явно.
        private T CreateTyped<T>(Type[] argumentTypes, params object[] arguments)
        {
            // CreateFactory builds a new activator delegate for the listed parameter types on
            // every call and invokes it at once, so the argument order must follow argumentTypes.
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
            // Listing User and bool explicitly lets a null user, meaning a new one, still select
            // the constructor.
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

        /// <summary>
        /// Built directly, so HeaderItem receives nothing from the service provider.
        /// </summary>
        public Admin.HeaderItem CreateHeaderItem(Domain.Models.Device device, Domain.Models.Abonent abonent)
        {
            return new Admin.HeaderItem(device, abonent);
        }

        public GeometryMatrixVM CreateGeometryMatrixVM(int rows, int columns, int items)
        {
            return new GeometryMatrixVM(rows, columns, items);
        }

        /// <summary>
        /// Both arguments are always passed, so openOnlyConfig reaches the constructor even when it
        /// is left at its default of false.
        /// </summary>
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

        /// <summary>
        /// The callback is matched to the constructor through its delegate type,
        /// Action&lt;bool&gt;.
        /// </summary>
        public AdminMonitoringVM CreateAdminMonitoringVM(Action<bool> selectedChanged)
        {
            return Create<AdminMonitoringVM>(selectedChanged);
        }
    }
}
