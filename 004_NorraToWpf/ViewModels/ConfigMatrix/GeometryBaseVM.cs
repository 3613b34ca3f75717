/*
 * Base view model for editing a grid geometry of rows, columns and item count. It keeps the
 * committed integer values apart from the text values the user edits. The Save and Apply commands
 * parse and range-check the texts through the abstract ValidateGeometry overload, ask for
 * confirmation when the item count shrinks, commit the numbers plus any subclass state from
 * UpdatePrivate, and then raise the lifecycle events. Cancel copies the committed numbers back
 * into the texts. Derived classes supply the limits, the confirmation text and Copy, and can
 * extend commit and reset through UpdatePrivate and ResetPrivate. Validation failures are reported
 * per field through the three error events instead of being thrown.
 */
using NorraTo.Wpf.Extensions;
using System.Windows;
using System.Windows.Input;

namespace NorraTo.Wpf.ViewModels.ConfigMatrix
{
    public abstract class GeometryBaseVM : ViewModelBase
    {
        /// <summary>
        /// Committed counts and their matching edited texts. Validation parses the texts; the
        /// integers change only through save, apply or Update.
        /// </summary>
        private int _countRow;
        private string _countRowText;
        private int _countColumn;
        private string _countColumnText;
        private int _countItem;
        private string _countItemText;

        /// <summary>
        /// Raised after a successful save, before Changed, and at the end of every cancel.
        /// </summary>
        public delegate void OnFinishedDelegate();
        public event OnFinishedDelegate OnFinished;

        /// <summary>
        /// Apply raises OnApplyStarted, then Changed if anything changed, then OnApplyFinished;
        /// Save raises neither of these two.
        /// </summary>
        public delegate void OnApplyStartedDelegate();
        public event OnApplyStartedDelegate OnApplyStarted;

        public delegate void OnApplyFinishedDelegate();
        public event OnApplyFinishedDelegate OnApplyFinished;

        public delegate void OnRowsErrorDelegate(string errorMessage);
        public event OnRowsErrorDelegate OnRowsError;
        /// <summary>
        /// Raises OnRowsError only when a handler is attached; the column and item helpers below
        /// follow the same pattern.
        /// </summary>
        protected void OnRowsErrorEvent(string errorMessage)
        {
            if (OnRowsError != null)
            {
                OnRowsError(errorMessage);
            }
        }

        public delegate void OnColumnsErrorDelegate(string errorMessage);
        public event OnColumnsErrorDelegate OnColumnsError;
        protected void OnColumnsErrorEvent(string errorMessage)
        {
            if (OnColumnsError != null)
            {
                OnColumnsError(errorMessage);
            }
        }

        public delegate void OnItemCountErrorDelegate(string errorMessage);
        public event OnItemCountErrorDelegate OnItemCountError;
        protected void OnItemCountErrorEvent(string errorMessage)
        {
            if (OnItemCountError != null)
            {
                OnItemCountError(errorMessage);
            }
        }

        public delegate void ChangedDelegate();
        public event ChangedDelegate Changed;
        /// <summary>
        /// Lets derived classes raise Changed, as GeometryMonitoringVM.Update does after an update
        /// from outside the form.
        /// </summary>
        protected void OnChangedEvent()
        {
            if (Changed != null)
            {
                Changed();
            }
        }

        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand ApplyCommand { get; set; }

        public GeometryBaseVM(int rows, int columns, int items)
        {
            CountRow = rows;
            CountColumn = columns;
            CountItem = items;

            // The texts start equal to the committed values, so saving an untouched form commits
            // no changes.
            CountColumnText = CountColumn.ToString();
            CountRowText = CountRow.ToString();
            CountItemText = CountItem.ToString();

            // Save and Apply share SaveChanges and differ only in which events they raise; Cancel
            // discards the edits.
            SaveCommand = new DelegateCommand((_) => { SaveChanges(); });
            ApplyCommand = new DelegateCommand((_) => { SaveChanges(false); });
            CancelCommand = new DelegateCommand((_) => { ResetChanges(); });
        }

