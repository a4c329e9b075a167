/*
 * Log line record: text, a timestamp taken from DateTime.Now when the object is created, and a
 * display colour defaulting to black.
 */
using System;

namespace JallaNix.TypeInfos
{
    public class LogInfo
    {
        public string LogText { get; set; }
        public DateTime LogTime { get; set; } = DateTime.Now;
        public System.Drawing.Color Color { get; set; } = System.Drawing.Color.Black;
    }
}
