/*
 * Plain data record with an id, a name, a level, range and type strings, a description, UseRes,
 * UseNews and UseZt flags defaulting to false, and Patrol defaulting to true; BadWordResult
 * carries lists of it.
 */
using System;

namespace JallaNix.TypeInfos
{
    public class BadWordInfo
    {
        public int Id { get; set; } = 0;
        public string Name { get; set; } = "";
        public int Level { get; set; } = 0;
        public string Range { get; set; } = "";
        public string Type { get; set; } = "";
        public bool UseRes { get; set; } = false;
        public bool UseNews { get; set; } = false;
        public bool UseZt { get; set; } = false;
        public string Des { get; set; } = "";
        public bool Patrol { get; set; } = true;
    }
}
