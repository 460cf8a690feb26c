/*
 * Holds one audit record: when it happened, which user, the event type and free-text details.
 */
using System;

namespace TalviTo.LifeScience.Database
{
    public class EventLog
    {
        public DateTime CreateTime { get; set; }

        public string UserName { get; set; }

        public EventTypes type { get; set; }

        public string Details { get; set; }
        
        public EventLog() { }
    }
}
