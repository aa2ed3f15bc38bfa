/*
 * Carries an integer progress value as event arguments. The private parameterless constructor
 * leaves the value-taking constructor as the only public way to create one. Value stays settable
 * afterwards, and no range is enforced, so any int, including a negative one, is kept as given.
 */
using System;

namespace Zalmevik.Garratia.Windows.Wizard
{
	public class ProgressEventArgs : EventArgs
	{
		/////////////////////////////////////////////////////////////////////
		// Constructors and finalizers
		/////////////////////////////////////////////////////////////////////

		// private constructor to prevent user from using default constructor
		private ProgressEventArgs()
		{
		}

		public ProgressEventArgs(int value)
		{
			// Assigns through the property, so any logic later added to the setter also runs at
			// construction.
			Value = value;
		}

		/////////////////////////////////////////////////////////////////////
		// Internal data
		/////////////////////////////////////////////////////////////////////

		private int m_value;

		/////////////////////////////////////////////////////////////////////
		// Properties
		/////////////////////////////////////////////////////////////////////

		public int Value
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
			}
		}
	}
}
