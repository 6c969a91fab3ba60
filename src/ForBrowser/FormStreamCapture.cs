namespace ForBrowser
{
    /// <summary>
    /// Hidden companion that recognises and saves media streams during a capture.
    /// </summary>
    public class FormStreamCapture : FormBase
    {
        public FormStreamCapture()
        {
            this.Name = "FormStreamCapture";
        }

        public string CheckUrl(string sUrl)
        {
            return string.Empty;
        }

        public void StopStreamCapture()
        {
        }
    }
}
