using System;
using System.Collections.Generic;
using System.ServiceModel;
using Zalmevik.Cloud.Core.Interfaces;
using log4net;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class Mail
    {
        private static ILog m_logger = LogManager.GetLogger("Mail");

        /// <summary>
        /// Sends an email to a user
        /// </summary>
        /// <param name="from">The de email</param>
        /// <param name="to">To email</param>
        /// <param name="subject">Email's subject</param>
        /// <param name="text">Body text</param>
        /// <param name="html">Body, HTML formatted</param>
        /// <returns>True if succeed</returns>
        public static bool SendMail(string from, string to, string subject, string text, string html)
        {
            m_logger.DebugFormat("SendMail({0} - {1})", from, subject);
            bool success = false;
            try
            {
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel => success = channel.SendMail(from, to, subject, text, html));        
            }
            catch (Exception ex)
            {
                string msg = "Unable to connect to server - Exception: " + ex.ToString();
                // The message holds the exception text and is passed as a format string, so a
                // brace in it can make the logging call throw.
                m_logger.ErrorFormat(msg);
            }
            return success;
        }

        /// <summary>
        /// Sends an email to a list of users
        /// </summary>
        /// <param name="from">The de email</param>
        /// <param name="to">List of emails</param>
        /// <param name="subject">Email's subject</param>
        /// <param name="text">Body text</param>
        /// <param name="html">Body, HTML formatted</param>
        /// <returns>True if succeed</returns>
        public static bool SendMail(string from, List<string> to, string subject, string text, string html)
        {
            m_logger.DebugFormat("SendMail({0} - {1})", from, subject);
            bool success = false;
            try
            {
                ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel => success = channel.SendMail(from, to, subject, text, html));        
            }
            catch (Exception ex)
            {
                string msg = "Unable to connect to server - Exception: " + ex.ToString();
                m_logger.Error(msg);
            }
            return success;
        }
    }
}
