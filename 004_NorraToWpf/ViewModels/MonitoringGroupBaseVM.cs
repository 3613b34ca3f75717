/*
 * Base view model for a panel group, keeping its display size and an emptiness flag, each raising
 * change notifications through ViewModelBase.SetProperty.
 */
namespace NorraTo.Wpf.ViewModels
{
    public abstract class MonitoringGroupBaseVM : ViewModelBase
    {
        public double Height
        {
            get => height;
            set
            {
                if (SetProperty(ref height, value))
                {
                    OnPropertyChanged(nameof(Height));
                }
            }
        }

        private double height;

        public double Width
        {
            get => width; 
            set
            {
                if (SetProperty(ref width, value))
                {
                    OnPropertyChanged(nameof(Width));
                }
            }
        }

        private double width;

        /// <summary>
        /// Данная группа является пустой
        /// </summary>
        public bool IsEmpty
        {
            get => _isEmpty;
            set => SetProperty(ref _isEmpty, value);
        }

        /// <summary>
        /// Starts true, so a new group counts as empty until something clears it; the append
        /// command only splits off a new group for an item when this is false.
        /// </summary>
        private bool _isEmpty = true;
    }
}
