/*
 * Drives a writer through its flush path by hand. First it records with opt-in off and then on.
 * Next it saves a plain log and then a countable log to one tmp file, with the flag false and then
 * true, and loads them back as a single log. Finally it writes the .cee file, whose name must be
 * the CRC32 of its bytes. The registry opt-in and the CeeLogPath of the shared CeeConfig.Default
 * outlive the test, so the finally block restores both and deletes the temp folder.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Win32;
using taltaVel.CeeWriter.Properties;
using Xunit;

namespace taltaVel.CeeWriter.Tests
{
    /// <summary>
    /// The constructor hooks the WPF Application and starts the worker, so the writer is made
    /// without it and given the fields the constructor sets; the worker's steps are called as
    /// ScheduledProcess calls them.
    /// </summary>
    public class CeementWriterTests
    {
        private const string SDPAppKey = @"SOFTWARE\MellaDor\SDPApp";

        private static void SetField(object target, string name, object value)
        {
            // Fields are found by name at run time, so renaming one breaks this test only when it
            // runs, not when it compiles.
            typeof(CeementWriter).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        private static object Call(object target, string name, params object[] args)
        {
            // Invoke wraps any exception the method throws in a TargetInvocationException. A
            // lookup by name alone also fails if the method is overloaded.
            return typeof(CeementWriter).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        private static NameValueCollection Attributes(string action, string touchPoint)
        {
            NameValueCollection attributes = new NameValueCollection();
            attributes.Add("Action", action);
            attributes.Add("TouchPoint", touchPoint);
            return attributes;
        }

        private static void SetOptIn(int value)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SDPAppKey))
            {
                // HPSettingsManager counts only an int value of 1 as opted in, so the value is
                // written as a DWord and not as a string.
                key.SetValue("ProductImprovement", value, RegistryValueKind.DWord);
            }
        }

        [Fact]
        public void FlushedElementsSurviveTheTmpFileAndTheCeeFileIsNamedByItsCrc()
        {
            // Skips the constructor, which hooks WPF and starts the worker. The three fields that
            // the constructor sets are filled in by hand below.
            CeementWriter writer = (CeementWriter)FormatterServices.GetUninitializedObject(typeof(CeementWriter));
            CeeConfig cfg = CeeConfig.Default;
            CeeElementBuffer buffer = new CeeElementBuffer();
            CeeElementBuffer_Countable countable = new CeeElementBuffer_Countable();
            SetField(writer, "m_cfg", cfg);
            SetField(writer, "m_ceeElementBuffer", buffer);
            SetField(writer, "m_countable_ceeElementBuffer", countable);
            string folder = Path.Combine(Path.GetTempPath(), "ceelog-" + Guid.NewGuid().ToString("N"));
            string tmpFile = Path.Combine(folder, "cee.tmp");
            // CeeConfig.Default is shared, so its path is saved here and restored in the finally
            // block.
            string oldLogPath = cfg.CeeLogPath;
            Directory.CreateDirectory(folder);
            try
            {
                // Nothing is recorded before the user opts in.
                SetOptIn(0);
                // With opt-in at 0 the element is expected to be dropped, so the plain buffer
                // stays empty.
                writer.writeElement("Link", "Window", Attributes("Click", "Help"));
                Assert.Equal(0, buffer.Count);

                SetOptIn(1);
                writer.writeElement("Link", "Window", Attributes("Click", "Help"));
                CeeLog first = new CeeLog("SetupManager");
                first.addSessionAttribute("version", "1.0");
                first.addElements(buffer.getElements());
                // The false flag starts the tmp file with the first log, which carries the version
                // session attribute and element 1.
                Call(writer, "saveCeeLogToTmp", first, tmpFile, false);

                // The true argument sends the element to the countable buffer, where these two
                // identical writes merge into one element.
                writer.writeElement("Link", "Window", Attributes("Open", "Backup"), true);
                writer.writeElement("Link", "Window", Attributes("Open", "Backup"), true);
                CeeLog second = new CeeLog("SetupManager");
                // Numbering from buffer.Seq continues after the plain elements. The plain element
                // took 1, so Seq is 2, the merged element gets 2, and the loaded sequences are 1
                // and 2.
                second.addElements(countable.getElements(buffer.Seq));
                // The true flag adds to the existing tmp file. The load below expects one log with
                // the first save's session and both elements.
                Call(writer, "saveCeeLogToTmp", second, tmpFile, true);

                CeeLog loaded = (CeeLog)Call(writer, "loadCeeLogFromTmp", tmpFile);

                Assert.Equal("1.0", loaded.SessionInfo.Attributes.Single().Value);
                Assert.Equal(new[] { 1, 2 }, loaded.Elements.Select(e => e.Sequence));
                Assert.Equal("Help", loaded.Elements[0].GetAttValue("TouchPoint"));
                Assert.Equal("Backup", loaded.Elements[1].GetAttValue("TouchPoint"));
                // The count of 2 comes from the two identical Open/Backup writes.
                Assert.Equal("2", loaded.Elements[1].GetAttValue("ActionCount"));

                // Points the output at the temp folder, so that Single finds exactly the one file
                // this save wrote.
                cfg.CeeLogPath = folder;
                writer.saveToCeeFile(loaded);
                string ceeFile = Directory.GetFiles(folder, "*.cee").Single();
                byte[] content = File.ReadAllBytes(ceeFile);
                // The file name is the decimal text of the CRC32 of the file's full bytes, and the
                // content opens with a UTF-8 XML declaration.
                Assert.Equal(new CRC32Util().getCRC32(content).ToString(), Path.GetFileNameWithoutExtension(ceeFile));
                Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", File.ReadAllText(ceeFile));
            }
            finally
            {
                cfg.CeeLogPath = oldLogPath;
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SDPAppKey, true))
                {
                    key.DeleteValue("ProductImprovement", false);
                }
                Directory.Delete(folder, true);
            }
        }
    }
}
