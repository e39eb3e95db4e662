/*
 * Shows a fraction as a horizontal bar by shrinking the inner Bar element's right margin within a
 * three-pixel side inset.
 */
using System.Windows.Controls;

namespace S8_Assistant
{
    /// <summary>
    /// UC_PercentBar.xaml 的交互逻辑
    /// </summary>
    public partial class UC_PercentBar : UserControl
    {
        public UC_PercentBar()
        {
            InitializeComponent();
        }
        public void setval(double per)//传入百分比
        {
            double W;
            W = this.ActualWidth ;
            W -= 6;                //留出空白
            if(per>1)per=1;
            W *= per;
            // The right margin takes up the unfilled part, e.g. width 106, per 0.25: fill 25,
            // margin 75.
            W = this.ActualWidth - 6-W;//颜色
            Bar.Margin = new System.Windows.Thickness(3, 2, W, 2);
        }
    }
}
