using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Base class of WinForm UserControl
    /// </summary>
    internal class ConfigPageBase : UserControl
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Owned by components and disposed with it. Subclasses bind their controls through it.
        /// </summary>
        protected BindingSource m_bindingSource;
        /// <summary>
        /// Pages are included by default until set otherwise.
        /// </summary>
        private bool m_isVisible = true;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigPageBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Title of the page
        /// </summary>
        public virtual string Title { get; set; }

        /// <summary>
        /// Determine whether the child page will be added into parent page
        /// </summary>
        public virtual bool IsVisible
        {
            get
            {
                return m_isVisible;
            }
            set
            {
                m_isVisible = value;
            }
        }

        /// <summary>
        /// Raised when the page data changes
        /// </summary>
        public event EventHandler<EventArgs> DataChanged;

        /// <summary>
        /// Raised synchronously on the calling thread. It does nothing when there are no handlers.
        /// </summary>
        protected void OnDataChanged()
        {
            if (DataChanged != null)
            {
                DataChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Do something to reload configuration or restart proxy service
        /// </summary>
        public virtual void RestartService()
        {
        }

        /// <summary>
        /// Called when Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components is created in InitializeComponent. Disposing it also disposes the
            // BindingSource.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Auto generated code
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigPageBase));
            this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // ConfigPageBase
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "ConfigPageBase";
            ((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// The base page always returns true. Subclasses override this to give their own answer.
        /// </summary>
        public virtual bool OnClosing()
        {
            return true;
        }
    }
}
