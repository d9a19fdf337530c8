/*
 * Data classes for what is read from a CNC: a file entry with its type, date text and size; an
 * alarm text with its type; a named load reading with speed, deviation, current limits and
 * overload; and one machine's file backup result with a success flag and mapped code text.
 */
using System;

namespace ZenviTo.Models
{
    /// <summary>
    /// CNC上的檔案 IType 0:PRG\USER 1:IC1 3:FUSB
    /// </summary>
    public class CncFile
    {
        public Guid CncGuid { get; set; }
        public string Name { get; set; }
        public int IType { get; set; }
        /// <summary>
        /// The date is kept as text, not as a DateTime.
        /// </summary>
        public string strDatetime { get; set; }
        public string Command { get; set; }
        public int Size { get; set; }
    }

    //警報
    public class CncAlarm
    {
        public string AlarmMsg { get; set; }
        public int AlarmType { get; set; }
    }

    //主軸及馬達負載
    public class LoadMeter
    {
        public string Name { get; set; }
        public double Value { get; set; }
        public string Unit { get; set; }
        public double SPEED { get; set; }
        public double Deviation { get; set; }
        public double MAXCUR1 { get; set; }
        public double MAXCUR2 { get; set; }
        public double OverLoad { get; set; }
    }

    //刀具備份檔
    public class SimpleFileInfo
    {
        public string MachineName { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public bool BoolSuccess { get; set; }
        public string strMapCode { get; set; }
    }
}
