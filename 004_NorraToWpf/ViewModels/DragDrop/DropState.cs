namespace NorraTo.Wpf.ViewModels.DragDrop
{
    /// <summary>
    /// Перечисление для подсветки зоны вставки элемента.
    /// </summary>
    public enum DropState
    {
        /// <summary>
        /// CanDrop is 0, so the default state reads as CanDrop.
        /// </summary>
        CanDrop,
        CannotDrop
    }
}
