/*
 * Extends MatrixItemVM with display properties for a details view, each recomputed on every read
 * from AbonentPlaceHolder. When no abonent is set, they fall back to placeholder text, an empty
 * string, null or OperatorToAbonentMode.None instead of touching Abonent. The overridden
 * GroupName, Name and Alias getters also substitute placeholder text for an empty backing field.
 * Their setters raise FullName and the matching Has flag after a changed value is stored.
 */
namespace NorraTo.Wpf.ViewModels.Operator
{
    using System.Collections.Generic;
    using System.Linq;

    using MediatR;

    using NorraTo.Domain.Models;

    public class MatrixItemDetailsVM : MatrixItemVM
    {
        public MatrixItemDetailsVM(IMediator mediatr, AbonentPlaceHolder abonentPlaceHolder)
            : base(mediatr, abonentPlaceHolder)
        {
        }

        /// <summary>
        /// False when no abonent is set, because OperatorMode then falls back to None.
        /// </summary>
        public bool HasOperatorMode => this.OperatorMode != OperatorToAbonentMode.None;

        public OperatorToAbonentMode OperatorMode => this.AbonentPlaceHolder.IsSetted
            ? this.AbonentPlaceHolder.Abonent.OperatorMode
            : OperatorToAbonentMode.None;

        /// <summary>
        /// Builds a comma-separated list of quoted labels, one per true flag, in tone, loop,
        /// loop-back order. For example, HasTone and HasLoopBack give two labels joined by ", ",
        /// and no true flags give an empty string.
        /// </summary>
        public string TestModeText
        {
            get
            {
                if (!this.AbonentPlaceHolder.IsSetted)
                {
                    return string.Empty;
                }

                var abonent = this.AbonentPlaceHolder.Abonent;

                var testModes = new List<string>();

                if (abonent.HasTone)
                {
                    testModes.Add("\"тон\"");
                }

                if (abonent.HasLoop)
                {
                    testModes.Add("\"петля\"");
                }

                if (abonent.HasLoopBack)
                {
                    testModes.Add("\"обратная петля\"");
                }

                return string.Join(", ", testModes);
            }
        }

        /// <summary>
        /// Tests the TestMode enum rather than the three flags that TestModeText reads.
        /// </summary>
        public bool HasTestMode =>
            this.AbonentPlaceHolder.IsSetted && this.AbonentPlaceHolder.Abonent.TestMode != AbonentTestMode.None;

        /// <summary>
        /// Reads the backing field directly, because the GroupName getter never returns an empty
        /// string.
        /// </summary>
        public bool HasGroup => !string.IsNullOrEmpty(this._groupName);

        public string ConnectionText => this.GetConnectionText();

        public string DeviceName
        {
            get
            {
                if (!this.AbonentPlaceHolder.IsSetted)
                {
                    return "Нет";
                }

                var device = this.AbonentPlaceHolder.Abonent.Device;

                // An empty or null Title falls back to the device Id.
                return !string.IsNullOrEmpty(device.Title) ? device.Title : device.Id;
            }
        }

        public int? Port => this.AbonentPlaceHolder.IsSetted ? this.AbonentPlaceHolder.Abonent.Port : (int?)null;

        public string Id => this.AbonentPlaceHolder.IsSetted ? this.AbonentPlaceHolder.Abonent.Id : "не указан";

        public override string GroupName
        {
            get => !string.IsNullOrEmpty(this._groupName) ? this._groupName : "Не указано";
            set
            {
                // The dependent notifications fire only when SetProperty reports that the value
                // actually changed.
                if (this.SetProperty(ref this._groupName, value))
                {
                    this.OnPropertyChanged(nameof(this.FullName));
                    this.OnPropertyChanged(nameof(this.HasGroup));
                }
            }
        }

        public override string Name
        {
            get => !string.IsNullOrEmpty(this._name) ? this._name : "Не указано";
            set
            {
                if (this.SetProperty(ref this._name, value))
                {
                    this.OnPropertyChanged(nameof(this.FullName));
                    this.OnPropertyChanged(nameof(this.HasName));
                }
            }
        }

        public override string Alias
        {
            get => !string.IsNullOrEmpty(this._alias) ? this._alias : "Не указано";
            set
            {
                if (this.SetProperty(ref this._alias, value))
                {
                    this.OnPropertyChanged(nameof(this.HasAlias));
                    this.OnPropertyChanged(nameof(this.FullName));
                }
            }
        }

        public string Comment
        {
            get
            {
                // A missing abonent and an empty comment both end up as the same placeholder text
                // on the next line.
                var comment = !this.AbonentPlaceHolder.IsSetted ? string.Empty : this.AbonentPlaceHolder.Abonent.Comment;
                return !string.IsNullOrEmpty(comment) ? comment : "Не указано";
            }
        }
    }
}
