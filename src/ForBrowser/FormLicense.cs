namespace ForBrowser
{
    /// <summary>
    /// The licence window, opened from the main window's License button.
    /// </summary>
    public class FormLicense : FormBase
    {
        public FormLicense()
        {
            this.Name = "FormLicense";
            this.Text = "License";
        }
    }
}
