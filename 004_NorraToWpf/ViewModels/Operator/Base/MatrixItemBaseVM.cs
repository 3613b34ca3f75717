/*
 * View model for one cell of the matrix, showing the abonent held by an AbonentPlaceHolder, or
 * blanks when the placeholder is empty. Display values (name, alias, group name, group color) are
 * read from the placeholder in the constructor or in Replace. Layout values (width, height, font
 * size, first and last position in the group) feed derived properties such as WidthMargin,
 * WidthItemText and IconSize. Setters notify the derived properties that depend on them, and
 * UpdateData copies another instance's state into this one so an existing view model can be
 * reused.
 */
namespace NorraTo.Wpf.ViewModels.Operator.Base
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Domain.Models;
    using Extensions;

    public class MatrixItemBaseVM : ViewModelBase
    {
        
        /// <summary>
        /// Set by the constructor, Replace and UpdateData. The display values are derived from it
        /// at those points and are not re-read later.
        /// </summary>
        public AbonentPlaceHolder AbonentPlaceHolder { get; protected set; }


        /// <summary>
        /// Position flags within the group; changing either one re-notifies WidthMargin, which
        /// drops the margin on that side.
        /// </summary>
        public bool _firstInGroup;
        public bool FirstInGroup
        {
            get
            {
                return _firstInGroup;
            }
            set
            {
                if (this.SetProperty(ref this._firstInGroup, value, "FirstInGroup"))
                {
                    OnPropertyChanged("WidthMargin");
                }
            }
        }
        public bool _lastInGroup;
        public bool LastInGroup
        {
            get
            {
                return _lastInGroup;
            }
            set
            {
                if (this.SetProperty(ref this._lastInGroup, value, "LastInGroup"))
                {
                    OnPropertyChanged("WidthMargin");
                }
            }
        }
        private bool _mouseOvered;
        public bool MouseOvered
        {
            get
            {
                return _mouseOvered;
            }
            set
            {
                this.SetProperty(ref this._mouseOvered, value, "MouseOvered");
            }
        }
        protected string _name;
        public virtual string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Name and Alias notify FullName, HasName and HasAlias only when the value
                // actually changed.
                if (this.SetProperty(ref this._name, value, "Name"))
                {
                    OnPropertyChanged("FullName");
                    OnPropertyChanged("HasName");
                }
            }
        }
        protected string _alias;
        public virtual string Alias
        {
            get
            {
                return _alias;
            }
            set
            {
                if (this.SetProperty(ref this._alias, value, "Alias"))
                {
                    this.OnPropertyChanged("HasAlias");
                    this.OnPropertyChanged("FullName");
                }
            }
        }
        protected string _groupName;
        public virtual string GroupName
        {
            get
            {
                return _groupName;
            }
            set
            {
                // GroupName notifies FullName even when the value did not change.
                this.SetProperty(ref this._groupName, value, "GroupName");
                this.OnPropertyChanged("FullName");
            }
        }
        protected int _widthItem;
        public int WidthItem
        {
            get
            {
                return _widthItem;
            }
            set
            {
                if (this.SetProperty(ref this._widthItem, value, "WidthItem"))
                {
                    this.OnPropertyChanged("WidthItemText");
                }
            }
        }
        /// <summary>
        /// Usable text width is WidthItem minus the first and third entries of
        /// MatrixItemBorderNameTextMargin. For example, WidthItem 100 with entries 5 and 5 gives
        /// 90. This value is re-notified only when WidthItem changes.
        /// </summary>
        public int WidthItemText
        {
            get
            {
                return _widthItem - (MatrixItemSorter.MatrixItemBorderNameTextMargin[0] + MatrixItemSorter.MatrixItemBorderNameTextMargin[2]);
            }
        }
        protected string _borderTextMargin;
        public string BorderTextMargin
        {
            get
            {
                return _borderTextMargin;
            }
            set
            {
                this.SetProperty(ref this._borderTextMargin, value, "BorderTextMargin");
            }
        }

        protected int _heightItem;
        public int HeightItem
        {
            get
            {
                return _heightItem;
            }
            set
            {
                this.SetProperty(ref this._heightItem, value, "HeightItem");
            }
        }

        /// <summary>
        /// Returns the margin as a comma string. Index 0 is zeroed for the first item, index 2 for
        /// the last, and both for an item that is first and last.
        /// </summary>
        public string WidthMargin
        {
            get
            {
                if (!FirstInGroup && !LastInGroup)
                {
                    return string.Join(",", MatrixItemSorter.WidthMatrixItemMargin);
                }
                int[] arrWidthDown;
                arrWidthDown = new int[MatrixItemSorter.WidthMatrixItemMargin.Length];
                // Works on a copy so the shared MatrixItemSorter array is not modified. For
                // example, margin 3,1,3,1 with FirstInGroup gives "0,1,3,1".
                Array.Copy(MatrixItemSorter.WidthMatrixItemMargin, arrWidthDown, arrWidthDown.Length);
                if (FirstInGroup)
                {
                    arrWidthDown[0] = 0;
                }
                if (LastInGroup)
                {
                    arrWidthDown[2] = 0;
                }
                return string.Join(",",arrWidthDown);
            }
        }

        /// <summary>
        /// Starts at the MatrixItemSorter default. IconSize reads this field directly rather than
        /// the virtual FontSize.
        /// </summary>
        protected int _fontSize = MatrixItemSorter.FontSizeMatrixItem;
        public virtual int FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                if (this.SetProperty(ref this._fontSize, value, "FontSize"))
                {
                    OnPropertyChanged("IconSize");
                }
            }
        }

        /// <summary>
        /// Always 5 above the stored font size, so 12 gives 17; the FontSize setter re-notifies it.
        /// </summary>
        public int IconSize
        {
            get
            {
                return _fontSize + 5;
            }
        }

        protected SolidColorBrush _color;
        /// <summary>
        /// Цвет группы
        /// </summary>
        public SolidColorBrush GroupColor
        {
            get
            {
                return _color;
            }
            set
            {
                this.SetProperty(ref this._color, value, "GroupColor");
            }
        }
        /// <summary>
        /// Есть ли имя у элемента
        /// </summary>
        public bool HasName
        {
            get
            {
                return !String.IsNullOrEmpty(Name);
            }
        }
        /// <summary>
        /// Есть ли альтернативнаое имя у элемента
        /// </summary>
        public bool HasAlias
        {
            get
            {
                return !String.IsNullOrEmpty(Alias);
            }
        }
        /// <summary>
        /// Получить полное имя элемента
        /// </summary>
        public string FullName
        {
            // Group name on its own line, then the name with a trailing space, then the alias on a
            // new line if present. For example, group A, name B and alias C give "A\nB \nC"; with
            // no group or alias the result is just "B ".
            get
            {
                String FullName = "";
                if (!String.IsNullOrEmpty(GroupName))
                    FullName = FullName + GroupName + "\n";
                FullName = FullName + Name + " ";
                if (!String.IsNullOrEmpty(Alias))
                    FullName = FullName + "\n" + Alias;
                return FullName;
            }
        }
        /// <summary>
        /// One-line variant without the alias: group A and name B give "A: B ".
        /// </summary>
        public virtual string ShortName
        {
            get
            {
                String FullName = "";
                if (!String.IsNullOrEmpty(GroupName))
                    FullName = FullName + GroupName + ": ";
                FullName = FullName + Name + " ";
                return FullName;
            }
        }
        /// <summary>
        /// Изменять своё местоположение могут только абоненты
        /// </summary>
        protected bool _canControlBoardEdit = true;
        public bool CanControlBoardEdit
        {
            get
            {
                return _canControlBoardEdit;
            }
            set
            {
                this.SetProperty(ref this._canControlBoardEdit, value, "CanControlBoardEdit");
            }
        }
        public MatrixItemBaseVM()
        {
            Name = "";
            GroupName = "";
            GroupColor = Brushes.White;
            Alias = "";
        }
        /// <summary>
        /// Name falls back to the abonent's Id when Title is null or empty. Group name and color
        /// fall back to empty and white when the abonent has no group. A placeholder without an
        /// abonent gives the same blanks as the default constructor.
        /// </summary>
        public MatrixItemBaseVM(AbonentPlaceHolder abonentPlaceHolder, Int32 index = 0, Int32 indexGroup = 0)
        {
            AbonentPlaceHolder = abonentPlaceHolder;
            if (abonentPlaceHolder.Abonent != null)
            {
                Name = string.IsNullOrEmpty(abonentPlaceHolder.Abonent.Title) ? abonentPlaceHolder.Abonent.Id : abonentPlaceHolder.Abonent.Title;
                GroupName = abonentPlaceHolder.Abonent.Group != null ? abonentPlaceHolder.Abonent.Group.Name : "";
                // The group's Color is turned into a brush through the ToHexColor and ToBrush
                // extensions.
                GroupColor = abonentPlaceHolder.Abonent.Group != null ? abonentPlaceHolder.Abonent.Group.Color.ToHexColor().ToBrush() : Brushes.White;
                Alias = abonentPlaceHolder.Abonent.Alias;
            }
            else
            {
                Name = "";
                GroupName = "";
                GroupColor = Brushes.White;
                Alias = "";
            }
        }
        /// <summary>
        /// Rebinds to another placeholder using the same mapping as the constructor, then always
        /// raises IsSetted so bindings on that name refresh.
        /// </summary>
        public virtual void Replace(AbonentPlaceHolder abonentPlaceHolder)
        {
            AbonentPlaceHolder = abonentPlaceHolder;

            if (abonentPlaceHolder.Abonent == null)
            {
                Name = "";
                GroupName = "";
                GroupColor = Brushes.White;
                Alias = "";
            }
            else
            {
                this.Name = String.IsNullOrEmpty(abonentPlaceHolder.Abonent.Title) ? abonentPlaceHolder.Abonent.Id : abonentPlaceHolder.Abonent.Title;
                this.GroupName = abonentPlaceHolder.Abonent.Group != null ? abonentPlaceHolder.Abonent.Group.Name : "";
                this.GroupColor = abonentPlaceHolder.Abonent.Group != null ? abonentPlaceHolder.Abonent.Group.Color.ToHexColor().ToBrush() : Brushes.White;
                this.Alias = abonentPlaceHolder.Abonent.Alias;
            }

            this.OnPropertyChanged("IsSetted");
        }
        /// <summary>
        /// Отвязка от событий
        /// </summary>
        public virtual void UnbindEvents()
        {
        }
        /// <summary>
        /// Copies another item's state into this one. The four display values are copied only when
        /// they differ, and the layout values every time. IsSetted is raised only when the
        /// placeholders compare unequal. MouseOvered, BorderTextMargin and CanControlBoardEdit are
        /// not copied.
        /// </summary>
        public void UpdateData(MatrixItemBaseVM data)
        {
            if (this.Name != data.Name)
                this.Name = data.Name;
            if (this.GroupColor != data.GroupColor)
                this.GroupColor = data.GroupColor;
            if (this.Alias != data.Alias)
                this.Alias = data.Alias;
            if (this.GroupName != data.GroupName)
                this.GroupName = data.GroupName;
            // Assigning the layout values through their setters keeps the WidthMargin,
            // WidthItemText and IconSize notifications in step.
            this.FirstInGroup = data.FirstInGroup;
            this.LastInGroup = data.LastInGroup;
            this.WidthItem = data.WidthItem;
            this.HeightItem = data.HeightItem;
            this.FontSize = data.FontSize;
        
            if (this.AbonentPlaceHolder != data.AbonentPlaceHolder)
            {
                this.OnPropertyChanged("IsSetted");
            }
            this.AbonentPlaceHolder = data.AbonentPlaceHolder;

        }
    }
}
