/*
 * Represents one hub event as a tree node whose visible label follows the event name.
 */
using System;
using BraviNo.Tresi;

namespace BraviNo.Tresi
{
    [Serializable]
    public class HubEventItem : TreeItemViewModel
    {
        internal string eventName;
        internal string hubName;
        public string EventName
        {
            get { return this.eventName; }
            // eventName is stored without notification, then the same value is pushed into Name
            // and DisplayName, so renaming the event relabels the node.
            set { this.eventName = value; this.RaiseAndSetIfChanged(ref this.name, value, "Name"); this.RaiseAndSetIfChanged(ref this.displayName, value, "DisplayName"); }
        }
        public string HubName { get { return this.hubName; } set { this.hubName = value; } }
    }
}
