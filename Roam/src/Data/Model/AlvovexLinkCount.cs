/*
 * Stores a count for each link name together with the time it was stored, and treats an entry as
 * expired once more than five minutes have passed since that time.
 */
using System;
using SQLite;

namespace Roam.Data.Model
{
    public class AlvovexLinkCount
    {
        [PrimaryKey] public string LinkName { get; set; }

        public int Count { get; set; }

        public DateTime Timestamp { get; set; }

        [Ignore]
        public bool IsExpired => Timestamp.AddMinutes(5) < DateTime.Now;
    }
}
