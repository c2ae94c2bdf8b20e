using System.Windows;
using System.Windows.Controls;

namespace AuroraPowerMeter.Gentec
{
    /// <summary>
    /// UCGentecEoPowerMeterDevice.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class UCGentecEoPowerMeterDevice : UserControl
    {
        /// <summary>
        /// The markup declares only the named root, so this panel has no elements of its own.
        /// </summary>
        public UCGentecEoPowerMeterDevice()
        {
            InitializeComponent();
        }
    }
}
