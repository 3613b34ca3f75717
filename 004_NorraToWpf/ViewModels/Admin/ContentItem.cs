namespace NorraTo.Wpf.ViewModels.Admin
{
    /// <summary>
    /// Ячейка матрицы администратора на пересечении строки (VerticalHeaderItem) и столбца (HorizontalHeaderItem).
    /// Индексы - позиции заголовков в MatrixVM.VerticalHeader / HorizontalHeader.
    /// </summary>
    public class ContentItem
    {
        public HeaderItem VerticalHeaderItem { get; set; }

        public HeaderItem HorizontalHeaderItem { get; set; }

        public int IndexVertical { get; set; }

        public int IndexHorizontal { get; set; }

        /// <summary>
        /// Строка и столбец относятся к одному абоненту.
        /// </summary>
        public bool IsSame { get; set; }

        /// <summary>
        /// Хотя бы один из заголовков - устройство.
        /// </summary>
        public bool IsDevice { get; set; }

        /// <summary>
        /// Выбраны и строка, и столбец.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Выбрана строка или столбец.
        /// </summary>
        public bool IsHighlighted { get; set; }

        /// <summary>
        /// Set by AdminMatrixContentUpdater and always false when IsSame is true.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// True only if IsConnected is true and the row is an abonent whose communication is
        /// blocked.
        /// </summary>
        public bool IsBlocked { get; set; }
    }
}
