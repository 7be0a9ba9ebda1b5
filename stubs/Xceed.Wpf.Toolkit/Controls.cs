/*
 * Stand-in for the controls of the Extended.Wpf.Toolkit package (not served here) that
 * TopolinkUI uses: text and combo boxes with a watermark hint, and numeric up-down fields.
 * The hint is shown as a tooltip; the numeric fields are text boxes whose Value reads the
 * typed number (null when empty or not a number) and writes it back as text.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkTextBox : TextBox
    {
        public object Watermark
        {
            get => ToolTip;
            set => ToolTip = value;
        }
    }

    public class WatermarkComboBox : ComboBox
    {
        public object Watermark
        {
            get => ToolTip;
            set => ToolTip = value;
        }
    }

    public class DoubleUpDown : TextBox
    {
        public double Minimum { get; set; } = double.MinValue;

        public double? Value
        {
            get
            {
                if (!double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
                    return null;
                return Math.Max(value, Minimum);
            }
            set => Text = value?.ToString(CultureInfo.CurrentCulture) ?? "";
        }
    }

    public class IntegerUpDown : TextBox
    {
        public int? Value
        {
            get => int.TryParse(Text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int value) ? value : (int?)null;
            set => Text = value?.ToString(CultureInfo.CurrentCulture) ?? "";
        }
    }
}
