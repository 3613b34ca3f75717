/*
 * Holds the state and commands behind the matrix configuration toolbar. Six action commands only
 * raise events for an owner to handle, and each is disabled while IsSaving is true; setting
 * IsSaving makes all six re-query that check. A second set of commands writes a short Russian hint
 * into InfoMessage, and ClearInfoMessageCommand empties it. Two panel flags keep at least one of
 * the commutation and control panels enabled. Those two flags and CanControlPanelEdit raise their
 * own events only when their value actually changes.
 */
using System.Windows.Input;
using NorraTo.Wpf.Extensions;

namespace NorraTo.Wpf.ViewModels.ConfigMatrix
{
    public class ConfigCommandVM : ViewModelBase
    {
        /// <summary>
        /// Read by ShowResetMessage to choose the hint text; it plays no part in the can-execute
        /// check of ResetCommand, which depends only on IsSaving.
        /// </summary>
        private bool _canReset = true;
        public bool CanReset
        {
            get => _canReset;
            set
            {
                SetProperty(ref _canReset, value);
            }
        }
        
        private bool _isSaving;
        /// <summary>
        /// Gate for the six action commands. The setter assigns the field directly and then calls
        /// RaiseCanExecuteChanged on each command, so bound buttons re-evaluate !IsSaving at once;
        /// the as-casts skip any command replaced by something other than a DelegateCommand.
        /// </summary>
        public bool IsSaving
        {
            get => _isSaving;
            set
            {
                _isSaving = value;
                (CancelCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (SaveCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (ResetCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (SaveAsCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (EditMatrixGeometryCommand as DelegateCommand)?.RaiseCanExecuteChanged();
                (EditMonitoringGeometryCommand as DelegateCommand)?.RaiseCanExecuteChanged();
            }
        }

        #region CommutationPanelEnabled

        public delegate void OnCommutationPanelEnabledChangedDelegate(bool isEnabled);
        public event OnCommutationPanelEnabledChangedDelegate OnCommutationPanelEnabledChanged;

        private bool _isCommutationPanelEnabled = true;
        public bool IsCommutationPanelEnabled
        {
            get => _isCommutationPanelEnabled;
            set
            {
                // Keeps at least one panel enabled: turning this panel off while the control panel
                // is already off first turns the control panel back on. Example: commutation true,
                // control false, set this to false. Control becomes true and raises its event,
                // then this becomes false. The nested setter receives true, so it cannot loop back
                // here.
                if (IsControlPanelEnabled == false && value == false)
                    IsControlPanelEnabled = true;
                // The event fires only when SetProperty reports a change, so assigning the same
                // value again stays silent.
                if (SetProperty(ref _isCommutationPanelEnabled, value))
                    OnCommutationPanelEnabledChanged?.Invoke(value);
            }
        }

        #endregion

        #region ControlPanelEnabled

        public delegate void OnControlPanelEnabledChangedDelegate(bool isEnabled);
        public event OnControlPanelEnabledChangedDelegate OnControlPanelEnabledChanged;

        private bool _isControlPanelEnabled = true;
        public bool IsControlPanelEnabled
        {
            get => _isControlPanelEnabled;
            set
            {
                // Mirrors the commutation rule: turning this off while the commutation panel is
                // off re-enables the commutation panel first, so the setters never leave both off.
                if (IsCommutationPanelEnabled == false && value == false)
                    IsCommutationPanelEnabled = true;
                if (SetProperty(ref _isControlPanelEnabled, value))
                    OnControlPanelEnabledChanged?.Invoke(value);
            }
        }

        #endregion

        #region CanControlPanelEdit

        public delegate void OnCanControlPanelEditChangedDelegate(bool canEdit);
        public event OnCanControlPanelEditChangedDelegate OnCanControlPanelEditChanged;

        private bool _canControlPanelEdit = true;
        public bool CanControlPanelEdit
        {
            get => _canControlPanelEdit;
            set
            {
                // Unlike the two panel flags, this flag is not coupled to anything; it only
                // forwards real changes to subscribers.
                if (SetProperty(ref _canControlPanelEdit, value))
                    OnCanControlPanelEditChanged?.Invoke(value);
            }
        }

        #endregion
        
        /// <summary>
        /// Each action command ignores its parameter and forwards to its event, so with no
        /// subscriber it does nothing. The shared predicate !IsSaving is re-evaluated whenever
        /// IsSaving is set.
        /// </summary>
        public ConfigCommandVM()
        {
            SaveCommand = new DelegateCommand(_ => OnSave?.Invoke()
                , _ => !IsSaving);
            SaveAsCommand = new DelegateCommand(_ => OnSaveAs?.Invoke()
                , _ => !IsSaving);
            CancelCommand = new DelegateCommand(_ => OnCancel?.Invoke()
                , _ => !IsSaving);
            ResetCommand = new DelegateCommand(_ => OnReset?.Invoke()
                , _ => !IsSaving);
            EditMatrixGeometryCommand = new DelegateCommand(_ => OnEditMatrixGeometry?.Invoke()
                , _ => !IsSaving);
            EditMonitoringGeometryCommand = new DelegateCommand(_ => OnEditMonitoringGeometry?.Invoke()
                , _ => !IsSaving);

            // The message commands get null as their can-execute argument and are not tied to
            // IsSaving.
            ClearInfoMessageCommand = new DelegateCommand(ClearInfoMessage, null);
            ShowSaveMessageCommand = new DelegateCommand(ShowSaveMessage, null);
            ShowSaveAsMessageCommand = new DelegateCommand(ShowSaveAsMessage, null);
            ShowCancelMessageCommand = new DelegateCommand(ShowCancelMessage, null);
            ShowResetMessageCommand = new DelegateCommand(ShowResetMessage, null);
            ShowEditMatrixGeometryMessageCommand = new DelegateCommand(ShowEditMatrixGeometryMessage, null);
            ShowEditMonitoringGeometryMessageCommand = new DelegateCommand(ShowEditMonitoringGeometryMessage, null);
            ShowCommutationPanelMessageCommand = new DelegateCommand(ShowCommutationPanelMessage, null);
            ShowControlPanelMessageCommand = new DelegateCommand(ShowControlPanelMessage, null);
            ShowDefaultControlMessageCommand = new DelegateCommand(ShowDefaultControlMessage, null);
            ShowExtendedControlMessageCommand = new DelegateCommand(ShowExtendedControlMessage, null);
            ShowControlPanelEditMessageCommand = new DelegateCommand(ShowControlPanelEditMessage, null);
        }

        /// <summary>
        /// Returns a Task and takes an optional fromUIThread flag. CancelCommand invokes it with no
        /// argument, so handlers receive the default value true.
        /// </summary>
        public delegate System.Threading.Tasks.Task OnCancelDelegate(bool fromUIThread = true);
        public event OnCancelDelegate OnCancel;

        public ICommand CancelCommand { get; set; }
        
        public delegate void OnResetDelegate();
        public event OnResetDelegate OnReset;

        public ICommand ResetCommand { get; set; }

        /// <summary>
        /// Handlers return a bool, which SaveAsCommand discards.
        /// </summary>
        public delegate bool OnSaveAsDelegate();
        public event OnSaveAsDelegate OnSaveAs;

        public ICommand SaveAsCommand { get; set; }
        
        public delegate System.Threading.Tasks.Task OnSaveDelegate();
        public event OnSaveDelegate OnSave;

        public ICommand SaveCommand { get; set; }

        public delegate void OnEditMatrixGeometryDelegate();
        public event OnEditMatrixGeometryDelegate OnEditMatrixGeometry;

        public ICommand EditMatrixGeometryCommand { get; set; }

        public delegate void OnEditMonitoringGeometryDelegate();
        public event OnEditMonitoringGeometryDelegate OnEditMonitoringGeometry;

        public ICommand EditMonitoringGeometryCommand { get; set; }

        /// <summary>
        /// Null until a message command runs; ClearInfoMessage sets it to an empty string, not back
        /// to null.
        /// </summary>
        private string _infoMessage;
        public string InfoMessage
        {
            get => _infoMessage;
            set
            {
                SetProperty(ref _infoMessage, value);
            }
        }

        public ICommand ClearInfoMessageCommand { get; set; }
        public ICommand ShowSaveMessageCommand { get; set; }
        public ICommand ShowSaveAsMessageCommand { get; set; }
        public ICommand ShowCancelMessageCommand { get; set; }
        public ICommand ShowResetMessageCommand { get; set; }
        public ICommand ShowEditMatrixGeometryMessageCommand { get; set; }
        public ICommand ShowEditMonitoringGeometryMessageCommand { get; set; }
        public ICommand ShowCommutationPanelMessageCommand { get; set; }
        public ICommand ShowControlPanelMessageCommand { get; set; }
        public ICommand ShowDefaultControlMessageCommand { get; set; }
        public ICommand ShowExtendedControlMessageCommand { get; set; }
        public ICommand ShowControlPanelEditMessageCommand { get; set; }

        void ClearInfoMessage(object sender)
        {
            InfoMessage = "";
        }

        void ShowSaveMessage(object sender)
        {
            InfoMessage = "Сохранить изменения.";
        }

        void ShowSaveAsMessage(object sender)
        {
            InfoMessage = "Сохранить изменения.";
        }

        void ShowCancelMessage(object sender)
        {
            InfoMessage = "Выйти из режима конфигурации матрицы.";
        }

        /// <summary>
        /// The only hint that depends on state: when CanReset is false, the text adds a note that
        /// the action is unavailable because no cells are selected.
        /// </summary>
        void ShowResetMessage(object sender)
        {
            InfoMessage = CanReset ? "Снять выделение с выбранных ячеек." : "Снять выделение с выбранных ячеек. Сейчас недоступно, т.к. нет выбранных ячеек.";
        }

        void ShowEditMatrixGeometryMessage(object sender)
        {
            InfoMessage = "Изменить параметры коммутационного поля.";
        }

        void ShowEditMonitoringGeometryMessage(object sender)
        {
            InfoMessage = "Изменить параметры контрольного поля.";
        }

        void ShowCommutationPanelMessage(object sender)
        {
            InfoMessage = "Показывать панель коммутации";
        }

        void ShowControlPanelMessage(object sender)
        {
            InfoMessage = "Показывать панель контроля";
        }

        void ShowDefaultControlMessage(object sender)
        {
            InfoMessage = "Простой вид панели контроля";
        }

        void ShowExtendedControlMessage(object sender)
        {
            InfoMessage = "Расширенный вид панели контроля";
        }

        void ShowControlPanelEditMessage(object sender)
        {
            InfoMessage = "Разрешить редактировать панель контроля";
        }
    }
}
