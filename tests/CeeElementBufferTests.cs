/*
 * Tests the two element buffers that CeementWriter fills. The plain buffer numbers elements from
 * its Seq and ties attributes to the handle that addElement returns. The countable buffer merges
 * identical adds into one element that carries an action count. Both hand their elements over
 * through getElements, which leaves Count at zero.
 */
using System.Linq;
using Xunit;

namespace taltaVel.CeeWriter.Tests
{
    public class CeeElementBufferTests
    {
        [Fact]
        public void SequenceIdsRiseFromSeqAndAttributesLandOnTheirElement()
        {
            CeeElementBuffer buffer = new CeeElementBuffer();
            // Seq is the next sequence id. Setting it to 10 makes the first element 10, and after
            // two adds Seq stands at 12.
            buffer.Seq = 10;
            ICeeElementSequence first = buffer.addElement("MainWindow", "Window");
            // A null name and a null type are accepted, and the assertions below expect the name
            // back as an empty string.
            ICeeElementSequence second = buffer.addElement(null, null);
            buffer.addElementAttribute(second, "TouchPoint", "Help");
            // A null attribute value is expected to be kept as an empty string, and it is the only
            // attribute on the first element.
            buffer.addElementAttribute(first, "Action", null);

            Element[] elements = buffer.getElements();

            Assert.Equal(new[] { 10, 11 }, elements.Select(e => e.Sequence));
            Assert.Equal("Window", elements[0].Type);
            Assert.Equal("", elements[1].Name);
            Assert.Equal("", elements[0].GetAttValue("Action"));
            Assert.Single(elements[0].Attributes);
            Assert.Equal("Help", elements[1].GetAttValue("TouchPoint"));
            Assert.Equal(12, buffer.Seq);
            // getElements empties the buffer, so Count falls to zero after the hand-over.
            Assert.Equal(0, buffer.Count);
        }

        [Fact]
        public void CountableMergesRepeatsAndNumbersFromTheGivenSeq()
        {
            CeeElementBuffer_Countable buffer = new CeeElementBuffer_Countable();
            // Three identical adds return the same int key, giving one element whose ActionCount
            // ends at 3. Changing only the last argument gives a second key.
            int click = buffer.addElement("Link", "Window", "Click", "Printer Gadget");
            Assert.Equal(click, buffer.addElement("Link", "Window", "Click", "Printer Gadget"));
            Assert.Equal(click, buffer.addElement("Link", "Window", "Click", "Printer Gadget"));
            int other = buffer.addElement("Link", "Window", "Click", "Backup Gadget");
            Assert.NotEqual(click, other);
            buffer.addElementAttribute(click, "TrackTimestamp", "first");
            Assert.Equal(2, buffer.Count);

            // getElements(5) numbers the two merged elements 5 and 6. The test sorts them so that
            // it does not depend on which element gets which number.
            Element[] elements = buffer.getElements(5).OrderBy(e => e.Sequence).ToArray();

            Assert.Equal(new[] { 5, 6 }, elements.Select(e => e.Sequence));
            // The three adds show up both as the ActionCount property and as the attribute "3",
            // and the attribute added by key survives the merge.
            Element merged = elements.Single(e => e.ActionCount == 3);
            Assert.Equal("3", merged.GetAttValue("ActionCount"));
            Assert.Equal("first", merged.GetAttValue("TrackTimestamp"));
            Assert.Equal("1", elements.Single(e => e != merged).GetAttValue("ActionCount"));
            Assert.Equal(0, buffer.Count);
        }
    }
}
