/*
 * Generic view model for a group of matrix items of type T. It holds the group's name, color,
 * domain Group and an observable item collection, together with layout values such as offsets,
 * width, height, font size and whether the group opens a row. Title height, title padding and
 * margin start from MatrixItemSorter, with padding and margin stored as comma-joined strings.
 * Every property setter except Group's raises change notification, and derived classes can
 * override Items, AddItem, RemoveItem and the event binding hooks.
 */
namespace NorraTo.Wpf.ViewModels.Operator.Base
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using Domain.Models;
    using Extensions;

    public class GroupBaseVM<T> : ViewModelBase where T : MatrixItemBaseVM
    {
        protected int _offsetHorizontal = 0;
        protected int _offsetVertical = 0;
        /// <summary>
        /// Writes to these public fields bypass change notification; only the properties raise it.
        /// </summary>
        public bool _firstInRow;
        public int _width;
        public SolidColorBrush _color;
        public string _name;
        /// <summary>
        /// Domain group this view model represents. Only the constructor that takes it or a derived
        /// class sets it, and setting it raises no notification.
        /// </summary>
        public Group Group { get; protected set; }
        public int OffsetHorizontal
        {
            get
            {
                return _offsetHorizontal;
            }
            set
            {
                this.SetProperty(ref this._offsetHorizontal, value, "OffsetHorizontal");
            }
        }
        public int OffsetVertical
        {
            get
            {
                return _offsetVertical;
            }
            set
            {
                this.SetProperty(ref this._offsetVertical, value, "OffsetVertical");
            }
        }
        public bool FirstInRow
        {
            get
            {
                return _firstInRow;
            }
            set
            {
                this.SetProperty(ref this._firstInRow, value, "FirstInRow");
            }
        }

        /// <summary>
        /// Default taken from MatrixItemSorter when the instance is created.
        /// </summary>
        protected int _heightGroupTitleText = MatrixItemSorter.HeightGroupTitleText;
        public int HeightGroupTitleText
        {
            get
            {
                return _heightGroupTitleText;
            }
            set
            {
                this.SetProperty(ref this._heightGroupTitleText, value, "HeightGroupTitleText");
            }
        }
        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                this.SetProperty(ref this._width, value, "Width");
            }
        }


        /// <summary>
        /// Padding and margin are joined into comma-separated strings once per instance, so later
        /// changes to the MatrixItemSorter arrays do not reach existing groups.
        /// </summary>
        protected string _titlePadding = string.Join(",", MatrixItemSorter.HeightGroupTitlePadding);
        public string TitlePadding
        {
            get
            {
                return _titlePadding;
            }
            set
            {
                this.SetProperty(ref this._titlePadding, value, "TitlePadding");
            }
        }

        protected string _margin = string.Join(",", MatrixItemSorter.WidthMatrixGroupMargin);
        public string Margin
        {
            get
            {
                return _margin;
            }
            set
            {
                this.SetProperty(ref this._margin, value, "Margin");
            }
        }

        public SolidColorBrush Color
        {
            get
            {
                return _color;
            }
            set
            {
                this.SetProperty(ref this._color, value, "Color");
            }
        }

        /// <summary>
        /// Название группы
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // UpperName and HasName are notified only when SetProperty reports that the name
                // changed.
                if (this.SetProperty(ref this._name, value, "Name"))
                {
                    this.OnPropertyChanged("UpperName");
                    this.OnPropertyChanged("HasName");
                }
            }
        }

        /// <summary>
        /// Есть ли имя у группы
        /// </summary>
        public bool HasName
        {
            get
            {
                return !string.IsNullOrEmpty(this.Name);
            }
        }

        /// <summary>
        /// Название группы в верхнем регистре
        /// </summary>
        public string UpperName
        {
            get
            {
                // A null or empty name yields an empty string rather than null; ToUpper uses the
                // current culture.
                if (!string.IsNullOrEmpty(this._name))
                {
                    return this._name.ToUpper();
                }
                return "";
            }
        }

        protected ObservableCollection<T> _items = new ObservableCollection<T>();
        public virtual ObservableCollection<T> Items
        {
            get
            {
                return this._items;
            }
            // Replaces the collection reference and always notifies, even when the same instance
            // is assigned again.
            set
            {
                this._items = value;
                OnPropertyChanged("Items");
            }
        }
        // Методы для работы с коллекцей элементов
        public virtual void AddItem(T item)
        {
            // Goes through the virtual Items getter, so an override of Items decides which
            // collection receives the item.
            this.Items.Add(item);
        }
        /// <summary>
        /// Removes the first equal item; an item that is not present leaves the collection
        /// unchanged.
        /// </summary>
        public virtual void RemoveItem(T item)
        {
            this.Items.Remove(item);
        }
        public GroupBaseVM()
        {
            // Assigns a fresh empty collection through the setter, which also raises an Items
            // notification.
            this.Items = new ObservableCollection<T>();

        }
        /// <summary>
        /// The given collection is kept by reference, so the caller's later changes to it show up
        /// in this group.
        /// </summary>
        public GroupBaseVM(SolidColorBrush color, string name, Group group, ObservableCollection<T> items)
        {
            this.Color = color;
            this.Name = name;
            this.Items = items;
            this.Group = group;

        }
        /// <summary>
        /// Привязка событий, если группа по какой-либо причине была отвязана
        /// </summary>
        public virtual void BindEvents()
        {
        }

        /// <summary>
        /// Отвязка событий для работы сборщика мусора
        /// </summary>
        public virtual void UnbindEvents()
        {
        }
        /// <summary>
        /// FontSize and Height have no default and stay 0 until set.
        /// </summary>
        public int _fontSize;
        public int FontSize
        {
            get
            {
                return _fontSize;
            }
            set
            {
                this.SetProperty(ref this._fontSize, value, "FontSize");
            }
        }
        public int _height;
        public int Height
        {
            get
            {
                return _height;
            }
            set
            {
                this.SetProperty(ref this._height, value, "Height");
            }
        }
    }
}
