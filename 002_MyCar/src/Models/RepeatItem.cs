/*
 * A SQLite row keyed by ID. RepeatDB lists only rows whose Active text is "True" and carries
 * LastNotify over when the same ID is inserted again.
 */
using System;
using SQLite;

namespace MyCar.Models
{
    public class RepeatItem
    {
        [PrimaryKey]
        public string ID { get; set; }
        public string CarID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public DateTime Date { get; set; }
        public DateTime Time { get; set; }
        public string Note { get; set; }
        public DateTime LastNotify { get; set; }
        public string Active { get; set; }
    }

}
