using System.Windows.Controls;

namespace NorraTo.Wpf.ViewModels.DragDrop
{
    /// <summary>
    /// Базовый класс образа переносимого элемента.
    /// </summary>
    public class DragDropPreviewBase : UserControl
    {
    }
}
