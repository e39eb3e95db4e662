/*
 * Draws an attitude indicator from pitch and roll, shown as text, as the height of a pitch image
 * and as the tilt of a roll image.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace S8_Assistant
{
    /// <summary>
    /// UC_AttDashBoard.xaml 的交互逻辑
    /// </summary>
    public partial class UC_AttDashBoard : UserControl
    {
        public UC_AttDashBoard()
        {
            InitializeComponent();
        }
        // 传入姿态角度设置
        public void SetAttAngle(double pangle,double rangle)
        {
            L_Pitch.Content=("P"+pangle.ToString("F1"));
            L_Roll.Content=("R"+rangle.ToString("F1"));
            // The labels are set before this check, so readings beyond ±300 still show while the
            // images keep their last state.
            if(Math.Abs(pangle)>300)return;
            if(Math.Abs(rangle)>300)return;
            double H;
            H=this.ActualHeight/2;//一半高度对应0度
            double bi=H/90;//如果是90度角 
            // With ActualHeight 180, H starts at 90, each degree adds 1, and 30° gives 120.
            H+=pangle*bi;
            if(H<0)H=0;//below -90 degrees the height stays 0
            IMG_Pitch.Height=H;
            var rotateTransform = new RotateTransform(-rangle);
            IMG_ROLL.RenderTransform = rotateTransform;
        }
    }
}
