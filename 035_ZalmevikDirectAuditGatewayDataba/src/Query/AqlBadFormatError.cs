#region Namespace
#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// AqlBadFormatError provides position and detail description of error
    /// </summary>
    public class AqlBadFormatError
    {
        #region Public Properties
        /// <summary>
        /// Returns position of erroneous part
        /// </summary>
        public int Position
        {
            get
            {
                return m_position;
            }
        }

        /// <summary>
        /// Returns detail description of this error
        /// </summary>
        public string Description 
        {
            get
            {
                return m_description;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// A constructor that creates new instance
        /// </summary>
        /// <param name="position">position of erroneous part</param>
        /// <param name="description">Detail description of this error</param>
        internal AqlBadFormatError(int position, string description)
        {
            // Description is stored as given; a null value is passed through.
            m_position = position;
            m_description = description;
        }
        #endregion

        #region Private Fields
        private int m_position;
        private string m_description;
        #endregion
    }
}
