/*
 * Collects usage-tracking records in memory and periodically turns them into XML files that an
 * external program is launched to process. CeeManager is a lazily built singleton that callers use
 * to submit records and to read the feature, sub-feature and registry-based application ID. It
 * owns one CTrackElementWriter, which stamps each record with a session ID and hands it to a
 * CeementWriter. CeementWriter keeps two in-memory buffers guarded by one lock, and its worker
 * thread wakes on a timer, on a full buffer or on application exit to move buffered elements into
 * a temporary XML file. When a transfer is due or that file grows too large, the worker writes a
 * CRC-named .cee file and launches the external executable, with element sequence numbers and the
 * next transfer time persisted through CeeConfig.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Specialized;
using System.Threading;
using taltaVel.CeeWriter.Properties;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Diagnostics;
using System.Text.RegularExpressions;
using taltaVel.ExceptionHandler;
using Microsoft.Win32;




namespace taltaVel.CeeWriter
{
    /// <summary>
    /// Implements both interfaces so the same object can be passed as the sender to
    /// CTrackElementWriter, which reads Feature and SubFeature back through ICeementTracker.
    /// </summary>
    public sealed class CeeManager : ICeementManager, ICeementTracker
    {
        /// <summary>
        /// Shared configuration, read by the static members launchCeement and GetCeeFilePath.
        /// </summary>
        private static CeeConfig m_cfg = CeeConfig.Default;
        /// <summary>
        /// String used as the monitor object in GetInstance; string literals are interned, so every
        /// use refers to the same object.
        /// </summary>
        private static string SHARED_ACCESS = "CeeManagerLock";
        private static CeeManager instance = null;
        /// <summary>
        /// Static and created once in GetInstance, so all callers share a single writer and the
        /// CeementWriter behind it.
        /// </summary>
        private static CTrackElementWriter m_trackElementWriter;

        private ushort MainFrameSubSessionID
        {
            get
            {
                return mainFrameSubSessionID;
            }
            set
            {
                mainFrameSubSessionID = value;
            }
        }
       
        /// <summary>
        /// Reset to 1 whenever RenewCeementSession starts a new session.
        /// </summary>
        private ushort mainFrameSubSessionID = 1;

        private CeeManager()
        {
           
        }
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns></returns>
        public static CeeManager GetInstance()
        {
            // Lazy singleton. The first call also builds the shared CTrackElementWriter, which in
            // turn creates a CeementWriter and starts its worker thread. Monitor.Exit is in a
            // finally block, so an exception thrown during construction releases the lock.
            Monitor.Enter(SHARED_ACCESS);
            try
            {
                if (instance == null)
                {

                    // instance is assigned before the writer is built because the CeementWriter
                    // constructor calls GetInstance again on this thread through SetSessionAttr;
                    // Monitor locks are reentrant, so that nested call returns this object instead
                    // of building another.
                    instance = new CeeManager();
                    m_trackElementWriter = new CTrackElementWriter();
                   
                }
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
            return instance;
        }

        /// <summary>
        /// Launches the ceement.
        /// </summary>
        /// <param name="appName">Name of the app.</param>
        public static void launchCeement(String appName)
        {

            ProcessStartInfo ceeStartInfo = null;
            Process ceeProcess = null;
            try
            {
                // The configured path may contain environment variables; when no file exists at
                // the expanded path, the path is read from the registry value CeePath instead.
                string ceepath = Environment.ExpandEnvironmentVariables(m_cfg.CeeAppPath);
                if (!File.Exists(ceepath))
                {
                    ceepath = GetCeeFilePath();
                }
                else
                {
                    Logger.GetLogHandler().LogInfo("Failed to return Ceement exe : path - " + ceepath);
                }
                Logger.GetLogHandler().LogInfo("Try to Launch Ceement : path - " + Environment.ExpandEnvironmentVariables(ceepath) + " with appName : " + appName);
                ceeStartInfo = new ProcessStartInfo();
                ceeStartInfo.FileName = Environment.ExpandEnvironmentVariables(ceepath);
                // appName becomes the whole argument string of the started program.
                ceeStartInfo.Arguments = appName;
                // Redirecting standard output and error requires UseShellExecute to be false; both
                // streams are then read asynchronously and each line is logged by the handlers
                // below.
                ceeStartInfo.RedirectStandardError = true;
                ceeStartInfo.RedirectStandardOutput = true;
                ceeStartInfo.UseShellExecute = false;
                ceeStartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // Process.Start returns without waiting for the program to finish.
                ceeProcess = Process.Start(ceeStartInfo);
                ceeProcess.ErrorDataReceived += new DataReceivedEventHandler(ceeProcess_ErrorDataReceived);
                ceeProcess.OutputDataReceived += new DataReceivedEventHandler(ceeProcess_OutputDataReceived);
                // Reading begins only after both handlers are attached, so no line is raised
                // before a handler exists.
                ceeProcess.BeginErrorReadLine();
                ceeProcess.BeginOutputReadLine();
            }
            catch (Exception ex)
            {
                // Failures are logged at info level and not rethrown, so callers of launchCeement
                // see no exception from it.
                Logger.GetLogHandler().LogInfo("Error Occured while launching Ceement", ex);
            }
        }

        /// <summary>
        /// Ceeprocess_s the output data received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DataReceivedEventArgs"/> instance containing the event data.</param>
        static void ceeProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // e.Data is null when the stream closes, so the last logged line for a run has an
            // empty value.
            taltaVel.ExceptionHandler.Logger.GetLogHandler().LogInfo("Ceement exe  command Output Data:  - " + e.Data);
        }
        /// <summary>
        /// Ceeprocess_s the error data received.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DataReceivedEventArgs"/> instance containing the event data.</param>
        static void ceeProcess_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Raised once for each line the program writes to standard error.
            taltaVel.ExceptionHandler.Logger.GetLogHandler().LogInfo("Ceement exe  command Error Data:  - " + e.Data);
        }
        /// <summary>
        /// Gets or sets the feature.
        /// </summary>
        /// <value>The feature.</value>
        public string Feature
        {
            // Stored on the shared singleton, so a value set here tags every record
            // CTrackElementWriter builds afterwards, whoever submits it; a null or empty value
            // leaves the Feature attribute out.
            get
            {
                return feature;
            }
            set
            {
                feature = value;
            }
        }
        /// <summary>
        /// Gets or sets the sub feature.
        /// </summary>
        /// <value>The sub feature.</value>
        public string SubFeature
        {
            // Read the same way as Feature; null or empty omits the SubFeature attribute from the
            // record.
            get
            {
                return subfeature;
            }
            set
            {
                subfeature = value;
            }
        }
        /// <summary>
        /// Tracks the ceement.
        /// </summary>
        /// <param name="trackInfo">The track info.</param>
        /// <param name="isAppending">if set to <c>true</c> [is appending].</param>
        public void TrackCeement(CTrackElementInfo trackInfo, bool isAppending)
        {
            // Appending records take the countable path in CeementWriter, where a timestamp
            // already stored at the same buffer slot is kept; other records go to the plain
            // buffer.
            if (isAppending)
            {
                m_trackElementWriter.CreateTrackingRecord(this, trackInfo, true);
            }
            else
            {
                m_trackElementWriter.CreateTrackingRecord(this, trackInfo);
            }
        }
        private string feature = null;
        private string subfeature = null;
        /// <summary>
        /// Reads the registry on every access, since no value is cached; Guid.Empty comes back when
        /// the setup key is absent.
        /// </summary>
        public Guid ApplicationID
        {
            get
            {
                return CheckApplicationID();
            }
        }
        /// <summary>
        /// Renews the ceement session.
        /// </summary>
        /// <returns></returns>
        public bool RenewCeementSession()
        {
            // Called by CeementWriter's worker through RoutineSessionCheck shortly after midnight;
            // a true result makes the writer restart element sequence numbers at 1.
            DateTime currentDT = DateTime.Now;
            DateTime queryDT = m_trackElementWriter.NextDateSessUpdate;
            // Renews once the day NextDateSessUpdate pointed to has come, so a day that was
            // skipped renews on the next check.
            if (queryDT.Date <= currentDT.Date)
            {
                m_trackElementWriter.SessionID = Guid.NewGuid();
                // The next renewal point is one day after now, so a renewal just after midnight
                // puts it at the same time tomorrow, whose Date is tomorrow, and the next night's
                // check renews again.
                m_trackElementWriter.NextDateSessUpdate = currentDT.AddDays(1);
                mainFrameSubSessionID = 1;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Gets the cee file path.
        /// </summary>
        /// <returns></returns>
        private static string GetCeeFilePath()
        {

            string sCeePath = string.Empty;
            // The subkey path comes from configuration and is opened read-only under
            // HKEY_LOCAL_MACHINE; an empty string is returned when the key is absent, and null
            // when CeePath is missing or not a string value.
            RegistryKey rkey = Registry.LocalMachine.OpenSubKey(m_cfg.CeeOptInPath);
            if (rkey != null)
            {
                sCeePath = rkey.GetValue("CeePath") as string;
                rkey.Close();
            }

            return sCeePath;


        }
        /// <summary>
        /// Checks the application ID.
        /// </summary>
        /// <returns></returns>
        private Guid CheckApplicationID()
        {
            Guid returnID = Guid.Empty;
            RegistryKey rkey = null;
            // The key is opened for reading, so a user without write access to it still gets the
            // AppID. A missing or malformed AppID is replaced by a new GUID, which is saved when
            // the user may write the key. If the key is absent, Guid.Empty is returned.
            rkey = Registry.LocalMachine.OpenSubKey(@"Software\MellaDor\Setup Manager");
            if (rkey != null)
            {
                // The as cast yields null for a non-string value, which then counts as missing.
                string checkWinAppID = rkey.GetValue("AppID") as string;
                if (string.IsNullOrEmpty(checkWinAppID) || !IsValidGUID(checkWinAppID))
                {
                    returnID = Guid.NewGuid();
                    try
                    {
                        using (RegistryKey writeKey = Registry.LocalMachine.OpenSubKey(@"Software\MellaDor\Setup Manager", true))
                        {
                            writeKey.SetValue("AppID", returnID);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.GetLogHandler().LogInfo("Ceement CheckApplicationID could not save the AppID", ex);
                    }
                }
                else
                {
                    // Only reached for a string matching IsValidGUID's pattern, which the Guid
                    // constructor accepts.
                    returnID = new Guid(checkWinAppID);
                }
                rkey.Close();
            }
            return returnID;
        }
        /// <summary>
        /// Determines whether the specified STR is guid.
        /// </summary>
        /// <param name="str">The STR.</param>
        /// <returns>
        /// 	<c>true</c> if the specified STR is guid; otherwise, <c>false</c>.
        /// </returns>
        private bool IsValidGUID(string str)
        {
            // Accepts only the plain 8-4-4-4-12 hex form with hyphens, in either letter case; a
            // braced or hyphen-free GUID fails and is replaced by a new one in CheckApplicationID.
            Match match = Regex.Match(str,
                @"^[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}$", RegexOptions.IgnoreCase);
            return match.Success;
        }
    }

    /// <summary>
    /// Holds two buffers, m_ceeElementBuffer for ordinary records and m_countable_ceeElementBuffer
    /// for appending records. Writers and the worker touch these buffers, the config and the tmp
    /// file only while holding the SHARED_ACCESS monitor.
    /// </summary>
    public class CeementWriter
    {
        private string m_appName;
        private CeeConfig m_cfg;
        private CeeElementBuffer m_ceeElementBuffer;
        /// <summary>
        /// Static and interned, so every CeementWriter shares this one lock; the Wait and Pulse
        /// pairing between writers and the worker depends on both using it.
        /// </summary>
        private static string SHARED_ACCESS = "CeeWriterLock";
        private Thread m_workerThread;
        /// <summary>
        /// Set under the lock by ExitHandler, or by the worker when the log directory cannot be
        /// prepared; once set, writers drop new records and the worker leaves its loop.
        /// </summary>
        private bool m_stopWorkerThread;
        /// <summary>
        /// Fixed session attributes built once in the constructor and copied into every new CeeLog.
        /// </summary>
        private Hashtable m_sessionAtts;
        private CeeElementBuffer_Countable m_countable_ceeElementBuffer;

        public CeementWriter()
        {
            m_cfg = CeeConfig.Default;
            // A negative saved sequence marks a first run; the first transfer is then scheduled
            // CeeIntervalInHour hours from now.
            if (m_cfg.NextElementSeq < 0)
            {
                m_cfg.NextTransferTime = DateTime.Now.AddHours(m_cfg.CeeIntervalInHour);
                // The sequence starts at 1 on a first run; later runs continue from the saved one.
                m_cfg.NextElementSeq = 1;
            }
            // Saved before the worker starts, so the first-run values persist even if the process
            // ends before any transfer.
            m_cfg.Save();
            m_ceeElementBuffer = new CeeElementBuffer();
            m_countable_ceeElementBuffer = new CeeElementBuffer_Countable();
            // The plain buffer's Seq mirrors the persisted NextElementSeq; the worker and
            // RoutineSessionCheck set both together after every change.
            m_ceeElementBuffer.Seq = m_cfg.NextElementSeq;
            m_appName = m_cfg.CeeAppID;
            SetSessionAttr();
            m_stopWorkerThread = false;
            m_workerThread = new Thread(new ThreadStart(ScheduledProcess));
            // The worker starts inside the constructor, so it may already be waiting on the lock
            // before the constructor returns.
            m_workerThread.Start();
            // Application.Current is the running WPF application; its Exit event stops the worker
            // through ExitHandler.
            Application.Current.Exit += new ExitEventHandler(ExitHandler);

        }
        /// <summary>
        /// Sets the session attribute.
        /// </summary>
        private void SetSessionAttr()
        {
            m_sessionAtts = new Hashtable();
            m_sessionAtts.Add("applicationid", CeeManager.GetInstance().ApplicationID.ToString());
            m_sessionAtts.Add("brand", UtilitiesHelper.Brand);
            m_sessionAtts.Add("platform", UtilitiesHelper.GetPlatform);
            m_sessionAtts.Add("country", UtilitiesHelper.GetTwoletterCountryCode);
            m_sessionAtts.Add("product cycle", UtilitiesHelper.GetProductCycle);



        }

        /// <summary>
        /// Writes the countable_ element.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="attributes">The attributes.</param>
        private void WriteCountable_Element(String name, String type, NameValueCollection attributes)
        {
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                // Records are dropped without error when the worker has stopped or the user has
                // not opted in.
                if (!m_stopWorkerThread && UtilitiesHelper.GetCeementOptIn)
                {
                    string action = null;
                    string feature = null;
                    if (attributes != null)
                    {

                        action = attributes[TypeTrackInfo.Action.ToString()];
                        feature = attributes[TypeTrackInfo.Feature.ToString()];
                    }
                    // addElement returns the slot for this name, type, action and feature; the
                    // slot may already hold attributes from an earlier record, which the next
                    // lines replace.
                    var index = m_countable_ceeElementBuffer.addElement(name, type, action, feature);

                    if (attributes != null)
                    {
                        // The stored timestamp is read before the attributes are cleared, so the
                        // first record's TrackTimestamp survives while every other attribute takes
                        // the latest values; with no stored timestamp the new one is used.
                        var trackedTimestamp = m_countable_ceeElementBuffer.getElementAtt(index, TypeTrackInfo.TrackTimestamp.ToString());
                        m_countable_ceeElementBuffer.clearElementAtts(index);
                        foreach (String k in attributes.Keys)
                        {
                            if (k.Equals(TypeTrackInfo.TrackTimestamp.ToString()) && !String.IsNullOrEmpty(trackedTimestamp))
                            {
                                m_countable_ceeElementBuffer.addElementAttribute(index, k, trackedTimestamp);
                            }
                            else
                            {
                                // Values are stored XML-escaped; for example a&b is kept as
                                // a&amp;b.
                                m_countable_ceeElementBuffer.addElementAttribute(index, k, SecurityElement.Escape(attributes[k]));
                            }
                        }
                    }

                    // Only the countable buffer's own size is compared here; reaching
                    // MaxElementInBuffer pulses the worker so it flushes before its timer runs
                    // out.
                    if (m_countable_ceeElementBuffer.Count >= m_cfg.MaxElementInBuffer)
                        Monitor.Pulse(SHARED_ACCESS);

                }
            }
            catch (Exception ex)
            {
                Logger.GetLogHandler().LogError("Ceement WriteCountable_Element method failed", ex);
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }

        /// <summary>
        /// Writes the element.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="attributes">The attributes.</param>
        /// <param name="bAppending">if set to <c>true</c> [b appending].</param>
        public void writeElement(String name, String type
            , NameValueCollection attributes, bool bAppending)
        {
            if (bAppending)
                WriteCountable_Element(name, type, attributes);
            else
                writeElement(name, type, attributes);
        }
        /// <summary>
        /// Writes the element.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <param name="attributes">The attributes.</param>
        public void writeElement(String name, String type
            , NameValueCollection attributes)
        {
            ICeeElementSequence ceeElementSeq = null;
            try
            {
                Monitor.Enter(SHARED_ACCESS);
                if (!m_stopWorkerThread && UtilitiesHelper.GetCeementOptIn)
                {
                    // addElement returns the new element's sequence handle, which the attribute
                    // calls use to find it.
                    ceeElementSeq = m_ceeElementBuffer.addElement(name, type);
                    if (attributes != null)
                    {
                        foreach (String k in attributes.Keys)
                        {
                            m_ceeElementBuffer.addElementAttribute(ceeElementSeq, k, SecurityElement.Escape(attributes[k]));
                        }
                    }

                    // Both buffers count toward the limit here. Example: with MaxElementInBuffer
                    // 100, 70 plain and 30 countable elements wake the worker early.
                    if (m_ceeElementBuffer.Count + m_countable_ceeElementBuffer.Count >= m_cfg.MaxElementInBuffer)
                        Monitor.Pulse(SHARED_ACCESS);

                }
            }
            catch (Exception ex)
            {
                Logger.GetLogHandler().LogError("Ceement writeElement method failed", ex);
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }

        /// <summary>
        /// Events the log_ exit handler.
        /// </summary>
        /// <param name="src">The source.</param>
        /// <param name="e">The <see cref="System.Windows.ExitEventArgs"/> instance containing the event data.</param>
        protected void ExitHandler(Object src, ExitEventArgs e)
        {
            try
            {
                // Setting the flag and pulsing under the lock wakes a waiting worker at once.
                // After waking, the worker still runs one pass of its flush logic before the loop
                // test sees the flag, so that pass writes the buffered elements to the tmp file.
                Monitor.Enter(SHARED_ACCESS);
                this.m_stopWorkerThread = true;
                Monitor.Pulse(SHARED_ACCESS);
            }
            finally
            {
                Monitor.Exit(SHARED_ACCESS);
            }
        }
        /// <summary>
        /// Each pass waits under the lock, then does one of three things: when a transfer is due,
        /// it loads the tmp file, adds both buffers and resets the tmp file; when the tmp file
        /// exceeds MaxFileSizeInKB, it does the same without moving the transfer time; otherwise it
        /// appends only the buffered elements to the tmp file. A log loaded this way is validated
        /// and sent after the lock is released.
        /// </summary>
        private void ScheduledProcess()
        {
            DirectoryInfo di = null;
            string tmpFilePath = null;
            try
            {
                di = new DirectoryInfo(Environment.ExpandEnvironmentVariables(m_cfg.CeeLogPath));
                if (!di.Exists)
                    di.Create();

                tmpFilePath = di.FullName + "\\cee.tmp";

            }
            catch (Exception ex)
            {
                // With the flag set here, the loop below is skipped and the worker ends.
                this.m_stopWorkerThread = true;
                Logger.GetLogHandler().LogError("Ceement ScheduledProcess method failed", ex);
            }

            while (!m_stopWorkerThread)
            {
                CeeLog ceeLog = null;

                try
                {
                    Monitor.Enter(SHARED_ACCESS);
                    // Wakes on a Pulse from a writer once the buffers reach MaxElementInBuffer,
                    // from ExitHandler on shutdown, or when WriteIntervalInMin passes. For
                    // example, 5 minutes gives 5 * 60 * 1000 = 300000 ms. The lock is held from
                    // here until the finally block, so writers are blocked while the tmp file is
                    // being rewritten.
                    // The flag is checked under the lock, so a stop that came before the Wait is
                    // not waited out.
                    if (!m_stopWorkerThread)
                        Monitor.Wait(SHARED_ACCESS, m_cfg.WriteIntervalInMin * 60 * 1000);

                    // A set firstBoot forces a transfer on this pass regardless of
                    // NextTransferTime.
                    if (m_cfg.firstBoot || m_cfg.NextTransferTime < DateTime.Now)
                    {
                        int curSeq = 0; int eleCount = 0; int eleCountable = 0;

                        // Sequence example: with NextElementSeq 10, 3 plain and 2 countable
                        // elements, curSeq goes from 10 to 13, the countable buffer is given 13 as
                        // its starting sequence, and the stored value becomes 15.
                        curSeq = m_cfg.NextElementSeq;
                        // The tmp file's accumulated elements become the log that is sent after
                        // the lock is released; a missing or unreadable tmp file yields a fresh
                        // log instead.
                        ceeLog = loadCeeLogFromTmp(tmpFilePath);
                        eleCount = m_ceeElementBuffer.Count;
                        if (eleCount > 0)
                        {
                            ceeLog.addElements(m_ceeElementBuffer.getElements());
                            curSeq += eleCount;
                        }

                        eleCountable = m_countable_ceeElementBuffer.Count;
                        if (eleCountable > 0)
                        {
                            ceeLog.addElements(m_countable_ceeElementBuffer.getElements(curSeq));
                            curSeq += eleCountable;
                        }

                        m_cfg.NextElementSeq = curSeq;
                        m_ceeElementBuffer.Seq = curSeq;
                        CeeLog newCeeLog = createNewCeeLog();
                        // The tmp file is overwritten with an empty log carrying a new start time,
                        // so the next period starts from nothing.
                        saveCeeLogToTmp(newCeeLog, tmpFilePath, false);
                        // The next transfer is scheduled from now, not from the old due time; with
                        // CeeIntervalInHour 24, a transfer made two hours late moves the schedule
                        // two hours later.
                        m_cfg.NextTransferTime = DateTime.Now.AddHours(m_cfg.CeeIntervalInHour);
                        m_cfg.firstBoot = false;
                        m_cfg.Save();
                        Logger.GetLogHandler().LogInfo("Time to send *.cee file ( m_cfg.NextTransferTime < DateTime.Now)  : NextTransferTime - " + m_cfg.NextTransferTime.ToLongDateString());

                    }
                    else if (m_ceeElementBuffer.Count > 0 || m_countable_ceeElementBuffer.Count > 0)
                    {
                        FileInfo fi = new FileInfo(tmpFilePath);
                        int curSeq = 0; int eleCount = 0; int eleCountable = 0;
                        curSeq = m_cfg.NextElementSeq;

                        // Example: MaxFileSizeInKB 512 gives a limit of 524288 bytes, measured on
                        // the file before this pass's elements are added.
                        if (fi.Exists && (fi.Length > (m_cfg.MaxFileSizeInKB * 1024)))
                        {

                            ceeLog = loadCeeLogFromTmp(tmpFilePath);

                            eleCount = m_ceeElementBuffer.Count;
                            if (eleCount > 0)
                            {
                                ceeLog.addElements(m_ceeElementBuffer.getElements());
                                curSeq += eleCount;
                            }

                            eleCountable = m_countable_ceeElementBuffer.Count;
                            if (eleCountable > 0)
                            {
                                ceeLog.addElements(m_countable_ceeElementBuffer.getElements(curSeq));
                                curSeq += eleCountable;
                            }

                            // Unlike the transfer branch, NextTransferTime and firstBoot stay as
                            // they are, so a size-triggered send does not delay the scheduled one.
                            CeeLog newCeeLog = createNewCeeLog();

                            m_cfg.NextElementSeq = curSeq;
                            m_ceeElementBuffer.Seq = curSeq;
                            saveCeeLogToTmp(newCeeLog, tmpFilePath, false);
                            Logger.GetLogHandler().LogInfo("Time to send *.cee file ( (fi.Length > (m_cfg.MaxFileSizeInKB * 1024)))  : filesize - " + fi.Length.ToString());

                        }
                        else
                        {
                            // Only the buffered elements go into a fresh log that is appended to
                            // the existing tmp file; if the file does not exist yet,
                            // saveCeeLogToTmp writes the whole log instead.
                            CeeLog newCeeLog = createNewCeeLog();
                            eleCount = m_ceeElementBuffer.Count;
                            if (eleCount > 0)
                            {
                                newCeeLog.addElements(m_ceeElementBuffer.getElements());
                                curSeq += eleCount;
                            }

                            eleCountable = m_countable_ceeElementBuffer.Count;
                            if (eleCountable > 0)
                            {
                                newCeeLog.addElements(m_countable_ceeElementBuffer.getElements(curSeq));
                                curSeq += eleCountable;
                            }

                            m_cfg.NextElementSeq = curSeq;
                            m_ceeElementBuffer.Seq = curSeq;
                            saveCeeLogToTmp(newCeeLog, tmpFilePath, true);
                        }

                    }
                    // Runs on every pass, still under the lock, after the branches above, so a
                    // session renewal resets the sequence values they just wrote.
                    RoutineSessionCheck();
                }
                finally
                {
                    Monitor.Exit(SHARED_ACCESS);
                }

                // Runs outside the lock, so writers can keep adding records while validation, the
                // .cee write and the launch take place.
                if (ceeLog != null)
                {
                    taltaVel.ExceptionHandler.Logger.GetLogHandler().LogInfo("Start Ceement file send routine....");
                    try
                    {

                        //try to do schema validation
                        if (m_cfg.DoSchemaValidation)
                        {
                            taltaVel.ExceptionHandler.Logger.GetLogHandler().LogInfo("Start doing Ceement Schema validation...");
                            using (SchemaValidater sv = new SchemaValidater())
                            {
                                // The schema file CeeLog.xsd is looked up next to this assembly,
                                // not in the working directory.
                                sv.ValidateSchema(ceeLog, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\CeeLog.xsd");

                                if (!sv.ValidationPassed)
                                {
                                    ceeLog = null;
                                    taltaVel.ExceptionHandler.Logger.GetLogHandler().LogInfo("Ceement Schema validation failed! Failure information: " + Environment.NewLine);
                                    foreach (string s in sv.ValidationError)
                                        taltaVel.ExceptionHandler.Logger.GetLogHandler().LogInfo(string.Format("{0}{1}", s, Environment.NewLine));
                                    break;
                                }
                            }
                            taltaVel.ExceptionHandler.Logger.GetLogHandler().LogInfo("Ceement Schema validation passed!");
                        }


                        //send ordered log to cee
                        if (UtilitiesHelper.GetCeementOptIn)
                        {
                            // Opt-in is checked again at send time; when it is off, the loaded log
                            // is not written and the program is not launched.
                            String endDateTime = String.Format("{0:MM/dd/yyyy HH:mm:ss UTC}", DateTime.Now.ToUniversalTime());
                            ceeLog.addSessionAttribute("end", endDateTime);
                            // A null Elements array skips the file write, but the external program
                            // is still launched.
                            if (ceeLog.Elements != null)
                            {
                                saveToCeeFile(ceeLog);
                            }
                            CeeManager.launchCeement(m_appName);
                        }
                    }
                    catch (Exception e)
                    {
                        taltaVel.ExceptionHandler.Logger.GetLogHandler().LogInfo("Ceement ScheduledProcess method failed", e);
                    }

                }
            }
        }

        /// <summary>
        /// The check passes only during the first WriteIntervalInMin minutes after midnight.
        /// Example: with 5 minutes, at 00:03 the time minus 5 minutes falls on the previous day,
        /// before midnight, so it passes; at 00:10 that is 00:05, not before midnight, so it fails.
        /// The worker waits at most that long between passes, so a pass can fall inside the window.
        /// </summary>
        private void RoutineSessionCheck()
        {
            DateTime time = DateTime.Now;
            DateTime uptime = time.Date;
            ICeementManager cm;
            if ((DateTime.Now.AddMinutes((-1 * m_cfg.WriteIntervalInMin)) < uptime) && (DateTime.Now > uptime))
            {
                cm = CeeManager.GetInstance();
                if (cm != null)
                {
                    // When a new session starts, numbering restarts at 1 both in the config and in
                    // the plain buffer; the config is saved the next time saveCeeLogToTmp or the
                    // transfer branch runs.
                    if (cm.RenewCeementSession())
                    {
                        m_cfg.NextElementSeq = 1;
                        m_ceeElementBuffer.Seq = 1;
                    }

                }

            }
        }

        /// <summary>
        /// The tmp file holds a comment line and then the serialized log. Appending steps back from
        /// the end of the file, writes each new element and its attributes as raw XML lines over
        /// the tail, and writes the closing &lt;/payload&gt; tag again. Overwriting serializes the
        /// whole log without the default xsi and xsd namespace declarations. Both paths copy the
        /// plain buffer's Seq into NextElementSeq and save the config. Nothing is written without
        /// opt-in, and exceptions are only logged.
        /// </summary>
        private void saveCeeLogToTmp(CeeLog ceeLog, string tmpFilePath, bool isAppend)
        {
            try
            {
                if (UtilitiesHelper.GetCeementOptIn)
                {
                    FileInfo fi = new FileInfo(tmpFilePath);
                    if (fi.Exists && isAppend == true)
                    {
                        // An empty element list leaves the file untouched and also skips the
                        // config save.
                        if (ceeLog.Elements.Length > 0)
                        {
                            using (StreamWriter sw = new StreamWriter(new FileStream(tmpFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Write)))
                            {
                                sw.BaseStream.Seek(-11, SeekOrigin.End);
                                foreach (Element element in ceeLog.Elements)
                                {
                                    sw.WriteLine("  <element name=\"{0}\" type=\"{1}\" sequence-id=\"{2}\">", element.Name, element.Type, element.Sequence);
                                    for (int i = 0; i < element.Attributes.Length; i++)
                                    {
                                        sw.WriteLine("    <attribute name=\"{0}\" value=\"{1}\"/>", element.Attributes[i].Name, element.Attributes[i].Value);
                                    }
                                    sw.WriteLine("  </element>");
                                }
                                sw.Write("</payload>");
                                sw.Close();
                                m_cfg.NextElementSeq = m_ceeElementBuffer.Seq;
                                m_cfg.Save();
                            }
                        }
                    }
                    else
                    {
                        using (StreamWriter tmpWriter = new StreamWriter(tmpFilePath))
                        {
                            // This comment line is why loadCeeLogFromTmp skips one line before
                            // deserializing.
                            tmpWriter.WriteLine("<!--" + m_cfg.Comment + "-->");
                            XmlSerializer ceeLogSerializer = new XmlSerializer(typeof(CeeLog));
                            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                            namespaces.Add("", "");
                            ceeLogSerializer.Serialize(tmpWriter, ceeLog, namespaces);
                            tmpWriter.Close();
                            m_cfg.NextElementSeq = m_ceeElementBuffer.Seq;
                            m_cfg.Save();
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.GetLogHandler().LogInfo("ceement saveCeeLogToTmp method failed", ex);
            }

        }

        /// <summary>
        /// Skips the first line, then deserializes the rest as a CeeLog. A missing file or any read
        /// or parse error yields a fresh log from createNewCeeLog, so callers get a log to add to
        /// rather than an exception.
        /// </summary>
        private CeeLog loadCeeLogFromTmp(string tmpFilePath)
        {
            CeeLog tmpCeeLog = null;

            try
            {
                FileInfo tmpFi = new FileInfo(tmpFilePath);
                if (tmpFi.Exists)
                {
                    using (StreamReader tmpReader = new StreamReader(tmpFilePath))
                    {
                        tmpReader.ReadLine();
                        XmlSerializer tmpCeeLogSerializer = new XmlSerializer(typeof(CeeLog));
                        tmpCeeLog = tmpCeeLogSerializer.Deserialize(tmpReader) as CeeLog;
                        tmpReader.Close();
                    }
                }
                else
                    tmpCeeLog = createNewCeeLog();
            }
            catch (Exception e)
            {
                tmpCeeLog = createNewCeeLog();
                Logger.GetLogHandler().LogInfo("ceement loadCeeLogFromTmp method failed", e);

            }
            return tmpCeeLog;
        }

        /// <summary>
        /// Each new log carries version, a UTC start time and the fixed attributes from
        /// m_sessionAtts; Hashtable enumeration order is unspecified, so those follow in no fixed
        /// order.
        /// </summary>
        private CeeLog createNewCeeLog()
        {
            CeeLog ceeLog = new CeeLog(m_appName);
            ceeLog.addSessionAttribute("version", UtilitiesHelper.Version);
            String sessStartDateTime = String.Format("{0:MM/dd/yyyy HH:mm:ss UTC}", DateTime.Now.ToUniversalTime());
            ceeLog.addSessionAttribute("start", sessStartDateTime);
            foreach (String k in m_sessionAtts.Keys)
            {
                ceeLog.addSessionAttribute(k, (string)m_sessionAtts[k]);
            }
            return ceeLog;
        }

        /// <summary>
        /// Serializes the log, replaces its first line with a fixed utf-8 declaration in a buffered
        /// memory stream, computes a CRC32 over that buffer, and copies it line by line into
        /// CeeLogPath using the CRC as the file name. Example: a CRC of 305419896 gives
        /// 305419896.cee; an identical log yields the same name and overwrites the earlier file.
        /// </summary>
        public void saveToCeeFile(CeeLog ceeLog)
        {
            String ceeLogPath = Environment.ExpandEnvironmentVariables(m_cfg.CeeLogPath);
            using (MemoryStream ms = serializeCeeLog(ceeLog))
            using (StreamReader msReader = new StreamReader(ms))
            using (Stream mem = new System.IO.MemoryStream())
            using (Stream bufMem = new System.IO.BufferedStream(mem))
            using (StreamWriter bufWriter = new StreamWriter(bufMem))
            {
                msReader.ReadLine();
                createCeeStream(msReader, bufWriter);
                // The buffer is rewound before the CRC so the checksum covers the whole stream,
                // and again afterward so the copy below starts at the beginning.
                bufMem.Seek(0, SeekOrigin.Begin);
                CRC32Util crc = new CRC32Util();
                long cRC32Code = crc.getCRC32(bufMem as System.IO.BufferedStream);
                bufMem.Seek(0, System.IO.SeekOrigin.Begin);

                StreamWriter ceeWriter = null;
                StreamReader ceeReader = null;

                try
                {
                    ceeWriter = new StreamWriter(ceeLogPath + @"\" + cRC32Code + ".cee");
                    ceeReader = new StreamReader(bufMem);
                    string ceeLine = null;
                    while ((ceeLine = ceeReader.ReadLine()) != null)
                        ceeWriter.WriteLine(ceeLine);

                    Logger.GetLogHandler().LogInfo("Create *.cee file  : path - " + ceeLogPath + @"\" + cRC32Code + ".cee ");
                    ceeWriter.Close();
                }
                finally
                {
                    if (ceeWriter != null)
                    {
                        try
                        {
                            ceeWriter.Close();
                        }
                        catch (Exception ex)
                        {
                            Logger.GetLogHandler().LogInfo("ceement saveToCeeFile method failed", ex);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// The stream is rewound so the caller reads from the start; the caller disposes it.
        /// </summary>
        private MemoryStream serializeCeeLog(CeeLog ceeLog)
        {

            MemoryStream ms = new MemoryStream();

            XmlSerializer ceeLogSerializer = new XmlSerializer(typeof(CeeLog));
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            namespaces.Add("", "");
            ceeLogSerializer.Serialize(ms, ceeLog, namespaces);
            ms.Seek(0, System.IO.SeekOrigin.Begin);

            return ms;
        }

        private void createCeeStream(StreamReader ceeLogReader, StreamWriter ceeStreamWriter)
        {
            ceeStreamWriter.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");

            string line;
            while ((line = ceeLogReader.ReadLine()) != null)
                ceeStreamWriter.WriteLine(line);
            // Flush pushes the writer's buffered text into the underlying stream; without it
            // saveToCeeFile would compute the CRC over an incomplete buffer.
            ceeStreamWriter.Flush();
        }


    }


    /// <summary>
    /// Holds the session ID that stamps each record and the date of the next session renewal, and
    /// turns a CTrackElementInfo plus the sender's feature values into the name and value set its
    /// CeementWriter stores.
    /// </summary>
    public class CTrackElementWriter
    {


        public Guid SessionID
        {
            get
            {
                return sessionID;
            }
            set
            {
                sessionID = value;
            }
        }
        /// <summary>
        /// A new ID per writer; RenewCeementSession replaces it at most once a day.
        /// </summary>
        private Guid sessionID = Guid.NewGuid();



        public DateTime NextDateSessUpdate
        {
            get
            {
                return nextDateSessUpdate;
            }
            set
            {
                nextDateSessUpdate = value;
            }
        }
        /// <summary>
        /// Starts one day ahead, so the first renewal happens no earlier than the next calendar
        /// day.
        /// </summary>
        private DateTime nextDateSessUpdate = DateTime.Now.AddDays(1);

        private CeementWriter objCeeWriter;
        /// <summary>
        /// Initializes a new instance of the <see cref="CTrackElementWriter"/> class.
        /// </summary>
        public CTrackElementWriter()
        {
            // Building the writer starts its worker thread and registers it for application exit.
            objCeeWriter = new CeementWriter();
        }
        /// <summary>
        /// Creates the tracking record.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="trackInfo">The track info.</param>
        /// <param name="bAppending">if set to <c>true</c> [b appending].</param>
        public void CreateTrackingRecord(object sender, CTrackElementInfo trackInfo, bool bAppending)
        {

            // The sender must implement ICeementTracker; CeeManager passes itself.
            ICeementTracker ceetracker = sender as ICeementTracker;

            NameValueCollection sessiontracker = new NameValueCollection();
            sessiontracker.Add(TypeTrackInfo.SessionID.ToString(), SessionID.ToString());
            if (!String.IsNullOrEmpty(ceetracker.Feature))
            {
                sessiontracker.Add(TypeTrackInfo.Feature.ToString(), ceetracker.Feature);
            }

            if (!String.IsNullOrEmpty(ceetracker.SubFeature))
            {
                sessiontracker.Add(TypeTrackInfo.SubFeature.ToString(), ceetracker.SubFeature);
            }

            if (!String.IsNullOrEmpty(trackInfo.TouchPoint))
            {
                sessiontracker.Add(TypeTrackInfo.TouchPoint.ToString(), trackInfo.TouchPoint);
            }
            if (trackInfo.Action != null)
            {
                sessiontracker.Add(TypeTrackInfo.Action.ToString(), trackInfo.Action.ToString());
            }
            // NameValueCollection.Add keeps earlier values for a repeated key, and the indexer
            // returns them comma-joined; a Feature of A plus a KeyValuePairs entry Feature with
            // value B reads back as A,B.
            foreach (string key in trackInfo.KeyValuePairs.Keys)
            {
                sessiontracker.Add(key, trackInfo.KeyValuePairs[key]);
            }
            // Added last on every record, formatted as month/day/year with 24-hour time in UTC
            // followed by the literal text UTC; in the countable path a timestamp already stored
            // at the slot wins over this one.
            sessiontracker.Add(TypeTrackInfo.TrackTimestamp.ToString(), String.Format("{0:MM/dd/yyyy HH:mm:ss UTC}", trackInfo.TrackTimestamp.ToUniversalTime()));
            if (bAppending)
                ObjCeeWriter.writeElement(trackInfo.ElementName, trackInfo.ElementType, sessiontracker, bAppending);
            else
                ObjCeeWriter.writeElement(trackInfo.ElementName, trackInfo.ElementType, sessiontracker);

        }

        /// <summary>
        /// Creates the tracking record.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="trackInfo">The track info.</param>
        public void CreateTrackingRecord(object sender, CTrackElementInfo trackInfo)
        {
            // Same as the three-argument overload with bAppending false, so the record goes to the
            // plain buffer.
            CreateTrackingRecord(sender, trackInfo, false);
        }

        /// <summary>
        /// Gets the obj cee writer.
        /// </summary>
        /// <value>The obj cee writer.</value>
        public CeementWriter ObjCeeWriter
        {
            get
            {
                if (objCeeWriter == null)
                {
                    objCeeWriter = new CeementWriter();
                }
                return objCeeWriter;
            }
        }
    }
}
