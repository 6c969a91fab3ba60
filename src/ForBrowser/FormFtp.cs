namespace ForBrowser
{
    /// <summary>
    /// FTP capture window, opened from the main window's FTP button.
    /// </summary>
    public class FormFtp : FormBase
    {
        public FormFtp()
        {
            this.Name = "FormFtp";
            this.Text = "FTP";
        }
    }
}
