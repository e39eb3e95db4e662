/*
 * Shows a public CheckBox and Label side by side so owning code can set and read them directly.
 */
using System.Windows;
using System.Windows.Controls;


namespace OscilloscopeControl
{
    /// <summary>
    /// WaveItem.xaml 的交互逻辑
    /// </summary>
    public partial class WaveItem : UserControl
    {
        public WaveItem()
        {
            this.InitializeComponent();
        }
    }
}
