/*
 * Plain data row holding a selection flag, type, name, last-edit time and size.
 */
using System;

namespace ForBrowser
{
    internal class MyFtpInfo
    {
        public bool Sel { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public DateTime LastEdit { get; set; }
        public double Size { get; set; }
    }
}
