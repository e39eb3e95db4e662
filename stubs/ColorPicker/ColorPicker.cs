/*
 * Stand-in for Xceed's ColorPicker (Extended.Wpf.Toolkit), whose package is not served here. It
 * offers only what W_Osc_ItemAttribute uses: SelectedColor, picked with red, green and blue
 * sliders beside a swatch of the colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class ColorPicker : UserControl
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        private readonly Rectangle swatch = new Rectangle { Width = 24, Height = 24, Stroke = Brushes.Gray };
        private readonly Slider[] channels = new Slider[3];
        private bool showingColor;

        public ColorPicker()
        {
            StackPanel sliders = new StackPanel { Width = 160, Margin = new Thickness(4, 0, 0, 0) };
            for (int i = 0; i < channels.Length; i++)
            {
                channels[i] = new Slider { Minimum = 0, Maximum = 255, IsSnapToTickEnabled = true, TickFrequency = 1 };
                channels[i].ValueChanged += Channel_ValueChanged;
                sliders.Children.Add(channels[i]);
            }
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(swatch);
            panel.Children.Add(sliders);
            Content = panel;
            ShowColor(SelectedColor);
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).ShowColor((Color)e.NewValue);
        }

        private void ShowColor(Color color)
        {
            showingColor = true;
            channels[0].Value = color.R;
            channels[1].Value = color.G;
            channels[2].Value = color.B;
            showingColor = false;
            swatch.Fill = new SolidColorBrush(color);
        }

        private void Channel_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!showingColor)
                SelectedColor = Color.FromRgb((byte)channels[0].Value, (byte)channels[1].Value, (byte)channels[2].Value);
        }
    }
}
