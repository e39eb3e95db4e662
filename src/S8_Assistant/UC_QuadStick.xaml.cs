/*
 * Shows stick input: pitch and roll light front/back and right/left markers, and yaw turns a
 * marker.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace S8_Assistant
{
    /// <summary>
    /// UC_QuadStick.xaml 的交互逻辑
    /// </summary>
    public partial class UC_QuadStick : UserControl
    {
        public UC_QuadStick()
        {
            InitializeComponent();
        }
        public void SetStick(double Pitch, double roll, double yaw)
        {
            // All four markers are reset to grey on each call, so a marker lit earlier goes dark
            // once its input falls back inside ±10.
            SolidColorBrush old = new SolidColorBrush(Color.FromArgb(0xff, 0x56, 0x56, 0x56));
            IMG_Front.Fill = old;
            IMG_Back.Fill = old;
            IMG_Left.Fill = old;
            IMG_Right.Fill = old;
            // The green channel is 0x96 (150) plus the magnitude, so pitch 50 gives 200. Only one
            // marker of each opposite pair can light, and inputs within ±10 leave both grey.
            if (Pitch > 10) IMG_Front.Fill = new SolidColorBrush(Color.FromArgb(0xff, 0x56, (byte)(0x96 + Pitch), 0x56));
            else
                if (Pitch < -10) IMG_Back.Fill = new SolidColorBrush(Color.FromArgb(0xff, 0x56, (byte)(0x96 - Pitch), 0x56));
            if (roll > 10) IMG_Right.Fill = new SolidColorBrush(Color.FromArgb(0xff, 0x56, (byte)(0x96 + roll), 0x56));
            else
                if (roll < -10) IMG_Left.Fill = new SolidColorBrush(Color.FromArgb(0xff, 0x56, (byte)(0x96 - roll), 0x56));
            var rotateTransform = new RotateTransform(-yaw);
            IMG_Yaw.RenderTransform = rotateTransform;
        }
    }
}
