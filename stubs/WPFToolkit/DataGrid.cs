// Stand-in for the 2008 WPF Toolkit's DataGrid (Microsoft.Windows.Controls, WPFToolkit.dll):
// the toolkit's grid became WPF's own System.Windows.Controls.DataGrid, which these classes hand on to.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]

namespace Microsoft.Windows.Controls
{
    public class DataGrid : System.Windows.Controls.DataGrid
    {
        static DataGrid()
        {
            // Uses the look WPF defines for its own DataGrid.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataGrid), new FrameworkPropertyMetadata(typeof(System.Windows.Controls.DataGrid)));
        }
    }

    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn
    {
    }
}
