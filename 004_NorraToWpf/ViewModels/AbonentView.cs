/*
 * One row for an abonent list: the abonent, an order number, and selection and master-selection
 * flags that start cleared. The copy constructor duplicates all four values.
 */
using NorraTo.Domain.Models;

namespace NorraTo.Wpf.ViewModels
{
    public class AbonentView
    {
        public AbonentView(Abonent abonent, int orderNumber)
        {
            Selected = false;
            MasterSelected = false;
            Abonent = abonent;
            OrderNumber = orderNumber;
        }

        /// <summary>
        /// Копия строки: замена строки в списке обновляет её отображение
        /// </summary>
        public AbonentView(AbonentView view)
        {
            Selected = view.Selected;
            MasterSelected = view.MasterSelected;
            Abonent = view.Abonent;
            OrderNumber = view.OrderNumber;
        }

        public bool Selected { get; set; }

        public bool MasterSelected { get; set; }

        public Abonent Abonent { get; private set; }

        public int OrderNumber { get; set; }
    }
}
