/*
 * Subclasses BaseNode, only passing the snapin through to the base constructor.
 */
using System.Windows.Forms;
using Zalmevik.Garratia;

namespace Zalmevik.Garratia.Windows.MMCLib
{
	public class ListNode : BaseNode
	{
		public ListNode(SnapinBase snapin)
			: base(snapin)
		{
		}



	}







}
