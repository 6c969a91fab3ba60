using System;
using System.Windows.Forms;

namespace ForBrowser
{
    /// <summary>
    /// Hidden companion that captures the network traffic of a capture into a pcap file.
    /// </summary>
    public class FormPacketSniffer : FormBase
    {
        public Button btnCaptureStop = new Button();

        public FormPacketSniffer()
        {
            this.Name = "FormPacketSniffer";
            btnCaptureStop.Enabled = false;
        }

        public static string[] GetInterfacesList()
        {
            return new string[0];
        }

        public void btnCaptureStart_Click(object sender, EventArgs e)
        {
        }

        public void btnCaptureStop_Click(object sender, EventArgs e)
        {
        }
    }
}
