/*
 * Installs the agent as an automatically starting Windows service that runs as LocalSystem, named
 * by AgentSettings.ServiceName.
 */
using System.Configuration.Install;
using System.ServiceProcess;

namespace Zalmevik.DirectAudit {
	/// <summary>
	/// RunInstaller(true) lets InstallUtil find and run this installer class.
	/// </summary>
	[System.ComponentModel.RunInstaller( true )]
	public class ProjectInstaller : System.Configuration.Install.Installer {
		private System.ComponentModel.Container components = null;

		private System.ServiceProcess.ServiceInstaller serviceInstaller1;
		private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller1;

		public ProjectInstaller() {
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// components stays null, so only the base class releases anything.
			if( disposing ) {
				if( components != null ) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.serviceProcessInstaller1 = new System.ServiceProcess.ServiceProcessInstaller();
			this.serviceInstaller1 = new System.ServiceProcess.ServiceInstaller();

			// 
			// serviceProcessInstaller1
			//
			this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
      this.serviceProcessInstaller1.Password = null;
				this.serviceProcessInstaller1.Username = null;

				// 
				// serviceInstaller1
				//
				this.serviceInstaller1.Description = "Gathers audit data and sends it to a collector";
      this.serviceInstaller1.ServiceName = Zalmevik.DirectAudit.Common.Logic.AgentSettings.ServiceName;
				this.serviceInstaller1.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
				// 
      // ProjectInstaller
			//
      this.Installers.AddRange( new System.Configuration.Install.Installer[] {
      this.serviceProcessInstaller1,
      this.serviceInstaller1} );
    }
		#endregion
	}
}
