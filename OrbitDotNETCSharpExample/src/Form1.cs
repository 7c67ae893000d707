/*
 * A Windows Forms demonstration that drives an Orbit server. Each button handler first checks the
 * connection, then calls into network NETINDEX and appends tab-separated text to the read-only
 * output box. The zero-offset arrays are shared state: InitialiseZeroing sizes them after connect,
 * find, notify-add and ping; Zero Readings fills them, Reset Zero clears them, and the two plain
 * read handlers subtract them. The dynamic handlers configure the network's Dynamic object, then
 * enable, prepare and start it, poll until it finishes, print a reading-by-module table and
 * restore normal speed. The WCM handlers first wait for device 0 through ConnectToWCMDevice. The
 * tagged read then polls in a background task that reports through Invoke and stops when a new tag
 * arrives or bExitLoop is set on close.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using Solartron.Orbit3;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

namespace OrbitDotNETCSharpExample
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Every handler addresses only this entry of Orbit.Networks, so changing it retargets all
        /// buttons at once.
        /// </summary>
        private const int NETINDEX = 0;     // network index 0

        /// <summary>
        /// Created once in the constructor and used by every handler; most handlers guard their
        /// work with its Connected property.
        /// </summary>
        private OrbitServer Orbit;

        /// <summary>
        /// Set true in Form1_FormClosed and false just before the tagged-read task starts; the
        /// task's polling loop stops when it sees true.
        /// </summary>
        private bool bExitLoop;

        /// <summary>
        /// Per-module offsets in counts, indexed in the same order as Modules, and subtracted in
        /// bReadInCounts_Click. InitialiseZeroing replaces the array with zeros, which discards any
        /// captured zero.
        /// </summary>
        private int[] ZeroReadingInCountsOffset;

        /// <summary>
        /// The units counterpart of ZeroReadingInCountsOffset, subtracted in bReadInUnits_Click and
        /// reset together with it.
        /// </summary>
        private double[] ZeroReadingInUnitsOffset;

        public Form1()
        {
            try
            {
                // If the server object cannot be created, the message is shown and the process
                // exits with code 0 before InitializeComponent, so the form never appears.
                Orbit = new OrbitServer();
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                System.Environment.Exit(0);
            }

            InitializeComponent();
            // Runs after InitializeComponent so it overwrites the designer's title with the
            // running assembly's version.
            Text = @"Orbit3 C# Example (510442) V" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void bConnect_Click(object sender, EventArgs e)
        {
            // A second click while connected only reports; Connect is not called twice.
            if (Orbit.Connected == false)
            {
                Output("\r\nConnecting to Orbit...\r\n");
                try
                {
                    Orbit.Connect();
                    Output("\tConnected to Orbit\r\n");

                    // Lists every network's description, not only NETINDEX, collected in one
                    // string so the output box gets a single append.
                    Output("\tFound " + Orbit.Networks.Count + " Networks:\r\n");
                    string res = string.Empty;
                    for (int n = 0; n < Orbit.Networks.Count; n++)
                    {
                        res = res + "\t\t" + Orbit.Networks[n].Description + "\r\n";
                    }
                    Output(res);
                    // The zero offsets are sized to the modules found on connecting, so reads work
                    // before any find, ping or add.
                    InitialiseZeroing();

                }
                catch (Exception exc)
                {
                    // If Connect or the listing throws, InitialiseZeroing is skipped and the
                    // offset arrays keep whatever they held before.
                    Output("ERROR:\r\n" + exc.Message + "\r\n");
                }
            }
            else
                Output("Already connected to Orbit\r\n");
        }

        private void bDisconnect_Click(object sender, EventArgs e)
        {
            if (Orbit.Connected)
            {
                Output("\r\nDisconnecting from Orbit...\r\n");
                // Only the connection is closed; the offset arrays keep their sizes and values.
                Orbit.Disconnect();
                Output("\tDisconnected from Orbit\r\n");
            }
            else
                Output("Not connected to Orbit\r\n");
        }

        private void bFindHotSwappable_Click(object sender, EventArgs e)
        {
            if (Orbit.Connected)
            {
                Output("\r\nSearching for HotSwappable modules on network: " + Orbit.Networks[NETINDEX].Description + "\r\n");
                try
                {
                    // FindHotswapped returns the count it reports. The offsets are re-sized
                    // afterwards because the module list may have changed, which drops any
                    // captured zero.
                    int numberofmodules = Orbit.Networks[NETINDEX].Modules.FindHotswapped();
                    Output("\tFound " + numberofmodules + " modules\r\n");
                    InitialiseZeroing();
                }
                catch (Exception exc)
                {
                    Output("ERROR:\r\n" + exc.Message + "\r\n");
                }
            }
            else
                Output("Not connected to Orbit\r\n");
        }

        private void bNotifyAdd_Click(object sender, EventArgs e)
        {
            if (Orbit.Connected)
            {
                // Guards against starting a second wait while the network is already notifying;
                // that path only repeats the Escape hint.
                if (Orbit.Networks[NETINDEX].Modules.Notifying == false)
                {
                    Output("\r\nWaiting for module to notify on network " + Orbit.Networks[NETINDEX].Description + "\r\n" + "\t[Press ESCAPE to stop]" + "\r\n");
                    try
                    {
                        // A true result means a module was added, which triggers re-sizing the
                        // offsets; false means the wait was stopped and the offsets are left as
                        // they were.
                        Boolean bNotified = Orbit.Networks[NETINDEX].Modules.NotifyAddModule();
                        if (bNotified)
                        {
                            Output("\tModule added.\r\n");
                            InitialiseZeroing();
                        }
                        else
                        {
                            Output("\tNotifyAdd stopped.\r\n");
                        }
                    }
                    catch (Exception exc)
                    {
                        Output("ERROR:\r\n" + exc.Message + "\r\n");
                    }
                }
                else
                    Output("Already Notifying on network " + Orbit.Networks[NETINDEX].Description + "\r\n" + "\t[Press ESCAPE to stop]" + "\r\n");
            }
            else
                Output("Not connected to Orbit\r\n");
        }

        private void bPing_Click(object sender, EventArgs e)
        {
            if (Orbit.Connected)
            {
                Output("\r\nPinging network " + Orbit.Networks[NETINDEX].Description + "\r\n");
                try
                {
                    // The offsets are re-sized after the ping, before the completion message,
                    // since the module list may differ afterwards.
                    Orbit.Networks[NETINDEX].Modules.Ping();
                    InitialiseZeroing();
                    Output("\tPing complete.\r\n");
                }
                catch (Exception exc)
                {
                    Output("ERROR:\r\n" + exc.Message + "\r\n");
                }
            }
            else
                Output("Not connected to Orbit\r\n");
        }

        private void bReadInUnits_Click(object sender, EventArgs e)
        {
            if (Orbit.Connected)
            {
                Output("\r\nReading in units for modules in network " + Orbit.Networks[NETINDEX].Description + "\r\n");
                String res = "\r\n" + "\tMODULE" + "\t\t" + "READING" + "\r\n";
                try
                {
                    // The loop runs to the live Modules.Count, while the offsets have the length
                    // set at the last InitialiseZeroing. Any exception from a read or an index is
                    // reported by the catch below.
                    for (int i = 0; i < Orbit.Networks[NETINDEX].Modules.Count; i++)
                    {
                        res += "\t" + Orbit.Networks[NETINDEX].Modules[i].ModuleID;

                        // Example: a raw reading of 1.250000 with a captured offset of 0.200000
                        // shows 1.050000; with no zero captured the offset is 0 and the raw
                        // reading is shown.
                        double reading = Orbit.Networks[NETINDEX].Modules[i].ReadingInUnits - ZeroReadingInUnitsOffset[i];
                        res += "\t" + string.Format("{0:0.000000}", reading) + "\r\n";
                    }
                    Output(res);
                }
                catch (Exception exc)
                {
                    Output("ERROR:\r\n" + exc.Message + "\r\n");
                }
            }
            else
                Output("Not connected to Orbit\r\n");
        }

        private void bReadInCounts_Click(object sender, EventArgs e)
        {
            if (Orbit.Connected)
            {
                Output("\r\nReading in counts for modules in network " + Orbit.Networks[NETINDEX].Description + "\r\n");
                String res = "\r\n" + "\tMODULE" + "\t\t" + "READING" + "\r\n";
                try
                {
                    for (int i = 0; i < Orbit.Networks[NETINDEX].Modules.Count; i++)
                    {
                        res += "\t" + Orbit.Networks[NETINDEX].Modules[i].ModuleID;

                        // Integer subtraction, for example 10500 counts minus an offset of 10000
                        // prints 500.
                        int reading = Orbit.Networks[NETINDEX].Modules[i].ReadingInCounts - ZeroReadingInCountsOffset[i];
                        res += "\t" + reading.ToString() + "\r\n";

                    }
                    Output(res);
                }
                catch (Exception exc)
                {
                    Output("ERROR:\r\n" + exc.Message + "\r\n");
                }
            }
            else
                Output("Not connected to Orbit\r\n");
        }

        private void bDynamicRead_Click(object sender, EventArgs e)
        {
            if (Orbit.Connected)
            {
                Output("\r\nDynamic collection of 100 reads of modules on network " + Orbit.Networks[NETINDEX].Description + "\r\n");
                try
                {
                    // Local alias for the target network; the catch below reaches it again through
                    // Orbit.Networks because net is scoped to the try.
                    OrbitNetwork net = Orbit.Networks[NETINDEX];

                    // set the net speed to dynamic
                    net.NetSpeed = eNetSpeed.eDynamic;
                    Output("\t" + net.Description + "'s network speed changed: " + net.NetSpeed + "\r\n");

                    // Capability is checked after the speed has been switched to dynamic.
                    if (net.DynamicCapable)
                    {
                        // configure preferred rate for Burst mode
                        net.Dynamic.DynamicRate = eDynamicRate.eDynamicRate100;

                        //configure for chosen number of modules
                        if (net.Modules.Count < 8)
                            net.Dynamic.NumberOfModules = net.Modules.Count;
                        else
                            net.Dynamic.NumberOfModules = 8;

                        // run one hundred reads (lower for Burst mode) 
                        net.Dynamic.CollectionSize = 100;

                        // run continuous, no dleay in between readings
                        net.Dynamic.DynamicInterval = 0;
                        // With interval 0 and continuous mode, the blocks are collected back to
                        // back.
                        net.Dynamic.DynamicMode = eDynamicMode.eContinuous;

                        Output("\t\t" + "Dynamic configured:\r\n"
                                + "\t\tRate: " + net.Dynamic.DynamicRate + "\r\n"
                                + "\t\tNumber of Modules in collection: " + net.Dynamic.NumberOfModules + "\r\n"
                                + "\t\tNumber of Syncs (read blocks): " + net.Dynamic.CollectionSize + "\r\n"
                                + "\t\tInteval Between Syncs: " + net.Dynamic.DynamicInterval + "\r\n"
                                + "\t\tDynamic Mode: " + net.Dynamic.DynamicMode + "\r\n");

                        // The rate, module count, size, interval and mode are all set before
                        // Enabled and Prepare, and Prepare comes before the collection is started.
                        net.Dynamic.Enabled = true;
                        Output("\t" + net.Description + "Dynamic Enabled: " + net.Dynamic.Enabled + "\r\n");

                        net.Dynamic.Prepare();
                        Output("\t" + net.Description + "Dynamic Prepared: " + net.Dynamic.Enabled + "\r\n");

                        // Collection is started through the server object rather than the network,
                        // then watched through DynamicInProgress.
                        Orbit.StartAllDynamic();
                        Output("\tDynamic collection started...\r\n");
                        // Polls on the UI thread in 100 ms sleeps, so the form does not repaint or
                        // respond until the collection finishes.
                        while (Orbit.DynamicInProgress == true)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                        Output("\tDynamic collection complete.\r\n\r\n");
                        // Dynamic is disabled once collection is complete; the DynamicData read
                        // below is still taken from net.Dynamic.
                        net.Dynamic.Enabled = false;

                        // CollectionStatus is cast to int so the server can turn it into a
                        // message.
                        Output(string.Format("Dynamic Error Value :{0}",Orbit.GetErrorString((int)net.Dynamic.DynamicData.CollectionStatus)));

                        // list the modules
                        String res = "\tRead#" + "\t";
                        int i;
                        // The header uses the IDs of the first ModuleCount entries of net.Modules,
                        // so the columns are labelled in module-list order.
                        for (i = 0; i < net.Dynamic.DynamicData.ModuleCount; i++)
                        {
                            res += net.Modules[i].ModuleID + "\t";
                        }

                        // list the collected values
                        String res2 = String.Empty;
                        // The counts and data object are fetched once instead of on every pass of
                        // the nested loops.
                        int maxCount = net.Dynamic.DynamicData.ReadingCount;
                        int moduleCount = net.Dynamic.DynamicData.ModuleCount;
                        OrbitDynamicData dd = net.Dynamic.DynamicData;

                        // One row per reading index, with dd indexed as [module, reading].
                        // Example: 100 readings from 3 modules give 100 rows of 3 values each,
                        // formatted to six decimals.
                        for (int count = 0; count < maxCount; count++)
                        {
                            res2 += "\t" + count + "\t";
                            for (i = 0; i < moduleCount; i++)
                            {
                                res2 += string.Format("{0:0.000000}", dd[i, count]) + "\t\t";
                            }
                            res2 += "\r\n";
                        }

                        Output(res + "\r\n");
                        Output(res2 + "\r\n");

                        // set the net speed back to normal
                        net.NetSpeed = eNetSpeed.eNormal;
                        Output("\t" + net.Description + "'s network speed changed: " + net.NetSpeed + "\r\n");
                    }
                    else
                    {
                        Output("\t" + "The current network configuration is not Dynamic capable.");
                    }
                }
                catch (Exception exc)
                {
                    // Restores normal speed if any step above threw, so an error does not leave
                    // the network in dynamic speed.
                    Orbit.Networks[NETINDEX].NetSpeed = eNetSpeed.eNormal;
                    Output("ERROR:\r\n" + exc.Message + "\r\n");
                }
            }
            else
                Output("Not connected to Orbit\r\n");
        }

        private void bDynamic2_Click(object sender, EventArgs e)
        {
            if (Orbit.Connected)
            {
                Output("\r\nDynamic 2 collection of 100 reads of modules on network " + Orbit.Networks[NETINDEX].Description + "\r\n");
                try
                {
                    OrbitNetwork net = Orbit.Networks[NETINDEX];


                    // set the net speed to dynamic
                    net.NetSpeed = eNetSpeed.eDynamicW512Bytes;
                    Output("\t" + net.Description + "'s network speed changed: " + net.NetSpeed + "\r\n");

                    if (net.Dynamic2Capable)
                    {
                        // configure preferred rate for Burst mode
                        net.Dynamic.DynamicRate = eDynamicRate.e200Hz;

                        // set the mode to Width so the Number of Modules 
                        // equals the Width (Maximum Modules per block)
                        net.Dynamic.NumberOfModules = Orbit.Networks[NETINDEX].Modules.Count;

                        // run one hundred reads (lower for Burst mode) 
                        net.Dynamic.CollectionSize = 100;

                        // run continuous, no dleay in between readings
                        net.Dynamic.DynamicInterval = 0;
                        net.Dynamic.DynamicMode = eDynamicMode.eContinuous;

                        Output("\t\t" + "Dynamic 2 configured:\r\n"
                                + "\t\tRate: " + net.Dynamic.DynamicRate + "\r\n"
                                + "\t\tNumber of Modules in collection: " + net.Dynamic.NumberOfModules + "\r\n"
                                + "\t\tNumber of Syncs (read blocks): " + net.Dynamic.CollectionSize + "\r\n"
                                + "\t\tInteval Between Syncs: " + net.Dynamic.DynamicInterval + "\r\n"
                                + "\t\tDynamic Mode: " + net.Dynamic.DynamicMode + "\r\n");

                        net.Dynamic.Enabled = true;
                        Output("\t" + net.Description + "Dynamic 2 Enabled: " + net.Dynamic.Enabled + "\r\n");

                        // Same sequence as the first dynamic handler: enable, prepare, start, then
                        // poll until DynamicInProgress turns false.
                        net.Dynamic.Prepare();
                        Output("\t" + net.Description + "Dynamic 2 Prepared: " + net.Dynamic.Enabled + "\r\n");

                        Orbit.StartAllDynamic();
                        Output("\tDynamic 2 collection started...\r\n");
                        while (Orbit.DynamicInProgress == true)
                        {
                            System.Threading.Thread.Sleep(100);
                        }
                        Output("\tDynamic 2 collection complete.\r\n\r\n");
                        net.Dynamic.Enabled = false;

                        Output(string.Format("Dynamic Error Value :{0}",Orbit.GetErrorString((int)net.Dynamic.DynamicData.CollectionStatus)));

                        // list the modules
                        String res = "\tRead#" + "\t";
                        int i;
                        for (i = 0; i < net.Dynamic.DynamicData.ModuleCount; i++)
                        {
                            res += Orbit.Networks[NETINDEX].Modules[i].ModuleID + "\t";
                        }

                        // list the collected values
                        String res2 = String.Empty;
                        int maxCount = net.Dynamic.DynamicData.ReadingCount;
                        int moduleCount = net.Dynamic.DynamicData.ModuleCount;
                        OrbitDynamicData dd = net.Dynamic.DynamicData;
                        // Same table layout as the first dynamic handler: row per reading index,
                        // dd indexed [module, reading].
                        for (int count = 0; count < maxCount; count++)
                        {
                            res2 += "\t" + count + "\t";
                            for (i = 0; i < moduleCount; i++)
                            {
                                res2 += string.Format("{0:0.000000}", dd[i, count]) + "\t\t";
                            }
                            res2 += "\r\n";
                        }

                        Output(res + "\r\n");
                        Output(res2 + "\r\n");

                        // set the net speed back to normal
                        net.NetSpeed = eNetSpeed.eNormal;
                        Output("\t" + net.Description + "'s network speed changed: " + net.NetSpeed + "\r\n");
                    }
                    else
                    {
                        Output("\t" + "The current network configuration is not Dynamic 2 capable.");
                    }
                }
                catch (Exception exc)
                {
                    // Restores normal speed on failure, as in the first dynamic handler.
                    Orbit.Networks[NETINDEX].NetSpeed = eNetSpeed.eNormal;
                    Output("ERROR:\r\n" + exc.Message + "\r\n");
                }
            }
            else
                Output("Not connected to Orbit\r\n");
        }

        private void bReadBurst_Click(object sender, EventArgs e)
        {
            if (Orbit.Connected)
            {
                // The header prints the network's ReadBurstCapable value next to the word
                // "contiguously".
                Output("\r\nRead Burst of " + Orbit.Networks[NETINDEX].Modules.ReadBurstCapable + " contiguously capable modules on network " + Orbit.Networks[NETINDEX].Description + "\r\n\r\n");
                try
                {

                    // One burst read; the results are then taken from ReadBurstData rather than
                    // from a return value.
                    Orbit.Networks[NETINDEX].Modules.ReadBurst();

                    OrbitReadBurstResults rbr = Orbit.Networks[NETINDEX].Modules.ReadBurstData;

                    // Overall burst error first, then each module's own reading error in the table
                    // below.
                    Output(string.Format("ReadBurst Error Status: {0}\r\n", Orbit.GetErrorString((int)rbr.Error)));

                    String res = "\tMODULE" + "\t\t" + "READING" + "\t" + "ERROR STATUS" + "\r\n";
                    // Result position count is matched to Modules[count] for the ID, so rows
                    // follow module-list order for rbr.NumberOfModules entries.
                    for (int count = 0; count < rbr.NumberOfModules; count++)
                    {
                        res += "\t" + Orbit.Networks[NETINDEX].Modules[count].ModuleID + "\t" + string.Format("{0:0.000000}", rbr.GetReadingUOM(count)) + "\t\t" + Orbit.GetErrorString((int)rbr.GetReadingError(count)) + "\r\n";
                    }

                    Output(res);
                }
                catch (Exception exc)
                {
                    Output("ERROR:\r\n" + exc.Message + "\r\n");
                }
            }
            else
                Output("Not connected to Orbit\r\n");
        }

        private void bListModules_Click(object sender, EventArgs e)
        {
            if (Orbit.Connected)
            {
                // Prints the count first, then one ID per line from a single appended string.
                Output("\r\n" + Orbit.Networks[NETINDEX].Modules.Count + " modules connected to " + Orbit.Networks[NETINDEX].Description + "\r\n\r\n");
                string res = String.Empty;
                try
                {
                    for (int n = 0; n < Orbit.Networks[NETINDEX].Modules.Count; n++)
                    {
                        res = res + "\t" + Orbit.Networks[NETINDEX].Modules[n].ModuleID + "\r\n";
                    }

                    Output(res);
                }
                catch (Exception exc)
                {
                    Output("ERROR:\r\n" + exc.Message + "\r\n");
                }
            }
            else
                Output("Not connected to Orbit\r\n");
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            // Close raises FormClosed, which ends the tag loop and disconnects.
            Close();
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Setting the flag first lets a running tag-polling task leave its loop at its next
            // check, then the server connection is closed.
            bExitLoop = true;
            if (Orbit.Connected) // disconnect from the server if connected
            {
                Orbit.Disconnect();
            }
        }
        private void Output(String _message)
        {
            // Touches a control, so it must run on the UI thread; the background task reaches it
            // only through Invoke.
            tbOutput.AppendText(_message);
        }

        private void InitialiseZeroing()
        {
            // New arrays are zero-filled, so after any module-list change readings are shown raw
            // until zeros are captured again.
            ZeroReadingInUnitsOffset = new double[Orbit.Networks[NETINDEX].Modules.Count];
            ZeroReadingInCountsOffset = new int[Orbit.Networks[NETINDEX].Modules.Count];
        }

        private void bZeroReadings_Click(object sender, EventArgs e)
        {
            try
            {
                // Captures each module's current counts and units as its offset, so later reads
                // show change since this click. Connection is not checked here; any exception is
                // reported by the catch.
                for (int i = 0; i < Orbit.Networks[NETINDEX].Modules.Count; i++)
                {
                    ZeroReadingInCountsOffset[i] = Orbit.Networks[NETINDEX].Modules[i].ReadingInCounts;
                    ZeroReadingInUnitsOffset[i] = Orbit.Networks[NETINDEX].Modules[i].ReadingInUnits;
                }
            }
            catch (Exception exc)
            {
                Output("ERROR:\r\n" + exc.Message + "\r\n");
            }
        }

        private void bResetZero_Click(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < Orbit.Networks[NETINDEX].Modules.Count; i++)
                {
                    // Setting offsets back to 0 makes the read handlers show raw values again
                    // without re-sizing the arrays.
                    ZeroReadingInCountsOffset[i] = 0;
                    ZeroReadingInUnitsOffset[i] = 0;
                }
            }
            catch (Exception exc)
            {
                Output("ERROR:\r\n" + exc.Message + "\r\n");
            }
        }

        // Task to demonstrate a module in WCM mode 
        // which when the device is connected, the first 
        // modules from the network has to be a WCM module 
        // Ensure the device is connected as a dialog alerting the user 
        // and displaying normal single reads and tagged reads in its own 
        // simple thread. 
        private bool ConnectToWCMDevice(ref OrbitModuleWCM wcm, int WCM_DeviceToRead, int WCM_ChannelToRead)
        {
            // Stays false unless the polling loop ends without timing out.
            bool deviceConnected = false;

            // Ensure connection to Orbit
            if (Orbit.Connected == true)
            {
                // In this example the first module must be a WCM12 module
                if (Orbit.Networks[NETINDEX].Modules.Count == 0)
                {
                    // An empty network is reported and the method returns false.
                    Output("No modules on Orbit network.");
                }
                else if (Orbit.Networks[NETINDEX].Modules[0].ModuleType == eModuleType.eWCM)
                {
                    // The cast follows the ModuleType check, so only an eWCM module at index 0
                    // reaches it.
                    wcm = (OrbitModuleWCM)Orbit.Networks[NETINDEX].Modules[0];


                    // Ensure the device is connected as a dialog alerting the user 
                    // and then displaying normal single reads and tagged reads in its own 
                    // simple thread. 

                    Output("\r\n\r\n" + "Waiting until device is connected...");

                    OrbitChannelReadings rdngs;
                    // Distinguishes leaving by timeout from leaving by settled readings once the
                    // loop ends.
                    bool timeOut = false;
                    Stopwatch stopWatch = new Stopwatch();
                    stopWatch.Start();

                    // Polls until the status and reading settle or 20 seconds pass; this runs on
                    // the caller's thread.
                    for (; ; )
                    {
                        // First attempt may fail, respond by waiting and reading again
                        // (The device status indicates if the device is connected and ready)
                        eWCM_DeviceStatus stts = wcm.Devices[WCM_DeviceToRead].ConnectionStatus;
                        // Waits 50 ms before reading unless the status is already eNotConnecting.
                        if (stts != eWCM_DeviceStatus.eNotConnecting)
                            System.Threading.Thread.Sleep(50);

                        // Read all the channels for demonstration purposes
                        rdngs = wcm.Devices[WCM_DeviceToRead].ReadAllChannels();

                        // Abort if the attempt takes too long
                        if (stopWatch.ElapsedMilliseconds > 20000)
                        {
                            timeOut = true;
                            break;
                        }

                        // As long as the device status and channel reading settle to some expected values, the loop terminates
                        if ((stts == eWCM_DeviceStatus.eNotConnecting || stts == eWCM_DeviceStatus.eConnecting) &&
                            (rdngs[WCM_ChannelToRead].Status != eReadingError.eSensorNotExist))
                        {
                            break;
                        }
                    }

                    stopWatch.Stop();

                    if (timeOut == true)
                    {
                        Output("Device timed out on attempting to connect.");
                    }
                    else
                    {
                        deviceConnected = true;
                    }
                }
                else
                {
                    Output("Module at index 0 is NOT a WCM module.");
                }
            }
            else
            {
                Output("Not connected to Orbit");
            }

            // True only when the WCM module at index 0 was found and the loop exited without
            // timeout; wcm has been assigned in that case.
            return deviceConnected;
        }


        // A Single read
        private void bWCM_ReadNormal_Click(object sender, EventArgs e)
        {
            // Prevent Multiple and Simultaneous Calls. 
            // Exceptions may occur if there is device contention
            bWCM_ReadNormal.Enabled = false;

            // Device 0 and channel 0 are used for both WCM demonstrations.
            int WCM_DeviceToRead = 0;
            int WCM_ChannelToRead = 0;

            OrbitModuleWCM wcm = null;

            // Any exception is reported, and the code after the catch still re-enables the button.
            try
            {
                if (ConnectToWCMDevice(ref wcm, WCM_DeviceToRead, WCM_ChannelToRead) == true)
                {
                    OrbitChannelReadings readingsAll;
                    OrbitChannelReadings readings;
                    OrbitChannelReadings readingsA;

                    // See reading all for info only
                    readingsAll = wcm.Devices[WCM_DeviceToRead].ReadAllChannels();

                    // Channel Mask: Bit 0 = Channel 0, Bit1 = Channel 1 ...
                    int channelMask = 1 << WCM_ChannelToRead;

                    // This second ReadAllChannels replaces the first result, and it is the one
                    // printed below.
                    readingsAll = wcm.Devices[WCM_DeviceToRead].ReadAllChannels();

                    // A normal single read with mask
                    readings = wcm.Devices[WCM_DeviceToRead].Read(channelMask);

                    // A normal single read with mask, control code and reading uom
                    readingsA = wcm.Devices[WCM_DeviceToRead].Read(channelMask, eRead3_ControlCode.ePerformDataAquisition, eRead3_UOM.ePresentationUOM);

                    // A request to provide the Orbit server with details for a single channel 
                    OrbitChannelData channelData = wcm.Devices[WCM_DeviceToRead].GetChannelData(WCM_ChannelToRead);

                    // Stroke uses "##0.#", so 12.34 prints as 12.3.
                    Output("\r\nChannel " + WCM_ChannelToRead.ToString() + ". "
                        + "ID: " + channelData.ChannelIdentity + ", Stroke: " + channelData.Stroke.ToString("##0.#") + ". ");


                    Output("\r\nReading (From ReadAllChannels): " + readingsAll[WCM_ChannelToRead].Reading.ToString() + ". "
                                                     + "Status: " + readingsAll[WCM_ChannelToRead].Status.ToString() + ". ");

                    Output("\r\nReading (From Single Channel): " + readings[0].Reading.ToString() + ". "
                                                      + "Status: " + readings[0].Status.ToString() + ". ");

                    Output("\r\nReading (From Single Channel in Inches): " + readingsA[0].Reading.ToString() + ". "
                                                      + "Status: " + readingsA[0].Status.ToString() + ". ");
                }
            }
            catch (Exception exc)
            {
                Output("ERROR:\r\n " + exc.Message + "\r\n");
            }

            // Resetting Prevention 
            bWCM_ReadNormal.Enabled = true;
        }

        private void bWCM_ReadTagged_Click(object sender, EventArgs e)
        {
            // Prevent Multiple Calls DO NOT PUT USER INPUTS IN THE BACKGROUND TASK 
            bWCM_ReadTagged.Enabled = false;

            int WCM_DeviceToRead = 0;
            int WCM_ChannelToRead = 0;

            OrbitModuleWCM wcm = null;

            // The connect wait runs on the UI thread and can block it for up to 20 seconds; the
            // button stays disabled throughout.
            if (ConnectToWCMDevice(ref wcm, WCM_DeviceToRead, WCM_ChannelToRead) == true)
            {
                // The returned value is not used; on this path the task's finally re-enables the
                // button.
                ReadTaggedTask(wcm, WCM_DeviceToRead, WCM_ChannelToRead);
            }
            else
            {
                // Resetting Prevention 
                bWCM_ReadTagged.Enabled = true;
            }
        }

        // Application Task
        private bool ReadTaggedTask(OrbitModuleWCM wcm, int WCM_DeviceToRead, int WCM_ChannelToRead)
        {

            // Create a background task to investigate Tag and Reading until 
            // a new tag is seen indicating a new tagged reading or until another reading or terminate 
            // command is received then update the dialog

            // Make a task to ensure it does not in anyway impact the user interface
            Task t = new Task(
                () =>
                {
                    // The whole body is in a try so any device error is reported through Invoke,
                    // and the finally still runs.
                    try
                    {

                        // Initial read to get a tag
                        OrbitChannelReadings res = wcm.Devices[WCM_DeviceToRead].ReadAllChannels(eRead3_ControlCode.eAcknowledgeTag);

                        int initialTag = res[WCM_ChannelToRead].TagNumber;

                        // Report to the user...
                        Action a = () =>
                        {
                            Output("Waiting for tag. " + "\r\n");

                        };
                        // Invoke marshals the output onto the UI thread and blocks this task until
                        // it has run.
                        this.Invoke(a);

                        // Read again and again until a new tag is found (or until an additional major command is made such as another Read or Shutdown of RBX)
                        do
                        {
                            // Polls every 50 ms, comparing each new tag number with the baseline
                            // and checking bExitLoop on each pass.
                            Thread.Sleep(50);

                            // Subsequently tag reads are preceded by the acknowledge tag
                            res = wcm.Devices[WCM_DeviceToRead].ReadAllChannels(eRead3_ControlCode.eAcknowledgeTag);
                        } while (res[WCM_ChannelToRead].TagNumber == initialTag && bExitLoop == false);


                        // Update the application...
                        this.Invoke(new Action(() =>
                        {
                            // Prints the last reading whether the loop ended on a new tag or on
                            // bExitLoop.
                            Output("New tagged reading: " + res[WCM_ChannelToRead].Reading.ToString() + ". " +
                                "Status: " + res[WCM_ChannelToRead].Status.ToString() + ". " +
                                "Tag number: " + res[WCM_ChannelToRead].TagNumber.ToString());
                        }
                        ));
                    }
                    catch (Exception Ex)
                    {
                        // Update the application...
                        this.Invoke(new Action(() =>
                        {
                            Output("ERROR:\r\n" + "Waiting for tag exception. " + Ex.Message + "\r\n");
                        }
                        ));
                    }

                    finally
                    {
                        // Runs on every path, so the button is re-enabled after success or error.
                        this.Invoke(new Action(() =>
                        {
                            // Resetting Prevention 
                            bWCM_ReadTagged.Enabled = true;
                        }
                        ));
                    }

                });

            // The task runs on a thread-pool thread and is not awaited, so the click handler
            // returns at once and this method always returns true. The exit flag is cleared on
            // the UI thread before the task starts, so a form close that follows always ends it.
            bExitLoop = false;
            t.Start();

            return true;
        }
    }
}
