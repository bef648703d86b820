using System;
using System.Collections.Specialized;

namespace taltaVel.CeeWriter
{
    /// <summary>
    /// One tracked touch point: the element's name and type, the action, the touch point, the
    /// time and any extra key/value pairs.
    /// </summary>
    public class CTrackElementInfo
    {
        // <element name="DeviceSetupWindow" type="close" sequence-id="1" tracking-time="10/27/2010 9:37:22 PM"> 
        /// <summary>
        /// element.Name: DeviceSetupWindow
        /// </summary>
        private string m_ElementName;
        /// <summary>
        /// element.Type: close
        /// </summary>
        private string m_ElementType;
        /// <summary>
        /// element.TrackAction: Action
        /// </summary>
        private ActionType? m_Action;
        /// <summary>
        /// element.TouchPoint: Name of TouchPoint
        /// </summary>
        private string m_TouchPoint;
        /// <summary>
        /// element.TrackTimestamp: tracking-time="10/27/2010 9:37:22 PM"
        /// </summary>
        private DateTime m_TrackTimestamp;
        // just for SimpleTrackCollector
        /// <summary>
        /// example :  releaseName="HP_SDPActiveSupport_V2.5.R5" releaseVersion="1.0.0"
        /// </summary>
        private NameValueCollection m_KeyValuePairs = new NameValueCollection();

        // ElementName
        public string ElementName
        {
            get { return m_ElementName; }
            set { m_ElementName = value; }
        }

        // ElementType
        public string ElementType
        {
            get { return m_ElementType; }
            set { m_ElementType = value; }
        }

        // Action
        public ActionType? Action
        {
            get { return m_Action; }
            set { m_Action = value; }
        }

        // TouchPoint
        public string TouchPoint
        {
            get { return m_TouchPoint; }
            set { m_TouchPoint = value; }
        }

        // TrackTimestamp
        public DateTime TrackTimestamp
        {
            get { return m_TrackTimestamp; }
            set { m_TrackTimestamp = value; }
        }

        // KeyValuePairs
        public NameValueCollection KeyValuePairs
        {
            get { return m_KeyValuePairs; }
            set { m_KeyValuePairs = value; }
        }

        public CTrackElementInfo()
        {
        }

        // One-Step Constructor
        public CTrackElementInfo(
            string elementName,
            string elementType,
            ActionType action,
            string touchPoint,
            DateTime trackTimestamp)
        {
            this.ElementName = elementName;
            this.ElementType = elementType;
            this.Action = action;
            this.TouchPoint = touchPoint;
            this.TrackTimestamp = trackTimestamp;
        }
    }
}
