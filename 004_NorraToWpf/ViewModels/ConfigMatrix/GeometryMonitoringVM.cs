/*
 * Geometry editor for a monitoring panel that adds an alias and an extended/default display choice
 * to the base row, column and item counts. As in the base class, the edited values AliasText and
 * IsExtended are kept apart from the committed Alias and MonitoringPanelMode. UpdatePrivate
 * commits them on save or apply, and ResetPrivate restores them on cancel. The range limits used
 * for validation and the hint texts both come from the monitoring values in SystemSettings.
 */
using NorraTo.Wpf.Extensions;
using System.Windows;
using NorraTo.Wpf.ViewModels.Operator.OperatorMonitoring;

namespace NorraTo.Wpf.ViewModels.ConfigMatrix
{
    public class GeometryMonitoringVM : GeometryBaseVM
    {
        private string _alias;
        private MonitoringPanelModeValue _monitoringPanelMode;
        private string _aliasText;
        private bool _isExtended;

        /// <summary>
        /// The base constructor runs first, so counts and texts are set before the alias and mode.
        /// The edited and committed alias start equal, and the mode follows isExtended.
        /// </summary>
        public GeometryMonitoringVM(int rows, int columns, int items, string alias, bool isExtended) : base(rows, columns, items)
        {
            AliasText = alias;
            IsExtended = isExtended;
            Alias = alias;
            MonitoringPanelMode = IsExtended ? MonitoringPanelModeValue.Details : MonitoringPanelModeValue.Default;
        }

        public string Alias
        {
            get
            {
                return _alias;
            }
            set
            {
                this.SetProperty(ref this._alias, value, "Alias");
            }
        }

        public MonitoringPanelModeValue MonitoringPanelMode
        {
            get
            {
                return _monitoringPanelMode;
            }
            set
            {
                this.SetProperty(ref this._monitoringPanelMode, value, "MonitoringPanelMode");
            }
        }

        public string AliasText
        {
            get
            {
                return _aliasText;
            }
            set
            {
                this.SetProperty(ref this._aliasText, value, "AliasText");
            }
        }

        /// <summary>
        /// IsExtended and IsDefault share the single field _isExtended, each the negation of the
        /// other, so each setter also raises the other's notification. For example, setting
        /// IsDefault to true stores false and notifies both names.
        /// </summary>
        public bool IsExtended
        {
            get
            {
                return _isExtended;
            }
            set
            {
                this.SetProperty(ref this._isExtended, value, "IsExtended");
                OnPropertyChanged("IsDefault");
            }
        }

        public bool IsDefault
        {
            get
            {
                return !_isExtended;
            }
            set
            {
                this.SetProperty(ref this._isExtended, !value, "IsDefault");
                OnPropertyChanged("IsExtended");
            }
        }

        /// <summary>
        /// Reads the limits on every call, so a change in SystemSettings applies from the next save
        /// or apply.
        /// </summary>
        protected override bool ValidateGeometry(out int? colCount, out int? rowCount, out int? itemCount)
        {
            int maxColCount = SystemSettings.MaxColCountMonitoring;
            int maxRowCount = SystemSettings.MaxRowCountMonitoring;
            int maxItemCount = SystemSettings.MaxItemCountMonitoring;
            int minColCount = SystemSettings.MinColCountMonitoring;
            return ValidateGeometry(maxColCount, maxRowCount, maxItemCount, minColCount, out colCount, out rowCount, out itemCount);
        }

        /// <summary>
        /// Unlike the base version, this raises Changed when any count differed, so listeners also
        /// hear about updates made from outside the form.
        /// </summary>
        public override bool Update(int rows, int columns, int items)
        {
            bool isChanged = base.Update(rows, columns, items);

            if (CountItem != items)
            {
                CountItem = items;
                isChanged = true;
            }

            CountItemText = CountItem.ToString();

            if (isChanged)
            {
                OnChangedEvent();
            }

            return isChanged;
        }

        /// <summary>
        /// Maps IsExtended to Details or Default and copies AliasText into Alias. Returns true when
        /// either committed value moved, which makes SaveChanges raise Changed.
        /// </summary>
        protected override bool UpdatePrivate()
        {
            bool isChanged = false;

            if (IsExtended && MonitoringPanelMode != MonitoringPanelModeValue.Details)
            {
                MonitoringPanelMode = MonitoringPanelModeValue.Details;
                isChanged = true;
            }
            if (IsExtended == false && MonitoringPanelMode != MonitoringPanelModeValue.Default)
            {
                MonitoringPanelMode = MonitoringPanelModeValue.Default;
                isChanged = true;
            }

            if (Alias != AliasText)
            {
                Alias = AliasText;
                isChanged = true;
            }

            return isChanged;
        }

        /// <summary>
        /// Inverse of UpdatePrivate: the edited alias and extended flag are rebuilt from the
        /// committed values.
        /// </summary>
        protected override void ResetPrivate()
        {
            AliasText = Alias;
            IsExtended = MonitoringPanelMode == MonitoringPanelModeValue.Details;
        }

        /// <summary>
        /// Confirmation text for SaveChanges, warning that countDeleted items will be removed and
        /// communication modes switched off; countDeleted appears in it twice.
        /// </summary>
        protected override string GetTextMessageForConfirmDeleteItems(int countDeleted)
        {
            return $"Количество абонентов указано меньше, чем в настоящий момент. После сохранения изменений {countDeleted} абонентов будут удалены, все режимы связи будут выключены." +
                $" Вы действительно хотите удалить последние {countDeleted} абонентов ?";
        }

        /// <summary>
        /// The hints state the same bounds that ValidateGeometry enforces, with rows and items
        /// starting at 1.
        /// </summary>
        public override string InfoAboutCountColumnValue
        {
            get { return $"Количество столбцов должно быть от {SystemSettings.MinColCountMonitoring} до {SystemSettings.MaxColCountMonitoring}"; }
        }

        public override string InfoAboutCountRowValue
        {
            get { return $"Количество строк должно быть от 1 до {SystemSettings.MaxRowCountMonitoring}"; }
        }

        public override string InfoAboutCountItemValue
        {
            get { return $"Количество абонентов должно быть от 1 до {SystemSettings.MaxItemCountMonitoring}"; }
        }

        /// <summary>
        /// The copy takes the committed counts but the edited alias and extended flag, which become
        /// the copy's committed values. Unsaved count texts and event subscribers are not carried
        /// over.
        /// </summary>
        public override GeometryBaseVM Copy()
        {
            return new GeometryMonitoringVM(CountRow, CountColumn, CountItem, AliasText, IsExtended);
        }
    }
}
