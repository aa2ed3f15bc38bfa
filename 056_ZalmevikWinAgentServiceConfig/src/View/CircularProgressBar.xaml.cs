/*
 * Code-behind for a progress indicator user control whose look and behavior come entirely from its
 * XAML markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Zalmevik.WinAgent.ServiceConfig.Util;
namespace Zalmevik.WinAgent.ServiceConfig.View
{
    /// <summary>
    /// CircularProgressBar.xaml 的交互逻辑
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        public CircularProgressBar()
        {
            InitializeComponent();
        }
    }
}
