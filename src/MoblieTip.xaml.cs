/*
 * Control that starts its ANI_DEF storyboard as soon as it is constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace 恭喜发财
{
    public partial class MoblieTip : UserControl
    {
        public MoblieTip()
        {
            InitializeComponent();
            ANI_DEF.Begin();
        }
    }
}
