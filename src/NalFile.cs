/*
 * XML model with root element NoteAlarm, holding a note and its alarms; Alarms starts as an empty
 * list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NoteAlarm2000
{
    [XmlRoot("NoteAlarm")]
    public class NalFile
    {
        public string Note { get; set; }
        public List<Alarm> Alarms { get; set; }
        public NalFile() { Alarms = new List<Alarm>(); }
    }
}
