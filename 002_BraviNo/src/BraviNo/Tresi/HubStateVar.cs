/*
 * Represents a hub state variable as a tree item with hub name, timestamp and JSON value; only
 * JsonValue is settable publicly, without change notification.
 */
using System;
using BraviNo.Tresi;

namespace BraviNo.Tresi
{
    [Serializable]
    public class HubStateVar : TreeItemViewModel
    {
        internal string hubName;
        internal string jsonValue;
        internal DateTime dt;
        public string HubName { get { return this.hubName; } }
        public DateTime Timestamp { get { return this.dt; } }
        public string JsonValue
        {
            get { return this.jsonValue; }
            set { this.jsonValue = value; }
        }
    }
}
