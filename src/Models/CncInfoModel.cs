/*
 * One machine's status snapshot: ID, name, connection flag, main program, mode and run texts, and
 * production count.
 */
namespace ZenviTo.Models
{
    /// <summary>
    /// 基本訊息 EID,機台名稱，連線，執行程序
    /// </summary>
    public class CncInfoModel
    {
        public int EID { get; set; }
        public string MachName { get; set; }
        public bool BolConn { get; set; }
        public string MainPrg { get; set; }
        public string AutMsg { get; set; }
        public string RunMsg { get; set; }
        public int ProductionCount { get; set; }
    }
}
