/*
 * Holds one selectable mail row: a selection flag, the MailKit UniqueId, the subject and the date.
 */
using System;
using MailKit;

namespace ForBrowser
{
    public class MyMailMessageGrid
    {
        public bool Sel { get; set; }
        public UniqueId Uid { get; set; }
        public string Subject { get; set; }
        public DateTimeOffset Date { get; set; }
    }
}
