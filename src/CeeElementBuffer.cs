/*
 * Collects tracking elements in insertion order and numbers each one with a running sequence that
 * starts at 1 and keeps counting across drains. addElement returns a handle holding the element's
 * list position, addElementAttribute uses that handle to attach name/value pairs, and getElements
 * hands back the elements and empties the list. Positions restart at 0 after each drain: two adds
 * give sequences 1 and 2 at positions 0 and 1, and after getElements the next add gets sequence 3
 * at position 0.
 */
using System.Collections.Generic;

namespace taltaVel.CeeWriter
{
    public class CeeElementBuffer
    {
        private List<Element> m_elementList;
        private int m_elementSeq;

        public CeeElementBuffer()
        {
            this.m_elementSeq = 1;	// Sequence from 1
        }

        /// <summary>
        /// A null name or value is stored as an empty string; a handle whose position is outside
        /// the current list makes the list indexer throw.
        /// </summary>
        public void addElementAttribute(ICeeElementSequence seq, string name, string value)
        {
            if (name == null)
            {
                name = "";
            }
            if (value == null)
            {
                value = "";
            }

            AttributeElement att = new AttributeElement(name, value);
            this.m_elementList[seq.getValue()].addAtt(att);
        }

        public ICeeElementSequence addElement(string name, string type)
        {
            if (this.m_elementList == null)
            {
                this.m_elementList = new List<Element>();
            }

            if (name == null)
            {
                name = "";
            }
            if (type == null)
            {
                type = "";
            }

            Element e = new Element(name, type, m_elementSeq);

            this.m_elementList.Add(e);
            // The handle records the new element's list position, the count after Add minus one,
            // not its sequence number.
            CeeElementSequenceImpl ceeElementSequenceImpl = new CeeElementSequenceImpl(this.m_elementList.Count - 1);

            this.m_elementSeq++;
            return ceeElementSequenceImpl;
        }

        public Element[] getElements()
        {
            Element[] e = this.m_elementList.ToArray();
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

        /// <summary>
        /// Lets callers read or reset the next sequence number to be handed out.
        /// </summary>
        public int Seq
        {
            get
            {
                return m_elementSeq;
            }
            set
            {
                m_elementSeq = value;
            }
        }

        private class CeeElementSequenceImpl : ICeeElementSequence
        {
            private int m_index;

            public CeeElementSequenceImpl(int index)
            {
                this.m_index = index;
            }

            public int getValue()
            {
                return m_index;
            }
        }
    }
}
