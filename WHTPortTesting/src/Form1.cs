/*
 * Runs an open/close stress test on a set of ports, either numbered COM ports through SerialPort
 * or Bluetooth devices through the 32feet library. Start parses the user's list into
 * PortsUnderTest, binds it to the grid, and for Bluetooth matches discovered devices into a
 * parallel list in the same order. It then launches worker threads that each run TestPort: claim
 * an unlocked port under LockObject, wait out the minimum closed period, open with retries, hold,
 * close, release, and move on. Shared flags RunTask and TestingPaused, set from the UI, steer
 * every worker, while ThreadCount keeps a new Start from running until all workers have exited.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using _bririro_CSharpGenLib.Intro_Component;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using System.ComponentModel;

namespace WHTPortTesting
{
    public partial class Form1 : TortavikMainForm
    {
        #region Class Atributes...

        /// <summary>
        /// Used when sleeping / delaying within threads, rather than sleep for a long time in a single call, split the sleep into several smaller sleeps
        /// and check the 'RunTask' variable each time around. This is to allow the threads to abort when the user presses 'Stop' rather than continue to wait...
        /// </summary>
        private const int SleepMaxDuration = 100;
        /// <summary>
        /// Only one help window is kept; each click disposes the previous one before showing a new
        /// one.
        /// </summary>
        private FormInfoHelp HelpForm;

        /// <summary>
        /// Set by the Pause button; workers check it only after closing a port, so a pause takes
        /// effect between cycles with every port closed.
        /// </summary>
        private bool TestingPaused;
        /// <summary>
        /// Master flag read by every worker loop and by SleepWhileRunningTask; clearing it (Stop or
        /// form closing) makes workers finish their current step and exit.
        /// </summary>
        private bool RunTask;

        /// <summary>
        /// Number of live workers, incremented at the top of TestPort and decremented as it exits;
        /// Start refuses to run while it is above zero.
        /// </summary>
        private int ThreadCount;
        /// <summary>
        /// Totals across all ports, reset when threads are started and updated with Interlocked
        /// because several workers change them at once.
        /// </summary>
        private int PortOpenFailures;
        private int PortOpenSuccesses;

        List<string> FaultList = new List<string>();

        /// <summary>
        /// One grid row and the per-port state a worker uses; Browsable(false) keeps the marked
        /// members out of the grid's generated columns.
        /// </summary>
        public class Port4Test
        {
            /// <summary>
            /// True while a worker owns the port, and read or written in TestPort only under
            /// LockObject. It stays true after a failure when stop-on-fail is checked, so no worker
            /// picks that port again until the next Start rebuilds the list.
            /// </summary>
            [Browsable(false)]
            public bool LockState = false;
            
            [Browsable(false)]
            public bool Using32FeetLib { get; set; }

            /// <summary>
                /// Helper property - used to get string formatted 'port identifier', irrespective of whether using virtual serial port (int) or 32feet library (string) 
                /// </summary>
            public string PortIdentifier
            {
                // With Using32FeetLib false and PortNumber 3 this returns "3"; with it true it
                // returns PortID unchanged.
                get
                {
                    if (Using32FeetLib) { return PortID; }
                    else { return $"{PortNumber}";}
                }
                // In COM mode text that is not a whole number is ignored, leaving PortNumber as it
                // was.
                set
                {
                    if (Using32FeetLib) { PortID = value; }
                    else { int P; if (int.TryParse(value, out P)) { PortNumber = P; } }
                }
            }

            [Browsable(false)]
            public int PortNumber { get; set; }
            [Browsable(false)]
            public string PortID { get; set; }
            public int OpenOks { get; set; }
            public int OpenFails { get; set; }
            /// <summary>
            /// Time of the latest successful open; the average beside it is a running mean over
            /// OpenOks, updated in TestPort.
            /// </summary>
            public long TimeTakenToOpen_mS { get; set; }
            public long AvTimeTakenToOpen_mS { get; set; }
            /// <summary>
            /// Bytes waiting to be read at the moment of closing (SerialPort.BytesToRead or
            /// BluetoothClient.Available), overwritten each cycle rather than summed.
            /// </summary>
            public int BytesStreamed { get; set; }
            public string Status { get; set; }

            /// <summary>
            /// Helper property - Timer for how long the port has been closed for, to ensure it's kept closed for a minimum period between open/closes (the whole point of this test program)
            /// </summary>
            [Browsable(false)]
            public System.Diagnostics.Stopwatch PortClosedTimer = new System.Diagnostics.Stopwatch();
        }
        /// <summary>
        /// Grid data source and the list workers index into; LoadPortsToTest rebuilds it only when
        /// ThreadCount is zero, so workers never see it change under them.
        /// </summary>
        public List<Port4Test> PortsUnderTest = new List<Port4Test>();

        /// <summary>
        /// Guards claiming and releasing ports via LockState so two workers cannot take the same
        /// port.
        /// </summary>
        object LockObject = new object();


        /// <summary>
        /// Everything GetDevices discovered, before matching against the user's IDs.
        /// </summary>
        public BindingList<BluetoothDeviceInfo> AllBluetoothDevices = new BindingList<BluetoothDeviceInfo>();
        /// <summary>
        /// Matches in PortsUnderTest order, so entry i belongs to port i; TestPort relies on this
        /// when it picks the device by port index.
        /// </summary>
        public BindingList<BluetoothDeviceInfo> BluetoothDevicesForTesting = new BindingList<BluetoothDeviceInfo>();


        #endregion

        #region Constructor, window enabling etc...
        /// <summary>
        /// Hooking FormClosing lets closing the window stop the workers.
        /// </summary>
        public Form1() : base()
        {
            InitializeComponent();
            this.FormClosing += Form1_FormClosing;
        }


        /// <summary>
        /// Workers are not joined; as foreground threads they keep the process alive until each
        /// finishes its current step and sees RunTask false.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            RunTask = false;
            TestingPaused = false;
        }

        private void buttonAbout_Click(object sender, EventArgs e)
        {
            AboutBox AB = new AboutBox();
            AB.AdditionalInformation = "WHT (Bluetooth) Port testing program.";
            AB.ShowDialog();
        }

        private void buttonInfoHelp_Click(object sender, EventArgs e)
        {
            if (HelpForm != null) { HelpForm.Dispose(); }
            HelpForm = new FormInfoHelp();
            HelpForm.Show();
        }
        #endregion

        /// <summary>
        /// Called from worker threads; off the UI thread it re-invokes itself through Invoke,
        /// blocking the worker until done, and swallows exceptions such as those raised once the
        /// form is gone.
        /// </summary>
        private void UpdateTestStatus()
        {
            if (this.InvokeRequired)
            {
                try { Invoke(new System.Action(delegate { UpdateTestStatus(); })); }
                catch { }
            }
            else
            {
                // PortsUnderTest is a plain List, which gives the grid no change notifications, so
                // repainting is what makes updated Status and counts appear.
                dataGridViewStatus.Invalidate();
                // Averages only ports with a non-zero average, e.g. 1200 ms and 800 ms with one
                // untested port gives (1200+800)/2 = 1000, shown as 1 Sec.
                long AvTime = 0; int AvCount = 0;
                foreach (Port4Test PTT in PortsUnderTest) 
                {
                    if (PTT.AvTimeTakenToOpen_mS != 0) { AvCount++; if (AvTime == 0) { AvTime = PTT.AvTimeTakenToOpen_mS; } else { AvTime += PTT.AvTimeTakenToOpen_mS; } } 
                }
                if (AvCount > 0) { AvTime /= AvCount; }
                
                // The failure percentage is failures over successes, not over attempts: 1 failure
                // and 4 successes shows 25.00%.
                textBoxTestTotals.Text = $"Total OpenOks = { PortOpenSuccesses} (Av { AvTime / 1000.0} Sec to open), Total Failures = { PortOpenFailures} (Av { string.Format("{0:0.00}",(((double)PortOpenFailures / PortOpenSuccesses) * 100.0))}% Failures)";
            }
        }

        /// <summary>
        /// The button text is the state: "Start" means idle. Stop only clears RunTask and restores
        /// the UI; workers wind down on their own, hence the ThreadCount check on the next Start.
        /// </summary>
        private void buttonStartStop_Click(object sender, EventArgs e)
        {
            if (buttonStartStop.Text.Equals("Start"))
            {
                #region If threads still closing, advise user and exit...
                // Starting again while old workers still run would share PortsUnderTest and the
                // counters with them.
                if (ThreadCount > 0) 
                {
                    MessageBox.Show($"Still closing threads from last test ({ThreadCount} remaining), please try again in a moment...");
                    return;
                }
                #endregion

                listBoxErrors.Items.Clear();

                if (LoadPortsToTest())
                {
                    #region & disable the relevant UI bits
                    buttonStartStop.Text = "Stop";
                    textBoxPortNumbers.Enabled = false;
                    checkBoxUse32FeetLib.Enabled = false;    // Changing test to test with or without 32feet library whilst already running could cause issues... Stop the test, change the flag, then Start the test again.
                    EnableEditableControls(false);

                    buttonPauseResume.Text = "Pause";
                    buttonPauseResume.Enabled = true;

                    // Flags are set before any thread starts so each worker's loop condition is
                    // true on its first check.
                    TestingPaused = false;
                    RunTask = true;
                    #endregion

                    StartThreadsToPerformTesting();
                }

            }
            else
            {
                buttonStartStop.Text = "Start";
                textBoxPortNumbers.Enabled = true;
                checkBoxUse32FeetLib.Enabled = true;
                EnableEditableControls(true);

                buttonPauseResume.Enabled = false;

                RunTask = false;
            }
        }

        /// <summary>
        /// Starts one TestPort worker per "ports at a time" setting, 100 ms apart on the UI thread.
        /// Workers share every port round robin; with more workers than ports the extras keep
        /// finding locked ports and retry every 10 ms.
        /// </summary>
        private void StartThreadsToPerformTesting()
        {
            PortOpenFailures = 0;
            PortOpenSuccesses = 0;
            for (int N = 0; N < (int)numericUpDownPortsAtATime.Value; N++) 
            {
                System.Threading.Thread TestThread = new System.Threading.Thread(TestPort);
                TestThread.Start();
                System.Threading.Thread.Sleep(SleepMaxDuration);
            }
        }

        private void buttonPauseResume_Click(object sender, EventArgs e)
        {
            // Editable settings are re-enabled while paused; workers read those controls directly
            // at each step, so changed values apply after Resume.
            if (buttonPauseResume.Text.Equals("Pause"))
            {
                buttonPauseResume.Text = "Resume";
                TestingPaused = true;
                EnableEditableControls(true);
            }
            else
            {
                buttonPauseResume.Text = "Pause";
                TestingPaused = false;
                EnableEditableControls(false);
            }
        }

        /// <summary>
        /// Sends the error list to the clip board...
        /// </summary>
        private void buttonErrorListToClipboard_Click(object sender, EventArgs e) 
        {
            // Header line, then one line per error entry in list order.
            string CBS = "Error list...\r\n";
            foreach (var S in listBoxErrors.Items) { CBS += (S.ToString() + "\r\n"); } 
            Clipboard.SetData(DataFormats.StringFormat, CBS);
        }

        /// <summary>
        /// Converts user input port numbers (string of '1,2,3...') into list of port numbers...
        /// </summary>
        /// <returns></returns>
        private bool LoadPortsToTest()
        {   
            // Spaces are removed before splitting, so "1, 2, 3" gives "1", "2", "3". In COM mode
            // int.Parse throws on any entry that is not a number, including an empty one from a
            // trailing comma; the catch reports it and returns false so Start does nothing.
            PortsUnderTest.Clear();
            string[] PortIDs = textBoxPortNumbers.Text.Replace(" ", "").Split(',');

            bool Result = false;
            try
            {
                #region Set-up port details for testing...

                foreach (string PortID in PortIDs) 
                {
                    Port4Test A = new Port4Test();
                    A.Using32FeetLib = checkBoxUse32FeetLib.Checked;
                    // In Bluetooth mode the ID is kept as text and later matched as a
                    // case-sensitive substring of device names.
                    if (checkBoxUse32FeetLib.Checked) { A.PortID = PortID; }
                    else { A.PortNumber = int.Parse(PortID); }

                    A.Status = "Untested";
                    PortsUnderTest.Add(A);
                }
                #endregion

                #region If using 32feet library, check correct devices are present and create list in correct order...
                if (checkBoxUse32FeetLib.Checked)
                {
                    // Passing null keeps every discovered device; discovery runs here on the UI
                    // thread as part of Start.
                    GetDevices(null);

                    BluetoothDevicesForTesting.Clear();

                    // The outer loop runs over ports so matches are appended in port order,
                    // keeping the two lists index-aligned.
                    foreach(Port4Test PTT in PortsUnderTest) 
                    {
                        foreach (BluetoothDeviceInfo BTD in AllBluetoothDevices) 
                        {
                            if(BTD.DeviceName.Contains(PTT.PortID)) 
                            {
                                BluetoothDevicesForTesting.Add(BTD);
                            }
                        }
                    }

                    // An ID matching no device or several devices changes the count, and the
                    // thrown message lists what was found.
                    if(BluetoothDevicesForTesting.Count != PortsUnderTest.Count) 
                    {
                        string ExceptionString = $"Incorrect number of devices derived from 32feet library - not all devices present!\r\n\r\n{PortsUnderTest.Count} devices defined for test.\r\n{BluetoothDevicesForTesting.Count} devices identified through 32feet library.\r\n\r\nDevices found: -\r\n";
                        foreach (BluetoothDeviceInfo BTD in BluetoothDevicesForTesting) { ExceptionString += (BTD.DeviceName + "\r\n"); }
                        ExceptionString += "\r\n\r\nCannot continue";
                        throw new Exception(ExceptionString);
                    }

                    #endregion
                }

                #region Data grid view display of port test status, to retain column widths as user may have amended them, save the widths as a list, unbind, rebind, restore column widths to list values...

                // Rebinding regenerates the columns, so widths the user set are saved and
                // reapplied by position; the last generated column is then set to fill the
                // remaining width.
                if (dataGridViewStatus.DataSource != null)
                {
                    List<int> ColumnWidths = new List<int>();
                    foreach (DataGridViewColumn DGVC in dataGridViewStatus.Columns) { ColumnWidths.Add(DGVC.Width); }
                    dataGridViewStatus.DataSource = null;

                    dataGridViewStatus.DataSource = PortsUnderTest;

                    foreach (DataGridViewColumn DGVC in dataGridViewStatus.Columns) { DGVC.Width = ColumnWidths[0]; ColumnWidths.RemoveAt(0); }

                    dataGridViewStatus.Columns[dataGridViewStatus.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
                else
                {
                    dataGridViewStatus.DataSource = PortsUnderTest;
                    dataGridViewStatus.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
                    dataGridViewStatus.Columns[dataGridViewStatus.Columns.Count - 1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
                Result = true;
            }
            catch (Exception X)
            {
                MessageBox.Show("Error Initialising: " + X.Message);
            }
            #endregion

            return (Result);
        }

        /// <summary>
        /// One worker: loops while RunTask, claiming a free port, running one open/hold/close cycle
        /// on it, releasing it and advancing. Each open failure is logged and retried up to the
        /// allowed count; when the last try fails the port is either inhibited or reported in a
        /// message box.
        /// </summary>
        private void TestPort()
        {
            #region Variables...
            
            BluetoothClient BTClient = null;
            System.IO.Stream BTStream = null;

            Console.WriteLine("STARTING THREAD");

            bool AnyPortLocked = false;
            // This worker's own cursor into PortsUnderTest; every worker starts at 0 and walks
            // forward, wrapping at the end.
            int PortsAccessed = 0;

            // Zero-based ID taken from the incremented ThreadCount, used only in console output.
            int ThreadID = Interlocked.Increment(ref ThreadCount) - 1;
            bool StopTestOnFail = false;
            Port4Test PortToBeTested = new Port4Test();

            SerialPort SP = null;
            #endregion

            #region While running, grab free port and test it
            while (RunTask)
            {
                #region Lock port before test, or if no ports available sleep and try again from start...        
                AnyPortLocked = false;

                lock (LockObject)
                {
                    // If the current port is taken, advance the cursor, wrapping to 0, and pause
                    // briefly before the next pass of the while loop.
                    if (PortsUnderTest[PortsAccessed].LockState)
                    {
                        if (++PortsAccessed >= PortsUnderTest.Count) { PortsAccessed = 0; }

                        System.Threading.Thread.Sleep(10);
                    }
                    else
                    {
                        PortsUnderTest[PortsAccessed].LockState = true;
                        PortToBeTested = PortsUnderTest[PortsAccessed];
                        AnyPortLocked = true;
                    }
                }
                #endregion

                if (AnyPortLocked)
                {
                    Console.WriteLine($"Thread {ThreadID} Testing port COM" + PortToBeTested.PortID);

                    StopTestOnFail = false;

                    try
                    {
                        #region Open port, retry if fail and alert to user (if last retry fails then throw exception and test will either abort or port declared inhibited depending on user choice)
                        // The try count is read once per cycle. The loop ends on success (break),
                        // rethrows after the last try, or ends early when RunTask is cleared, in
                        // which case nothing is open and the close steps below find nothing to
                        // close.
                        for (int PortOpenTry = 0, NoOfRetries = (int)numericUpDownOpenTriesAllowed.Value; RunTask && PortOpenTry < NoOfRetries; PortOpenTry++)
                        {
                            try
                            {
                                #region If test ports closed time not met, wait...
                                // The timer is not running before the port's first close, so the
                                // first open is immediate. With a 3000 ms minimum and 1200 ms
                                // elapsed, the worker waits 1800 ms.
                                if (PortToBeTested.PortClosedTimer.IsRunning)
                                {
                                    int mSToSleep = (int)numericUpDownClose_mS.Value - (int)PortToBeTested.PortClosedTimer.ElapsedMilliseconds;
                                    if (mSToSleep > 0) { PortToBeTested.Status = $"[{DateTime.Now.TimeOfDay.ToString()}] Waiting before opening ({mSToSleep}mS)"; UpdateTestStatus(); SleepWhileRunningTask(mSToSleep); }
                                }
                                #endregion

                                PortToBeTested.Status = $"[{DateTime.Now.TimeOfDay.ToString()}] Opening Port (attempt {PortOpenTry + 1})...";
                                UpdateTestStatus();
                                Stopwatch PortOpenTimer = new Stopwatch();
                                PortOpenTimer.Start();

                                #region If 32feet library, open using 32feet...

                                if (checkBoxUse32FeetLib.Checked)
                                {
                                    // PortsAccessed still equals the claimed port's index here, so
                                    // this picks the device matched to that port in
                                    // LoadPortsToTest.
                                    if (BluetoothSecurity.PairRequest(BluetoothDevicesForTesting[PortsAccessed].DeviceAddress, null))
                                    {
                                        BluetoothEndPoint BTEndPoint = new BluetoothEndPoint(BluetoothDevicesForTesting[PortsAccessed].DeviceAddress, BluetoothService.SerialPort);
                                        BTClient = new BluetoothClient();
                                        if (BTClient != null)
                                        {
                                            // Connect throws when the connection fails, which the
                                            // catch below counts as a failed attempt.
                                            BTClient .Connect(BTEndPoint);

                                            if (BTClient.Connected)
                                            {
                                                BTStream = BTClient.GetStream();
                                            }
                                        }
                                        else
                                        {
                                            PortToBeTested.Status = "Failed to 'pair' connection (null btClient)";
                                            UpdateTestStatus();
                                            throw new Exception(PortToBeTested.Status);

                                        }
                                    }
                                    else
                                    {
                                        PortToBeTested.Status = "Failed to 'pair' connection (PairRequest Failed)";
                                        UpdateTestStatus();
                                        throw new Exception(PortToBeTested.Status);
                                    }
                                }
                                #endregion
                                else
                                {
                                    // Opened at 115200 baud; Open throws if the port cannot be
                                    // opened, e.g. when it does not exist or is in use.
                                    SP = new SerialPort($"COM{PortToBeTested.PortNumber}", 115200);
                                    SP.Open();
                                }

                                #region Port open, set test parameters and display...

                                PortOpenTimer.Stop();
                                PortToBeTested.OpenOks++;
                                Interlocked.Increment(ref PortOpenSuccesses);
                                PortToBeTested.TimeTakenToOpen_mS = PortOpenTimer.ElapsedMilliseconds;

                                // A zero average is treated as no sample yet and seeded with this
                                // open time.
                                if (PortToBeTested.AvTimeTakenToOpen_mS == 0)
                                {
                                    PortToBeTested.AvTimeTakenToOpen_mS = PortToBeTested.TimeTakenToOpen_mS;
                                }
                                else
                                {
                                    // Incremental mean with integer division: average 1000 ms, new
                                    // open 1400 ms, OpenOks 2 gives 1000 + 400/2 = 1200.
                                    PortToBeTested.AvTimeTakenToOpen_mS += ((PortToBeTested.TimeTakenToOpen_mS - PortToBeTested.AvTimeTakenToOpen_mS) / PortToBeTested.OpenOks);
                                }
                                #endregion
                                break;
                            }
                            catch(Exception Ex) 
                            { 
                                #region Open failed, re-try if possible...
                                // Each failed attempt is counted, so one cycle can add several
                                // failures.
                                PortToBeTested.OpenFails++;
                                Interlocked.Increment(ref PortOpenFailures);

                                Invoke(new System.Action(delegate 
                                {
                                    listBoxErrors.Items.Add($"{PortToBeTested.PortIdentifier} : {DateTime.Now.ToLongTimeString()} : {Ex.Message}");
                                }));

                                // Any partial connection is torn down so the next attempt starts
                                // from a fresh client or port.
                                if (checkBoxUse32FeetLib.Checked)
                                {
                                    if (BTClient != null) { if (BTClient.Connected) { BTClient.Close(); } BTClient.Dispose(); BTClient = null; }
                                    if (BTStream != null) { BTStream.Close(); BTStream.Dispose(); BTStream = null; }
                                }
                                else
                                {
                                    if (SP != null) { if (SP.IsOpen) { SP.Close(); } SP.Dispose(); }
                                }

                                // With 50 tries, attempts 1 to 49 retry after the error delay and
                                // attempt 50 rethrows to the outer catch.
                                if (PortOpenTry + 1 < NoOfRetries) 
                                {
                                    PortToBeTested.Status = $"[{DateTime.Now.TimeOfDay.ToString()}] Opening Port FAILED - RETRYING (after {(int)numericUpDownDelayAfterError.Value}ms Delay)...{PortOpenTry + 2} of {NoOfRetries}"; 
                                    UpdateTestStatus();
                                    #region & delay subsequent attempt to port open...
                                    // Restarting the closed timer means the next attempt also
                                    // honours the minimum closed period; with the default 5000 ms
                                    // delay against a 3000 ms minimum, no extra wait follows.
                                    PortToBeTested.PortClosedTimer.Restart();
                                    SleepWhileRunningTask((int)numericUpDownDelayAfterError.Value);
                                    #endregion
                                }
                                else { throw; }
                                #endregion
                            }
                        }
                        #endregion

                        #region Port open, hold for user defined period...

                        // SleepWhileRunningTask returns early on Stop, so the hold is cut short
                        // rather than run out.
                        if (RunTask) 
                        {
                            PortToBeTested.Status = $"[{DateTime.Now.TimeOfDay.ToString()}] Streaming for {numericUpDown_mSToHoldPort.Value}mS"; 
                            UpdateTestStatus(); 

                            SleepWhileRunningTask((int)numericUpDown_mSToHoldPort.Value); 
                        }
                        #endregion

                        #region ...then close port...

                        // In Bluetooth mode the closed timer restarts every cycle; in COM mode
                        // only when a port was actually open.
                        if (checkBoxUse32FeetLib.Checked)
                        {
                            PortToBeTested.Status = $"[{DateTime.Now.TimeOfDay.ToString()}] Closing Port";
                            UpdateTestStatus();

                            if (BTClient != null && BTClient.Connected) 
                            {
                                PortToBeTested.BytesStreamed = BTClient.Available;
                                BTClient.Close(); 
                                BTClient.Dispose(); BTClient = null; 
                            }
                            if (BTStream != null) { BTStream.Close(); BTStream.Dispose(); BTStream = null; }

                            PortToBeTested.Status = $"[{DateTime.Now.TimeOfDay.ToString()}] Closed";
                            UpdateTestStatus();
                            PortToBeTested.PortClosedTimer.Restart();
                        }
                        else
                        {
                            if (SP != null && SP.IsOpen)
                            {
                                PortToBeTested.Status = $"[{DateTime.Now.TimeOfDay.ToString()}] Closing Port";
                                UpdateTestStatus();

                                PortToBeTested.BytesStreamed = SP.BytesToRead;
                                // Buffered input is discarded after its count is recorded and
                                // before the port is closed.
                                SP.DiscardInBuffer();
                                SP.Close();

                                PortToBeTested.Status = $"[{DateTime.Now.TimeOfDay.ToString()}] Closed";
                                UpdateTestStatus();
                                PortToBeTested.PortClosedTimer.Restart();
                            }
                        }
                        #endregion

                        #region Pause...
                        System.Threading.Thread.Sleep(0);

                        // The port stays claimed by this worker while paused, so no other worker
                        // takes it meanwhile.
                        if (TestingPaused)
                        {
                            PortToBeTested.Status = $"[{DateTime.Now.TimeOfDay.ToString()}] Paused (port closed).";
                            UpdateTestStatus();
                            while (RunTask && TestingPaused) { System.Threading.Thread.Sleep(SleepMaxDuration); }
                        }
                        #endregion

                        PortToBeTested.Status = $"[{DateTime.Now.TimeOfDay.ToString()}] Idle";
                        UpdateTestStatus();
                    }
                    catch (Exception X)
                    {
                        // Reached when the last open try fails or any other step in the cycle
                        // throws. Line breaks are stripped so the message fits one grid cell.
                        PortToBeTested.Status = $"[{DateTime.Now.TimeOfDay.ToString()}] FAILED!: {X.Message.Replace("\r", "").Replace("\n", "")}";
                        UpdateTestStatus();

                        // With stop-on-fail the port is never released, so it drops out of
                        // testing; otherwise the message box blocks this worker until it is
                        // dismissed, and the port is then released.
                        if (checkBoxStopOnFail.Checked)
                        {
                            StopTestOnFail = true;
                        }
                        else
                        {
                            MessageBox.Show(PortToBeTested.Status);
                        }
                    }

                    #region Free up the port to test for other threads (unless user has asked to abort testing on error)...
                    // Released under the same lock used to claim it.
                    if (!StopTestOnFail)
                    {
                        lock (LockObject)
                        {
                            PortToBeTested.LockState = false;
                        }
                    }
                    #endregion

                    Console.WriteLine($"Thread {ThreadID} Testing port COM" + PortToBeTested.PortID + " COMPLETED");

                    #region try next port in list
                    // Moving past the port just tested makes the next claim start at the following
                    // port, spreading workers across the list.
                    if (++PortsAccessed >= PortsUnderTest.Count) { PortsAccessed = 0; }
                    #endregion
                }
            }
            #endregion

            #region Thread has been aborted...
            // When the count reaches zero, Start can run again.
            Interlocked.Decrement(ref ThreadCount);
            Console.WriteLine("TERMINATING THREAD, thread count is " + ThreadCount);
            #endregion
        }

        /// <summary>
        /// Sleeps in steps of at most SleepMaxDuration so Stop is noticed within about 100 ms; e.g.
        /// 250 sleeps 100, 100, then 50. Zero or negative returns at once.
        /// </summary>
        private void SleepWhileRunningTask(int TotalSleepDurationRemaining) 
        {
            while (RunTask && TotalSleepDurationRemaining > 0) 
            {
                if (TotalSleepDurationRemaining > SleepMaxDuration) { TotalSleepDurationRemaining -= SleepMaxDuration; System.Threading.Thread.Sleep(SleepMaxDuration); }
                else { System.Threading.Thread.Sleep(TotalSleepDurationRemaining); TotalSleepDurationRemaining = 0; }
            }
        }

        /// <summary>
        /// Disable controls that are supposed to be grayed while testing is in progress. A parameter is used to also enable the controls (rather than re-num after disabling) as the controls are supposedly enables during a pause in testing...
        /// </summary>
        /// <param name="newState"></param>
        private void EnableEditableControls(bool newState)
        {
            // The port list and comms-method checkbox are not touched here; Start and Stop handle
            // them, so they stay locked through a pause.
            numericUpDownPortsAtATime.Enabled = newState;
            numericUpDown_mSToHoldPort.Enabled = newState;
            numericUpDownOpenTriesAllowed.Enabled = newState;
            numericUpDownClose_mS.Enabled = newState;
            numericUpDownDelayAfterError.Enabled = newState;
            checkBoxStopOnFail.Enabled = newState;
        }


        // ***********************************************************************************************************************************************************************
        // Copied from form1.cs in 32feet library...

        /// <summary>
        /// Discover BT device in range (or not if devices do not have visibility turned on) and add them to the local list,
        /// optionally only those whose names contain one of the given filters
        /// </summary>
        /// <param name="filters"></param>
        private void GetDevices(List<string> filters)
        {
            // The list is cleared first, so each call reflects only the latest discovery.
            AllBluetoothDevices.Clear();

            // list the visible device peers
            BluetoothClient BTC = new BluetoothClient();
            // The call returns only when discovery has finished, so Start waits on it.
            BluetoothDeviceInfo[] Devices = BTC.DiscoverDevices(255, true, true, false);
            BTC.Dispose();
            foreach (BluetoothDeviceInfo D in Devices)
            {
                // A device whose name contains several filters is added once per matching filter.
                if (filters != null && filters.Count > 0)
                {
                    foreach (string S in filters)
                    {
                        if (D.DeviceName.Contains(S)) { AllBluetoothDevices.Add(D); }
                    }
                }
                else { AllBluetoothDevices.Add(D); }
            }
        }
    }
}
