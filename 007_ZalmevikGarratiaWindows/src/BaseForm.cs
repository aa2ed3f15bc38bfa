using System.Windows.Forms;

namespace Zalmevik.Garratia.Windows
{
	/// <summary>
	/// Base class of the product's forms and dialogs.
	/// </summary>
	public class BaseForm : Form
	{
	}
}
