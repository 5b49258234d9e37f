/*
 * Log entry whose LogDate defaults to local DateTime.Now when the object is created.
 */
using JalleTro.Library.Enum;
using System;

namespace JalleTro.Library.Entities
{
    public class LogResult
    {
        public string Message { get; set; }
        public DateTime LogDate { get; set; } = DateTime.Now;
        public LogType LogType { get; set; }
    }
}
