/*
 * Validates CeeLog objects against the CeeLog.xsd found beside the library. SchemaValidater
 * reports through ValidationPassed and a list of messages. A log shaped like the writer's output
 * passes; one with no session info and a nameless element fails with messages; and a missing
 * schema file fails with no messages.
 */
using System;
using System.IO;
using Xunit;

namespace taltaVel.CeeWriter.Tests
{
    public class SchemaValidaterTests
    {
        /// <summary>
        /// The schema that the library ships beside CeeWriter.dll.
        /// </summary>
        private static readonly string SchemaPath = Path.Combine(
            Path.GetDirectoryName(typeof(SchemaValidater).Assembly.Location), "CeeLog.xsd");

        /// <summary>
        /// Builds a log the way CeementWriter does: session attributes, then the plain elements
        /// and the countable ones numbered after them.
        /// </summary>
        [Fact]
        public void ALogBuiltLikeTheWriterPasses()
        {
            CeeLog ceeLog = new CeeLog("SetupManager");
            ceeLog.addSessionAttribute("version", "1.0");
            ceeLog.addSessionAttribute("start", "12/14/2026 09:00:00 UTC");
            ceeLog.addSessionAttribute("applicationid", Guid.NewGuid().ToString());

            CeeElementBuffer buffer = new CeeElementBuffer();
            // The null name goes through the buffer, which gives it back as an empty string.
            ICeeElementSequence seq = buffer.addElement(null, "Window");
            buffer.addElementAttribute(seq, "TouchPoint", "Launch Windows Backup");
            CeeElementBuffer_Countable countable = new CeeElementBuffer_Countable();
            int hash = countable.addElement("Link", "Window", "Click", null);
            countable.addElementAttribute(hash, "Action", "Click");
            ceeLog.addElements(buffer.getElements());
            // Numbering starts at 2 because the plain buffer's single element took 1. This mirrors
            // how the writer keeps the two sets of sequences from overlapping.
            ceeLog.addElements(countable.getElements(2));

            // SchemaValidater is disposable, so each test wraps it in a using block.
            using (SchemaValidater sv = new SchemaValidater())
            {
                sv.ValidateSchema(ceeLog, SchemaPath);
                // Both checks are needed, because a failure can come with an empty message list.
                Assert.Empty(sv.ValidationError);
                Assert.True(sv.ValidationPassed);
            }
        }

        /// <summary>
        /// No session info, so the element stands first, and the element has no name.
        /// </summary>
        [Fact]
        public void ALogThatBreaksTheSchemaFailsWithItsMessages()
        {
            CeeLog ceeLog = new CeeLog();
            ceeLog.addElements(new[] { new Element(null, "Window", 1) });

            using (SchemaValidater sv = new SchemaValidater())
            {
                sv.ValidateSchema(ceeLog, SchemaPath);
                Assert.False(sv.ValidationPassed);
                // The check only needs at least one message to mention "element".
                Assert.Contains(sv.ValidationError, m => m.Contains("element"));
            }
        }

        [Fact]
        public void AMissingSchemaFails()
        {
            using (SchemaValidater sv = new SchemaValidater())
            {
                sv.ValidateSchema(new CeeLog("SetupManager"), Path.Combine(Path.GetTempPath(), "missing", "CeeLog.xsd"));
                // A missing schema gives ValidationPassed false with no messages, so an empty
                // message list alone does not mean success.
                Assert.False(sv.ValidationPassed);
                Assert.Empty(sv.ValidationError);
            }
        }
    }
}