        /// <summary>
        /// Commits the edited texts only if validation passes and all three values parsed.
        /// Otherwise nothing is committed, and the error events raised during validation describe
        /// why.
        /// </summary>
        private void SaveChanges(bool isFinished = true)
        {
            int? colCount, rowCount, itemCount;

            if (ValidateGeometry(out colCount, out rowCount, out itemCount) && colCount.HasValue && rowCount.HasValue && itemCount.HasValue)
            {
                // A smaller item count asks the user first. For example, CountItem 10 with text
                // "7" gives countDeleted 3 for the message. Answering No leaves every committed
                // value unchanged and raises no event.
                if (itemCount.Value < CountItem)
                {
                    int countDeleted = CountItem - itemCount.Value;

                    if (MessageBox.Show(GetTextMessageForConfirmDeleteItems(countDeleted), SystemSettings.AppName, MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    {
                        return;
                    }
                }

                bool isChanged = false;

                if (CountColumn != colCount.Value)
                {
                    CountColumn = colCount.Value;
                    isChanged = true;
                }

                if (CountRow != rowCount.Value)
                {
                    CountRow = rowCount.Value;
                    isChanged = true;
                }

                if (CountItem != itemCount.Value)
                {
                    CountItem = itemCount.Value;
                    isChanged = true;
                }

                // Subclass state is committed after the counts, and a true result from it also
                // counts as a change.
                if (UpdatePrivate())
                {
                    isChanged = true;
                }

                // On save, OnFinished fires before Changed, so its handlers already see the new
                // counts but run before any Changed listener.
                if (isFinished)
                {
                    OnFinished?.Invoke();
                }
                else
                {
                    OnApplyStarted?.Invoke();
                }

                if (isChanged)
                {
                    Changed?.Invoke();
                }

                if (!isFinished)
                {
                    OnApplyFinished?.Invoke();
                }
            }
        }

        /// <summary>
        /// Sets the committed values from outside and resyncs all three texts, discarding any
        /// unsaved edits. Returns true if any count differed, but raises no event itself.
        /// </summary>
        public virtual bool Update(int rows, int columns, int items)
        {
            bool isChanged = false;

            if (CountRow != rows)
            {
                CountRow = rows;
                isChanged = true;
            }

            if (CountColumn != columns)
            {
                CountColumn = columns;
                isChanged = true;
            }

            if (CountItem != items)
            {
                CountItem = items;
                isChanged = true;
            }

            CountColumnText = CountColumn.ToString();
            CountRowText = CountRow.ToString();
            CountItemText = CountItem.ToString();

            return isChanged;
        }

        /// <summary>
        /// Hook for derived classes to commit their own edited fields during SaveChanges; it
        /// returns whether anything changed.
        /// </summary>
        protected virtual bool UpdatePrivate()
        {
            return false;
        }

        /// <summary>
        /// Hook for derived classes to restore their edited fields from the committed ones during
        /// ResetChanges.
        /// </summary>
        protected virtual void ResetPrivate()
        {
        }

        /// <summary>
        /// Cancel path: the texts revert to the committed values, the subclass resets, and
        /// OnFinished is raised as for a save, but Changed never is.
        /// </summary>
        protected void ResetChanges()
        {
            CountRowText = CountRow.ToString();
            CountColumnText = CountColumn.ToString();
            CountItemText = CountItem.ToString();

            ResetPrivate();
            OnFinished?.Invoke();
        }

        /// <summary>
        /// Checks each text on its own, so one call can raise errors for all three fields. Columns
        /// must lie in minColCount..maxColCount, and rows and items in 1..max, all bounds
        /// inclusive. An out value is null only when its text does not parse. An out-of-range
        /// number is still returned; for example, row text "0" yields rowCount 0 and a false
        /// result.
        /// </summary>
        protected bool ValidateGeometry(int maxColCount, int maxRowCount, int maxItemCount, int minColCount, out int? colCount, out int? rowCount, out int? itemCount)
        {
            bool isSuccess = true;
            int temp;

            if (!int.TryParse(CountColumnText, out temp))
            {
                OnColumnsErrorEvent("Некорректное значение");
                isSuccess = false;
                colCount = null;
            }
            else
            {
                colCount = temp;

                if (colCount > maxColCount || colCount < minColCount)
                {
                    OnColumnsErrorEvent($"Число столбцов должно быть от {minColCount} до {maxColCount}");
                    isSuccess = false;
                }
            }

            if (!int.TryParse(CountRowText, out temp))
            {
                OnRowsErrorEvent("Некорректное значение");
                isSuccess = false;
                rowCount = null;
            }
            else
            {
                rowCount = temp;

                if (rowCount > maxRowCount || rowCount <= 0)
                {
                    OnRowsErrorEvent($"Число строк должно быть от 1 до {maxRowCount}");
                    isSuccess = false;
                }
            }

            if (!int.TryParse(CountItemText, out temp))
            {
                OnItemCountErrorEvent("Некорректное значение");
                isSuccess = false;
                itemCount = null;
            }
            else
            {
                itemCount = temp;

                if (itemCount > maxItemCount || itemCount <= 0)
                {
                    OnItemCountErrorEvent($"Число абонентов должно быть от 1 до {maxItemCount}");
                    isSuccess = false;
                }
            }

            return isSuccess;
        }

        public abstract GeometryBaseVM Copy();
        /// <summary>
        /// Derived classes supply the limits through this parameterless overload and the text shown
        /// before items are deleted.
        /// </summary>
        protected abstract bool ValidateGeometry(out int? colCount, out int? rowCount, out int? itemCount);

        protected abstract string GetTextMessageForConfirmDeleteItems(int countDeleted);

        /// <summary>
        /// Each property setter passes its own name to SetProperty for change notification.
        /// </summary>
        public int CountRow
        {
            get
            {
                return _countRow;
            }
            set
            {
                this.SetProperty(ref this._countRow, value, "CountRow");
            }
        }

        public string CountRowText
        {
            get
            {
                return _countRowText;
            }
            set
            {
                this.SetProperty(ref this._countRowText, value, "CountRowText");
            }
        }

        public int CountColumn
        {
            get
            {
                return _countColumn;
            }
            set
            {
                this.SetProperty(ref this._countColumn, value, "CountColumn");
            }
        }

        public string CountColumnText
        {
            get
            {
                return _countColumnText;
            }
            set
            {
                this.SetProperty(ref this._countColumnText, value, "CountColumnText");
            }
        }

        public int CountItem
        {
            get
            {
                return _countItem;
            }
            set
            {
                this.SetProperty(ref this._countItem, value, "CountItem");
            }
        }

        public string CountItemText
        {
            get
            {
                return _countItemText;
            }
            set
            {
                this.SetProperty(ref this._countItemText, value, "CountItemText");
            }
        }

        /// <summary>
        /// Hint texts for the three fields; they stay empty unless a derived class overrides them.
        /// </summary>
        public virtual string InfoAboutCountItemValue
        {
            get { return ""; }
        }

        public virtual string InfoAboutCountColumnValue
        {
            get { return ""; }
        }

        public virtual string InfoAboutCountRowValue
        {
            get { return ""; }
        }
    }
}
