/*
 * Whenever the OperatorMatrixVM raises RecreateGroupList, the VirtualCanvas named Graph gets one
 * OperatorGroupShape per group and the matrix is centred horizontally again. The handler follows
 * DataContext changes, and a size change of the control also recentres.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using NorraTo.Wpf.ViewModels;
using NorraTo.Wpf.Views.MatrixWidget;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// Матрица оператора: группы кнопок абонентов (OperatorGroupShape) на виртуальном холсте
    /// </summary>
    public partial class OperatorMatrixControl : UserControl
    {
        public OperatorMatrixControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when the DataContext is not an OperatorMatrixVM.
        /// </summary>
        private OperatorMatrixVM ViewModel => DataContext as OperatorMatrixVM;

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is OperatorMatrixVM oldVM)
            {
                oldVM.RecreateGroupList -= RecreateGroupList;
            }

            if (e.NewValue is OperatorMatrixVM newVM)
            {
                newVM.RecreateGroupList += RecreateGroupList;
            }
        }

        private void RecreateGroupList()
        {
            // Assigning a new collection makes the canvas drop all old visuals and recompute its
            // extent before the next measure.
            Graph.VirtualChildren = new ObservableCollection<IVirtualChild>(
                ViewModel.Groups.Select(group => new OperatorGroupShape(group, Graph)));
            Graph.InvalidateScrollInfo();
            SetMatrixMargin();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetMatrixMargin();
        }

        /// <summary>
        /// Выравнивает матрицу по центру
        /// </summary>
        public void SetMatrixMargin()
        {
            var vm = ViewModel;
            if (vm == null)
            {
                return;
            }

            // The free horizontal space is split in half: ActualWidth 1000 and matrix width 600
            // give a left margin of 200; a matrix wider than the control gets 0, and the int cast
            // truncates 200.5 to 200.
            var left = Math.Max(0, (ActualWidth - vm.Width) / 2);
            vm.Margin = $"{(int)left},0,0,0";
        }
    }
}
