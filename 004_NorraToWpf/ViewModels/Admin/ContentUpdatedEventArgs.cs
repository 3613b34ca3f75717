using System.Collections.Generic;

namespace NorraTo.Wpf.ViewModels.Admin
{
    /// <summary>
    /// Аргументы обновления части ячеек матрицы администратора.
    /// </summary>
    public class ContentUpdatedEventArgs
    {
        public List<ContentItem> UpdatedItems { get; }

        public ContentUpdatedEventArgs(List<ContentItem> updatedItems)
        {
            // The list is stored as passed, so later changes to it by the caller are seen by
            // handlers.
            UpdatedItems = updatedItems;
        }
    }
}
