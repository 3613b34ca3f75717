// Stand-in for the ColorPicker control of ColorPickerLib, which no package registry serves.
// It has only what NorraTo's GroupPropertyWindow uses: SelectedColor, IsOpen, the toggle part
// PART_ColorPickerToggleButton (with an inner ToggleButton "ToggleButtonChrome") and a plain palette.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace ColorPickerLib.Controls
{
    public class ColorPicker : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(ColorPicker),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        private static readonly Color[] Palette =
        {
            Colors.White, Colors.Silver, Colors.Gray, Colors.Black,
            Colors.Red, Colors.Orange, Colors.Yellow, Colors.Lime,
            Colors.Green, Colors.Cyan, Colors.Blue, Colors.Navy,
            Colors.Magenta, Colors.Purple, Colors.Brown, Colors.Pink
        };

        public ColorPicker()
        {
            Template = CreateTemplate();
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(PaletteButton_Click));
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        // Кнопка PART_ColorPickerToggleButton с образцом выбранного цвета и всплывающая палитра.
        private static ControlTemplate CreateTemplate()
        {
            var swatch = new FrameworkElementFactory(typeof(Border));
            swatch.SetValue(FrameworkElement.WidthProperty, 40.0);
            swatch.SetValue(FrameworkElement.HeightProperty, 16.0);
            swatch.SetBinding(Border.BackgroundProperty, new Binding(nameof(SelectedColor))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(ColorPicker), 1),
                Converter = new ColorToBrushConverter()
            });

            var chrome = new FrameworkElementFactory(typeof(ToggleButton), "ToggleButtonChrome");
            chrome.SetValue(FrameworkElement.NameProperty, "ToggleButtonChrome");
            chrome.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(ToggleButton.IsChecked))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay
            });
            chrome.AppendChild(swatch);

            var toggleTemplate = new ControlTemplate(typeof(ToggleButton)) { VisualTree = chrome };

            var toggle = new FrameworkElementFactory(typeof(ToggleButton), "PART_ColorPickerToggleButton");
            toggle.SetValue(FrameworkElement.NameProperty, "PART_ColorPickerToggleButton");
            toggle.SetValue(Control.TemplateProperty, toggleTemplate);
            toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(IsOpen))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay
            });

            var palette = new FrameworkElementFactory(typeof(ItemsControl));
            palette.SetValue(ItemsControl.ItemsSourceProperty, Palette);
            palette.SetValue(ItemsControl.ItemsPanelProperty,
                new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel))));
            palette.SetValue(ItemsControl.ItemTemplateProperty, CreatePaletteItemTemplate());
            palette.SetValue(FrameworkElement.WidthProperty, 112.0);

            var popupBorder = new FrameworkElementFactory(typeof(Border));
            popupBorder.SetValue(Border.BackgroundProperty, Brushes.White);
            popupBorder.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            popupBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            popupBorder.AppendChild(palette);

            var popup = new FrameworkElementFactory(typeof(Popup));
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsOpen))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay
            });
            popup.AppendChild(popupBorder);

            var root = new FrameworkElementFactory(typeof(StackPanel));
            root.AppendChild(toggle);
            root.AppendChild(popup);

            return new ControlTemplate(typeof(ColorPicker)) { VisualTree = root };
        }

        // Цвет палитры - кнопка; её нажатие (PaletteButton_Click) выбирает цвет и закрывает палитру.
        private static DataTemplate CreatePaletteItemTemplate()
        {
            var button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(FrameworkElement.WidthProperty, 24.0);
            button.SetValue(FrameworkElement.HeightProperty, 24.0);
            button.SetValue(FrameworkElement.MarginProperty, new Thickness(2));
            button.SetBinding(Control.BackgroundProperty, new Binding { Converter = new ColorToBrushConverter() });

            return new DataTemplate(typeof(Color)) { VisualTree = button };
        }

        private void PaletteButton_Click(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource is Button button && button.DataContext is Color color)
            {
                SelectedColor = color;
                IsOpen = false;
            }
        }

        private class ColorToBrushConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is Color color ? new SolidColorBrush(color) : Brushes.Transparent;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
