namespace NorraTo.Wpf.ViewModels
{
    /// <summary>
    /// Base for one slot on a monitoring panel.
    /// </summary>
    public abstract class MonitoringItemBaseVM : ViewModelBase
    {
        public abstract bool IsEmpty();

        public abstract bool IsEqualDomainObject(object obj);

        /// <summary>
        /// Действия перед удалением объекта
        /// </summary>
        public abstract void Remove();

        /// <summary>
        /// Индикатор того что элемент выбран из NavigatorView
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        private bool _isSelected;
    }
}
