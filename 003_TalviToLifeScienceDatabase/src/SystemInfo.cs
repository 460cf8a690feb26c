/*
 * Data contract for the system record passed through GetSystemInformation and
 * UpdateSystemInformation. It carries an ID, a name, created and updated times, the schema and
 * software versions, and a type string. Only the DataMember properties are serialized.
 */
using System;
using System.Runtime.Serialization;

namespace TalviTo.LifeScience.Database
{
    [DataContract]
    public class SystemInfo
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime CreatedDate { get; set; }

        [DataMember]
        public DateTime UpdatedDate { get; set; }

        [DataMember]
        public string SchemaVersion { get; set; }

        [DataMember]
        public string SoftwareVersion { get; set; }

        [DataMember]
        public string Type { get; set; }
        public SystemInfo() { }
    }
}
