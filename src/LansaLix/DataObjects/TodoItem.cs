/*
 * A table data object with a text field and a completion flag.
 */
using Microsoft.Azure.Mobile.Server;

namespace LansaLix.DataObjects
{
    public class TodoItem : EntityData
    {
        public string Text { get; set; }

        public bool Complete { get; set; }
    }
}
