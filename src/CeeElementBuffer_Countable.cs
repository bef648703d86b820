/*
 * Counts repeated actions by merging every call with the same name, type, action and feature into
 * one Element, keyed by a hash of those four values. addElement creates the element the first time
 * a key is seen and raises its action count on every call, then returns the key that the attribute
 * methods use. getElements numbers the elements from a start value, writes each count as an
 * ActionCount attribute and empties the table, so counting starts again from zero.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace taltaVel.CeeWriter
{
    public class CeeElementBuffer_Countable
    {
        /// <summary>
        /// Maps the int key from MyValueHashCode to its Element; it is created by the first
        /// addElement call.
        /// </summary>
        private Hashtable m_elementList;

        // DUMMY GUID *********************************
        private const string _DUMMY_GUID_1 = "{FBCF3E9B-06AD-4ec6-9E35-78CAC1127522}";
        private const string _DUMMY_GUID_2 = "{A5A830B7-0969-4c1c-8DFA-E400758005F2}";
        private const string _DUMMY_GUID_3 = "{A346FD99-372D-4e70-B566-FAE2C94ACB33}";
        private const string _DUMMY_GUID_4 = "{72ACB2AF-10BB-407f-A6D3-0ED3E96720BF}";
        //********************************************

        public void addElementAttribute(int hashcode, string name, string value)
        {
            // The Hashtable indexer returns null for a key it does not hold, so an unknown key
            // leaves everything unchanged.
            Element element = (Element)this.m_elementList[hashcode];
            if (element == null)
            {
                return;
            }

            if (name == null)
            {
                name = "";
            }
            if (value == null)
            {
                value = "";
            }

            AttributeElement att = new AttributeElement(name, value);
            element.addAtt(att);
        }

        public string getElementAtt(int hashcode, string attname)
        {
            Element element = (Element)this.m_elementList[hashcode];
            if (element != null)
            {
                return element.GetAttValue(attname);
            }

            return string.Empty;
        }

        public void clearElementAtts(int hashcode)
        {
            Element element = (Element)this.m_elementList[hashcode];
            if (element != null)
            {
                element.ClearAtts();
            }
        }

        /// <summary>
        /// Joins the four parts between fixed separator strings before hashing, so that the same
        /// characters split differently, such as name "ab" with type "c" against name "a" with type
        /// "bc", give different strings. A null part adds nothing, so null and empty give the same
        /// key.
        /// </summary>
        public int MyValueHashCode(string name, string type, string action, string feature)
        {
            // Fill with defined values.
            string tmpVal = _DUMMY_GUID_1;
            if (name != null)
            {
                tmpVal += name;
            }

            tmpVal += _DUMMY_GUID_2;
            if (type != null)
            {
                tmpVal += type;
            }

            tmpVal += _DUMMY_GUID_3;
            if (action != null)
            {
                tmpVal += action;
            }

            tmpVal += _DUMMY_GUID_4;
            if (feature != null)
            {
                tmpVal += feature;
            }

            return tmpVal.GetHashCode();
        }

        public int addElement(string name, string type, string action, string feature)
        {
            int hashCode = 0;
            if (this.m_elementList == null)
            {
                this.m_elementList = new Hashtable();
            }

            if (name == null)
            {
                name = "";
            }
            if (type == null)
            {
                type = "";
            }

            hashCode = MyValueHashCode(name, type, action, feature);
            Element element = this.m_elementList[hashCode] as Element;

            // On the first call for a key the hash code is stored as a provisional sequence, which
            // getElements later overwrites.
            if (element == null)
            {
                // Create a new Element
                element = new Element(name, type, hashCode);
                // Add the new element into hashtable
                this.m_elementList.Add(hashCode, element);
            }
            // Increase the action count
            element.IncreaseActionCount();

            return hashCode;
        }

        public Element[] getElements(int seq)
        {
            int sequenceID = seq;
            List<Element> elements = new List<Element>();
            // Numbering follows the Hashtable's enumeration order, not insertion order: with seq 5
            // and three elements, the elements get 5, 6 and 7 in whatever order they come out.
            foreach (object i in this.m_elementList.Values)
            {
                Element element1 = i as Element;
                element1.Sequence = sequenceID;
                sequenceID++;	// Increase the sequence

                // ActionCount has no setter and is not serialized on its own, so it is written out
                // as an attribute, for example value "3" after three matching addElement calls.
                // The table is cleared below, so each element gets this attribute once.
                AttributeElement att = new AttributeElement("ActionCount", element1.ActionCount.ToString());
                element1.addAtt(att);

                elements.Add(element1);
            }

            Element[] e = elements.ToArray();
            elements.Clear();
            this.m_elementList.Clear();

            return e;
        }

        public int Count
        {
            get
            {
                int elementCount = 0;
                if (m_elementList != null)
                {
                    elementCount = m_elementList.Count;
                }

                return elementCount;
            }
        }
    }
}
