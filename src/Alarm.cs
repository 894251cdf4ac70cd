/*
 * Holds one alarm's settings as a serializable record; each new instance gets a fresh GUID string
 * and defaults of 07:00, "Alarm", beep sound, empty note and enabled.
 */
using System;
using System.Xml.Serialization;

namespace NoteAlarm2000
{
    [Serializable]
    public class Alarm
    {
        public string Id { get; set; }
        public string Time { get; set; }       // HH:mm
        public string Label { get; set; }
        public string Sound { get; set; }      // "beep"/"chime"/"pulse"/"digital"/"gentle"
        public string Note { get; set; }       // plain-text memo attached to this alarm
        public bool Enabled { get; set; }

        /// <summary>
        /// Runtime-only state kept out of XML, so after a reload Fired is false and SnoozeUntil is
        /// null.
        /// </summary>
        [XmlIgnore] public bool Fired { get; set; }
        [XmlIgnore] public DateTime? SnoozeUntil { get; set; }

        public Alarm()
        {
            Id = Guid.NewGuid().ToString();
            Time = "07:00";
            Label = "Alarm";
            Sound = "beep";
            Note = "";
            Enabled = true;
        }
    }
}
