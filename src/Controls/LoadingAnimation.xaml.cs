/*
 * Builds the control from the markup in its XAML; the constructor only loads that markup and adds
 * no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;



namespace MSNCatgTool.Controls
{
    /// <summary>
    /// LoadingAnimation.xaml 的互動邏輯
    /// </summary>
    public partial class LoadingAnimation : UserControl
    {
        public LoadingAnimation()
        {
            InitializeComponent();
        }

    }
}
