/*
 * Event-argument classes that carry data for node events. Each class derives from NodeEventArgs
 * and stores its constructor values in public fields or properties. SetToolbarArgs and
 * ToolbarCommandArgs share ToolbarBaseArgs, which holds the control bar and the toolbar. They add
 * the scope/select flags or a console verb on top of that.
 */
using System;




using FILETIME            = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace Zalmevik.Garratia.Windows.MMCLib
{

	public class NodeEventArgs : EventArgs {
		public NodeEventArgs()
		{
		}
	}
	public class ActivateArgs : NodeEventArgs {
		public ActivateArgs(bool activate)
		{
			m_activate = activate;
		}
		/// <summary>
		/// This is a public field, not a property, so handlers read it directly.
		/// </summary>
		public bool m_activate;
	};
	public class AddImagesArgs : NodeEventArgs {
		public AddImagesArgs(IImageList il)
		{
			m_il = il;
		}
		public IImageList m_il;
	};
	public class CommandArgs : NodeEventArgs {
		public CommandArgs(int command)
		{
			m_command = command;
		}
		public int m_command;
	};
	public class ObjectArgs : NodeEventArgs {
		public ObjectArgs(object obj)
		{
			m_object = obj;
		}
		public object m_object;
	};
	public class ToolbarBaseArgs : NodeEventArgs {
		IToolbar m_toolbar;
		IControlbar m_ctrlbar;
		public IToolbar Toolbar {
			get { return m_toolbar; }
			set { m_toolbar = value; }
		}
		public IControlbar ControlBar {
			get { return m_ctrlbar; }
			set { m_ctrlbar = value; }
		}
		/// <summary>
		/// The parameters have the same names as the properties, so the constructor writes the
		/// backing fields. Writing ControlBar = ControlBar would only assign the parameter to
		/// itself.
		/// </summary>
		public ToolbarBaseArgs(IControlbar ControlBar, IToolbar Toolbar)
		{
			m_ctrlbar = ControlBar;
			m_toolbar = Toolbar;
		}
	};
	public class SetToolbarArgs : ToolbarBaseArgs {
		private bool m_bScope;
		private bool m_bSelect;
		/// <summary>
		/// bScope and bSelect have no setters; they are fixed when the object is built.
		/// </summary>
		public bool bScope {
			get { return m_bScope; }
		}
		public bool bSelect {
			get { return m_bSelect; }
		}
		public SetToolbarArgs(IControlbar Controlbar, IToolbar Toolbar, bool bScope, bool bSelect) 
			: base (Controlbar, Toolbar)
		{
			m_bScope  = bScope;
			m_bSelect = bSelect;
		}
	}
	public class ToolbarCommandArgs : ToolbarBaseArgs {
		private MMC_CONSOLE_VERB m_verb;
		public MMC_CONSOLE_VERB verb {
			get { return m_verb; }
		}
		public ToolbarCommandArgs(IControlbar Controlbar, IToolbar Toolbar, MMC_CONSOLE_VERB verb)
			: base (Controlbar, Toolbar)
		{
			m_verb = verb;
		}
	}
	
	public class RenameArgs : NodeEventArgs {
		private string m_newName;
		/// <summary>
		/// NewName has a setter, so the code that raises the event can read back any value a
		/// handler assigned.
		/// </summary>
		public string NewName {
			get { return m_newName; }
			set { m_newName = value; }
		}
		public RenameArgs(string NewName)
		{
			m_newName = NewName;
		}
	}

	public class FilterArgs : NodeEventArgs {
		
		private int m_col;
		private RECT m_param;
		public FilterArgs(int col, RECT data)
		{
			m_col=col;
			m_param=data;
		}
		
	};



}
