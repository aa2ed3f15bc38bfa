/*
 * Lists SDI values: STR through CHILDREN are single bits from 2 to 64, PREVIOUS, NEXT and FIRST
 * are high bits, and PARENT is zero.
 */
using System.Windows.Forms;

namespace Zalmevik.Garratia.Windows.MMCLib
{
	#region Declaring Enumerations

	public enum SDI : int
	{
		STR = 2,
		IMAGE = 4,
		OPENIMAGE = 8,
		STATE = 16,
		PARAM = 32,
		CHILDREN = 64,
		PARENT = 0,        // for compatibility.
		PREVIOUS     = 0x10000000,
		NEXT         = 0x20000000,
		FIRST        = 0x08000000
	}

	#endregion Declaring Enumerations

}
