/*
 * Builds the control from the markup in its XAML; the constructor only loads that markup and adds
 * no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace MSNCatgTool.Controls
{
    /// <summary>
    /// Block.xaml 的互動邏輯
    /// </summary>
    public partial class Block : UserControl
    {
        public Block()
        {
            InitializeComponent();
        }
    }
}
