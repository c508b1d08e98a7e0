/*
 * An entity row for one API request, with its URL, caller IP, optional request time and response
 * status code.
 */
using System;

namespace LansaLix.Models
{
    public class APILogRecord
    {
        public long APILogRecordId { get; set; }
        public string RequestURL { get; set; }
        public string RequestIPAddress { get; set; }
        public DateTime? RequestTime { get; set; }
        public int ResponseStatusCode { get; set; }
    }
}
