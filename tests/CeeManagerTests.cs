/*
 * Tests CeeManager without building the WPF-bound writer, either through its private constructor
 * or by planting an uninitialized CTrackElementWriter in its static field. It checks how the
 * application id in HKLM is repaired and reread, that a failed GetInstance does not block a later
 * call on another thread, and that the session renews only once per due day.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Microsoft.Win32;
using Xunit;

namespace taltaVel.CeeWriter.Tests
{
    /// <summary>
    /// GetInstance builds a writer that hooks the WPF Application, so the manager is made with its
    /// private constructor here.
    /// </summary>
    public class CeeManagerTests
    {
        private const string SetupManagerKey = @"Software\MellaDor\Setup Manager";

        private static CeeManager NewManager()
        {
            // Passing true lets Activator call the private parameterless constructor. This skips
            // GetInstance and the writer that hooks WPF.
            return (CeeManager)Activator.CreateInstance(typeof(CeeManager), true);
        }

        [Fact]
        public void ApplicationIdReplacesAMalformedIdAndKeepsIt()
        {
            // Records whether the key existed, so cleanup deletes the key itself only when this
            // test created it.
            bool existed = Registry.LocalMachine.OpenSubKey(SetupManagerKey) != null;
            CeeManager manager = NewManager();
            try
            {
                // Only the plain 8-4-4-4-12 form is valid, so a braced id is replaced.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SetupManagerKey))
                {
                    // Guid.ToString() gives the plain 8-4-4-4-12 form, so wrapping it in braces
                    // makes a value that the getter must reject and replace.
                    key.SetValue("AppID", "{" + Guid.NewGuid() + "}");
                }
                // The new id is expected to be written back in plain form and returned unchanged
                // on the next read.
                Guid id = manager.ApplicationID;

                Assert.NotEqual(Guid.Empty, id);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SetupManagerKey))
                {
                    Assert.Equal(id.ToString(), key.GetValue("AppID"));
                }
                Assert.Equal(id, manager.ApplicationID);
            }
            finally
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SetupManagerKey, true))
                {
                    key.DeleteValue("AppID", false);
                }
            }
            // With the key removed, the id is expected to read as Guid.Empty. A key that existed
            // before is left alone so that other values in it survive.
            if (!existed)
            {
                Registry.LocalMachine.DeleteSubKey(SetupManagerKey, false);
                Assert.Equal(Guid.Empty, manager.ApplicationID);
            }
        }

        [Fact]
        public void GetInstanceReleasesItsLockWhenTheWriterCannotBeBuilt()
        {
            // The writer needs WPF, which is not here, so building it throws on this thread.
            Assert.ThrowsAny<Exception>(() => CeeManager.GetInstance());

            CeeManager other = null;
            // The second call must come from another thread. A lock left held by the failed call
            // would still let the same thread re-enter it but would block any other thread, so
            // Join would time out after 5 seconds.
            Thread caller = new Thread(() => other = CeeManager.GetInstance());
            // A background thread cannot keep the test process alive if the call hangs.
            caller.IsBackground = true;
            caller.Start();

            Assert.True(caller.Join(5000));
            Assert.NotNull(other);
        }

        [Fact]
        public void SessionRenewsOnceOnTheDayItIsDue()
        {
            // GetUninitializedObject creates the writer without running its constructor. The
            // writer is then placed in the static field that the manager's renewal reads.
            CTrackElementWriter trackWriter = (CTrackElementWriter)FormatterServices.GetUninitializedObject(typeof(CTrackElementWriter));
            typeof(CeeManager).GetField("m_trackElementWriter", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, trackWriter);
            Guid session = Guid.NewGuid();
            trackWriter.SessionID = session;
            // Because the session is due now, the first call renews it: it gets a new SessionID
            // and the next date moves to tomorrow. The second call sees tomorrow's date and
            // returns false.
            trackWriter.NextDateSessUpdate = DateTime.Now;
            CeeManager manager = NewManager();

            Assert.True(manager.RenewCeementSession());
            Assert.NotEqual(session, trackWriter.SessionID);
            Assert.Equal(DateTime.Today.AddDays(1), trackWriter.NextDateSessUpdate.Date);
            Assert.False(manager.RenewCeementSession());
        }
    }
}
