extern alias gateway;
using System.Windows.Forms;

using gateway::Zalmevik.DirectAudit.GatewayDatabase.Query;

namespace Zalmevik.DirectAudit.Common.Controls
{
    public partial class CriteriaBase : UserControl
    {
        public CriteriaBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Validates the criteria.
        /// </summary>
        /// <returns></returns>
        public virtual bool ValidateCriteria()
        {
            // The default accepts any input; derived criteria check their own fields.
            return true;
        }

        /// <summary>
        /// Gets the filter.
        /// </summary>
        /// <returns></returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        public virtual Filter GetFilter()
        {
            // Null means this criteria adds no filter. Derived criteria build one from their
            // controls.
            return null;
        }

        /// <summary>
        /// Sets the filter.
        /// </summary>
        /// <param name="filter">The filter.</param>
        public virtual void SetFilter(Filter filter)
        {
        }
    }
}
