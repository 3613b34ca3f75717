using System.Windows;
using System.Windows.Controls;

namespace NorraTo.Wpf.Controls
{
    /// <summary>
    /// https://stackoverflow.com/questions/1461354/wpf-tabitems-not-restyled
    /// 
    /// In WPF, logical trees don't necessarily have to be built with XAML. So if you create the control in code you need to explicitly set the Name property in the code. This should work then:
    /// 
    /// <Border Name="PART_HighlightBorder" />
    ///
    /// HeaderBorderControl class name should be passed to the style like this:
    /// changed to <controls:HeaderBorderControl Name="PART_HighlightBorder" />
    /// </summary>
    public class HeaderBorderControl : Border
    {

    }
}
