using System;
using System.Collections.Generic;
using Zalmevik.Garratia;


namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// This class defines the base common class for all the WashService related message data.
    /// </summary>
    public abstract class WashSessionMessageData
    {

        /// <summary>
        /// Default constructor.
        /// </summary>
        protected WashSessionMessageData()
        {
        }
    }

    /// <summary>
    /// This class defines the data related to Desktop
    /// </summary>
    public class DeskTopChangeRequestData : WashSessionMessageData
    {
        /// <summary>
        /// Structure DesktopInfo 
        /// </summary>
        public DesktopInfo DesktopInfoData
        {
            // Left null unless the sender assigns it.
            get;
            set;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DeskTopChangeRequestData()
        {
        }
    }

    /// <summary>
    /// Reply Desktop 
    /// </summary>
    public class DeskTopChangeReplyData : WashSessionMessageData
    {

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DeskTopChangeReplyData()
        {
        }
    }


    /// <summary>
    /// This class defines the data the washService requests a desktop list update
    /// </summary>
    public class DesktopListUpdateRequestData : WashSessionMessageData
    {
        /// <summary>
        /// Desktop List
        /// </summary>
        public Dictionary<int, Dictionary<Guid, DesktopInfo>> DesktopListData
        {
            // Outer key is an int whose meaning is set by the sender. Each inner dictionary maps
            // desktop Guids to DesktopInfo, the same shape that DesktopList.UpdateDesktopList
            // takes.
            get;
            set;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DesktopListUpdateRequestData()
        {
        }
    }
    /// <summary>
    /// Reply to a desktop list update request. It carries both an error code and a pass flag, and
    /// nothing here keeps the two consistent.
    /// </summary>
    public class DesktopListUpdateReplyData : WashSessionMessageData
    {
        /// <summary>
        /// Stored as a byte. The first value is 1, so a default-initialized field holds 0, which is
        /// none of the named values.
        /// </summary>
        public enum errorCode : byte
        {
            deskTopInfoAccepted = 1,
            /// <summary>
            /// Implicitly numbered 2, following deskTopInfoAccepted.
            /// </summary>
            deskTopInfoRejected
        };
        /// <summary>
        /// Defaults to 0 until it is set, which matches neither named error code.
        /// </summary>
        public errorCode ErrorCode
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults to false until it is set, independently of ErrorCode.
        /// </summary>
        public bool Passed
        {
            get;
            set;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public DesktopListUpdateReplyData()
        {
        }
    }

    /// <summary>
    /// This class defines the data for WashService error message
    /// </summary>
    public class WashSessionErrorReplyData : WashSessionMessageData
    {
        ///<summary>
        /// The short message corresponding to the error.
        /// </summary>
        public string ShortMessage
        {
            // Left null unless set. Callers reading it should expect null.
            get;
            set;
        }

        /// <summary>
        /// The full text description of the error.
        /// </summary>
        public string Detail
        {
            get;
            set;
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public WashSessionErrorReplyData()
        {
        }
    }
}
