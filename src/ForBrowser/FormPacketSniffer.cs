/*
 * Captures packets from the interface named in the settings into a pcap file, then files that file
 * when capture stops. GetInterfacesList and the start match build the same text for each device,
 * so a value picked from the list finds its device again. Start opens the device, opens a file
 * writer on it, hooks the arrival handler and starts capture. Each arrival then writes one packet
 * and counts it on the capture thread. Stop ends capture, closes the devices, reports the count,
 * moves the file into sCurrentFolderSave and appends its hash. A null devCapture marks the idle
 * state, so repeated Start or Stop clicks do nothing.
 */
using SharpPcap;
using SharpPcap.LibPcap;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ForBrowser
{
    /// <summary>
    /// Hidden companion that captures the network traffic of a capture into a pcap file. The
    /// interface is the one chosen in the settings; at stop the file goes into the capture folder
    /// with its hash line.
    /// </summary>
    public class FormPacketSniffer : FormBase
    {
        public Button btnCaptureStop;
        private Button btnCaptureStart;
        private Label lblStatus;

        /// <summary>
        /// Non-null only while a capture runs; both click handlers test it to ignore repeated
        /// clicks.
        /// </summary>
        private ICaptureDevice devCapture;
        private CaptureFileWriterDevice fwCapture;
        /// <summary>
        /// Incremented on the capture thread and read on the UI thread, which is why both sides use
        /// Interlocked.
        /// </summary>
        private long iPackets;

        public FormPacketSniffer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The capture interfaces as the settings list them; empty when capture is unavailable.
        /// </summary>
        public static string[] GetInterfacesList()
        {
            List<string> lstInterfaces = new List<string>();
            try
            {
                foreach (ICaptureDevice dev in CaptureDeviceList.Instance)
                {
                    lstInterfaces.Add(InterfaceText(dev));
                }
            }
            catch (Exception ex)
            {
                OLog.Log(LogTarget.File, "WARNING: capture interfaces unavailable: " + ex.Message, false);
                // Any failure while listing gives an empty array, never a partial list.
                lstInterfaces.Clear();
            }
            return lstInterfaces.ToArray();
        }

        /// <summary>
        /// A device with description "D" and name "N" gives "D (N)"; a device with no description
        /// gives just "N".
        /// </summary>
        private static string InterfaceText(ICaptureDevice dev)
        {
            if (string.IsNullOrEmpty(dev.Description)) return dev.Name;
            return dev.Description + " (" + dev.Name + ")";
        }

        public void btnCaptureStart_Click(object sender, EventArgs e)
        {
            if (devCapture != null) return;
            try
            {
                ICaptureDevice devFound = null;
                // New() builds a fresh device list, so the device opened here is not the shared
                // Instance object used for listing.
                foreach (ICaptureDevice dev in CaptureDeviceList.New())
                {
                    // The setting matches either the full list text or the bare device name; the
                    // first matching device wins.
                    if (InterfaceText(dev).Equals(GlobalVar.Prop_Gen_Interface) || dev.Name.Equals(GlobalVar.Prop_Gen_Interface))
                    {
                        devFound = dev;
                        break;
                    }
                }
                if (devFound == null)
                {
                    OLog.Log(LogTarget.File, "WARNING: capture interface not found: " + GlobalVar.Prop_Gen_Interface, false);
                    lblStatus.Text = "Interface not found";
                    return;
                }

                // Promiscuous mode takes all frames seen on the link, not only those addressed to
                // this host. Reads time out after 500 ms, and Immediate hands packets over without
                // buffering.
                devFound.Open(new DeviceConfiguration { Mode = DeviceModes.Promiscuous, ReadTimeout = 500, Immediate = true });
                fwCapture = new CaptureFileWriterDevice(GlobalVar.Glb_NetCaptureFile);
                // The writer takes its link type from the device, so the device must already be
                // open.
                fwCapture.Open(devFound);
                // The count is reset and the handler hooked before StartCapture, so no early
                // packet is missed.
                iPackets = 0;
                devFound.OnPacketArrival += Device_OnPacketArrival;
                // devCapture is set only once the device and writer are open, so a failure before
                // this point leaves the idle state.
                devCapture = devFound;
                devCapture.StartCapture();

                OLog.Log(LogTarget.File, "INFO: packet capture started on " + devCapture.Name, false);
                lblStatus.Text = "Capturing on " + devCapture.Name;
                btnCaptureStart.Enabled = false;
                btnCaptureStop.Enabled = true;
            }
            catch (Exception ex)
            {
                OLog.Log(LogTarget.File, "ERROR: packet capture start: " + ex.Message, false);
                lblStatus.Text = ex.Message;
                // Releases whichever of the device and writer are stored, so the next start begins
                // from nothing.
                CloseDevices();
            }
        }

        private void Device_OnPacketArrival(object sender, PacketCapture e)
        {
            // Runs on the capture thread; the writer is closed only after that thread has ended.
            fwCapture.Write(e.GetPacket());
            Interlocked.Increment(ref iPackets);
        }

        public void btnCaptureStop_Click(object sender, EventArgs e)
        {
            if (devCapture == null) return;
            try
            {
                // A failing StopCapture is only logged; the devices are still closed and the file
                // still filed.
                devCapture.StopCapture();
            }
            catch (Exception ex)
            {
                OLog.Log(LogTarget.File, "ERROR: packet capture stop: " + ex.Message, false);
            }
            // Closed before the move, so the pcap file is complete and no longer held open when
            // File.Move runs.
            CloseDevices();
            btnCaptureStart.Enabled = true;
            btnCaptureStop.Enabled = false;
            lblStatus.Text = "Stopped: " + Interlocked.Read(ref iPackets).ToString() + " packets";
            OLog.Log(LogTarget.File, "INFO: packet capture stopped, " + Interlocked.Read(ref iPackets).ToString() + " packets", false);

            // The capture file is written in the working folder and filed in the capture folder.
            if (File.Exists(GlobalVar.Glb_NetCaptureFile))
            {
                // File.Move throws when a file of this name already exists in the destination
                // folder.
                string sDest = GlobalWeb.sCurrentFolderSave + "\\" + GlobalVar.Glb_NetCaptureFile;
                File.Move(GlobalVar.Glb_NetCaptureFile, sDest);
                // The hash is taken of the file at its new path, and its text is appended to the
                // running sStrFileHash.
                GlobalWeb.sStrFileHash += UtilString.AddHashes(sDest);
            }
        }

        /// <summary>
        /// The device is closed before the writer, because the arrival handler writes to fwCapture.
        /// </summary>
        private void CloseDevices()
        {
            if (devCapture != null)
            {
                devCapture.OnPacketArrival -= Device_OnPacketArrival;
                devCapture.Close();
                devCapture = null;
            }
            if (fwCapture != null)
            {
                fwCapture.Close();
                fwCapture = null;
            }
        }

        /// <summary>
        /// Stop starts disabled, and the window is a tool window kept off the taskbar.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCaptureStart = new System.Windows.Forms.Button();
            this.btnCaptureStop = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCaptureStart
            // 
            this.btnCaptureStart.Location = new System.Drawing.Point(12, 12);
            this.btnCaptureStart.Name = "btnCaptureStart";
            this.btnCaptureStart.Size = new System.Drawing.Size(120, 32);
            this.btnCaptureStart.Text = "Start";
            this.btnCaptureStart.Click += new System.EventHandler(this.btnCaptureStart_Click);
            // 
            // btnCaptureStop
            // 
            this.btnCaptureStop.Enabled = false;
            this.btnCaptureStop.Location = new System.Drawing.Point(140, 12);
            this.btnCaptureStop.Name = "btnCaptureStop";
            this.btnCaptureStop.Size = new System.Drawing.Size(120, 32);
            this.btnCaptureStop.Text = "Stop";
            this.btnCaptureStop.Click += new System.EventHandler(this.btnCaptureStop_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(12, 52);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(360, 48);
            // 
            // FormPacketSniffer
            // 
            this.ClientSize = new System.Drawing.Size(384, 110);
            this.Controls.Add(this.btnCaptureStart);
            this.Controls.Add(this.btnCaptureStop);
            this.Controls.Add(this.lblStatus);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FormPacketSniffer";
            this.ShowInTaskbar = false;
            this.Text = "Packet sniffer";
            this.ResumeLayout(false);
        }
    }
}
