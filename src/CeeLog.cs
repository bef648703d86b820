/*
 * Defines the object tree that XmlSerializer turns into a tracking log: a payload root with one
 * session-tracking-info element and any number of element entries, each of which can hold
 * attribute children carrying a name and a value. CeeLog, SessionInfo and Element keep their
 * children in lists created on first use and expose them as array properties. The getters return
 * new copies, or null when no list exists yet, and null makes the serializer leave those children
 * out. The setters, used when XML is read back, ignore null and otherwise replace the whole list.
 * Element also keeps an action count in memory that is not written to the XML.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace taltaVel.CeeWriter
{
    [XmlRootAttribute("payload")]
    public class CeeLog
    {
        /// <summary>
        /// Each CEE log file have one SessionInfo
        /// exampe:
        /// <session-tracking-info appName="CEEApp" version="1.0.1015.1" partnerId="hp-business" localeId="en-us" platfrom="pavilion" screenResolution="1024x868" osName="vista"/>
        /// </summary>
        private SessionInfo m_sessionInfo;
        /// <summary>
        /// SessionInfo is followed by one or more CeeElement
        /// example:
        /// <element name="DeviceSetupWindow" type="close" sequence-id="1" tracking-time="10/27/2010 9:37:22 PM"/>
        /// A CeeElement could have zero or more CeeAtribute
        /// example:
        /// <attribute name="AppName" value="Test_Application"/>
        /// </summary>
        private List<Element> m_elementList;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor, and the ones in the classes below,
        /// to create objects while reading.
        /// </summary>
        public CeeLog()
        {
        }
        public CeeLog(string appName)
        {
            this.m_sessionInfo = new SessionInfo(appName);
        }

        /// <summary>
        /// create a session element
        /// </summary>
        /// <param name="appName"></param>
        public void createSessionElement(string appName)
        {
            // Replaces any earlier session together with its attributes.
            this.m_sessionInfo = new SessionInfo(appName);
        }

        /// <summary>
        /// add a session info attribute
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        public void addSessionAttribute(string name, string value)
        {
            // With no session yet, the attribute is dropped, so createSessionElement or the
            // appName constructor has to run first.
            if (this.m_sessionInfo != null)
            {
                AttributeElement att = new AttributeElement(name, value);
                this.m_sessionInfo.addAttribute(att);
            }
        }

        /// <summary>
        /// add multiple CeeElement
        /// </summary>
        /// <param name="elements"></param>
        public void addElements(Element[] elements)
        {
            if (this.m_elementList == null)
            {
                this.m_elementList = new List<Element>();
            }

            // Appends the elements in array order after any that are already held; AddRange throws
            // ArgumentNullException for a null array.
            this.m_elementList.AddRange(elements);
        }

        /// <summary>
        /// session info
        /// </summary>
        [XmlElement("session-tracking-info")]
        public SessionInfo SessionInfo
        {
            get
            {
                return this.m_sessionInfo;
            }
            set
            {
                this.m_sessionInfo = value;
            }
        }

        /// <summary>
        /// list of tracking element
        /// </summary>
        [XmlElement("element")]
        public Element[] Elements
        {
            get
            {
                // Callers get a copy, so changes to the returned array do not reach the log;
                // addElements is the way to add.
                if (this.m_elementList != null)
                {
                    return this.m_elementList.ToArray();
                }
                return null;
            }
            set
            {
                // Assigning null keeps the current list instead of clearing it.
                if (value == null)
                {
                    return;
                }
                if (this.m_elementList == null)
                {
                    this.m_elementList = new List<Element>();
                }
                else
                {
                    this.m_elementList.Clear();
                }

                foreach (Element item in value)
                {
                    this.m_elementList.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Holds the session's appName XML attribute and its list of attribute children.
    /// </summary>
    public class SessionInfo
    {
        private string m_appName;
        private List<AttributeElement> m_attList;

        public SessionInfo()
        {
        }

        public SessionInfo(string appName)
        {
            this.m_appName = appName;
        }

        public void addAttribute(AttributeElement att)
        {
            if (this.m_attList == null)
            {
                this.m_attList = new List<AttributeElement>();
            }

            this.m_attList.Add(att);
        }

        [XmlAttribute("appName")]
        public string AppName
        {
            get
            {
                return m_appName;
            }
            set
            {
                this.m_appName = value;
            }
        }

        [XmlElement("attribute")]
        public AttributeElement[] Attributes
        {
            get
            {
                if (this.m_attList != null)
                {
                    return this.m_attList.ToArray();
                }
                return null;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                if (this.m_attList == null)
                {
                    this.m_attList = new List<AttributeElement>();
                }
                else
                {
                    this.m_attList.Clear();
                }

                foreach (AttributeElement item in value)
                {
                    this.m_attList.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// One tracked element: name, type and sequence-id become XML attributes, and the attribute
    /// list becomes child elements in list order.
    /// </summary>
    public class Element
    {
        private string m_name;
        private string m_type;
        private int m_sequence;
        private List<AttributeElement> m_attList;

        // Count action count
        private int m_action_count;

        private string m_action;

        public Element()
        {
        }

        public Element(string name, string type, int sequence)
        {
            this.m_name = name;
            this.m_type = type;
            this.m_sequence = sequence;
        }

        /// <summary>
        /// CeeElementBuffer_Countable calls this once for each addElement call with a matching key;
        /// the count is kept only in memory.
        /// </summary>
        public void IncreaseActionCount()
        {
            m_action_count++;
        }

        /// <summary>
        /// Scans the attributes in order and returns the value of the first one whose name matches
        /// exactly (string.Equals, case-sensitive). No list or no match gives an empty string, so a
        /// missing attribute and an empty value look the same.
        /// </summary>
        public string GetAttValue(string AttName)
        {
            if (this.m_attList == null)
            {
                return string.Empty;
            }

            AttributeElement[] atts = this.m_attList.ToArray();
            foreach (AttributeElement att in atts)
            {
                if (att.Name.Equals(AttName))
                {
                    return att.Value;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Duplicate names are kept; GetAttValue returns the first one.
        /// </summary>
        public void addAtt(AttributeElement att)
        {
            if (this.m_attList == null)
            {
                this.m_attList = new List<AttributeElement>();
            }

            this.m_attList.Add(att);
        }

        /// <summary>
        /// Removes only the attribute children; name, type, sequence and action count stay.
        /// </summary>
        public void ClearAtts()
        {
            if (this.m_attList != null)
            {
                this.m_attList.Clear();
            }
        }

        /// <summary>
        /// Read-only, so XmlSerializer skips it; the count reaches the XML only through the
        /// ActionCount attribute that CeeElementBuffer_Countable adds.
        /// </summary>
        public int ActionCount
        {
            get
            {
                return m_action_count;
            }
        }

        [XmlAttribute("name")]
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                this.m_name = value;
            }
        }

        [XmlAttribute("type")]
        public string Type
        {
            get
            {
                return m_type;
            }
            set
            {
                this.m_type = value;
            }
        }

        /// <summary>
        /// An int, so it is always written out, as 0 if it was never set.
        /// </summary>
        [XmlAttribute("sequence-id")]
        public int Sequence
        {
            get
            {
                return m_sequence;
            }
            set
            {
                this.m_sequence = value;
            }
        }

        [XmlElement("attribute")]
        public AttributeElement[] Attributes
        {
            get
            {
                if (this.m_attList != null)
                {
                    return this.m_attList.ToArray();
                }
                return null;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                if (this.m_attList == null)
                {
                    this.m_attList = new List<AttributeElement>();
                }
                else
                {
                    this.m_attList.Clear();
                }

                foreach (AttributeElement item in value)
                {
                    this.m_attList.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// A name/value pair written as two XML attributes; XmlSerializer leaves out an attribute whose
    /// string is null.
    /// </summary>
    public class AttributeElement
    {
        private string m_name;
        private string m_value;

        public AttributeElement()
        {
        }

        public AttributeElement(string name, string value)
        {
            this.m_name = name;
            this.m_value = value;
        }

        [XmlAttribute("name")]
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                this.m_name = value;
            }
        }

        [XmlAttribute("value")]
        public string Value
        {
            get
            {
                return m_value;
            }
            set
            {
                this.m_value = value;
            }
        }
    }
}
