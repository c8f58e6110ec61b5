/*
 * Records one numbered message as a tree item, stamped with the local time when constructed; its
 * label comes from the counter, not the text.
 */
using System;
using BraviNo.Tresi;

namespace BraviNo.Tresi
{
    [Serializable]
    public class MessageItem : TreeItemViewModel
    {
        internal string msg;
        internal int counter;
        internal DateTime dt;
        public MessageItem(int counter, string msg)
        {
            this.counter = counter;
            this.msg = msg;
            this.dt = DateTime.Now;
            // For counter 3 both labels read "Event 3"; the message itself is exposed only through
            // Text.
            this.Name = this.DisplayName = "Event " + counter;
        }
        public int Count { get { return this.counter; } }
        public DateTime Timestamp { get { return this.dt; } }
        public string Text { get { return msg; } }
    }
}
