/*
 * Contract for an item on a VirtualCanvas: its bounds, a visual it creates and disposes, and a
 * mouse-down handler.
 */
using System.Windows;
using System.Windows.Input;

namespace NorraTo.Wpf.Controls
{
    public interface IVirtualChild
    {
        Rect Bounds { get; }

        UIElement Visual { get; }

        UIElement CreateVisual(VirtualCanvas parent);

        void DisposeVisual();

        void Canvas_MouseDown(object sender, MouseButtonEventArgs e);

        bool NotSetCanvasLocation { get; }

    }
}
