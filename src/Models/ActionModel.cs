/*
 * Plain data classes passed between the Web API and the machine code: a requested action,
 * per-machine results and status, file entries, a generic response wrapper, a history query range,
 * main-screen events and drop-down items. They hold no logic and every member is a settable
 * property.
 */
using System;

namespace ZenviTo.Models
{
    /// <summary>
    /// API 交給機台執行的動作
    /// </summary>
    public class ActionModel
    {
        public string strFrom { get; set; }
        public string strAction { get; set; }
        ///機台ID，多台以逗號分隔
        public string strTo { get; set; }
        public string strFileName { get; set; }
        public string strFilePath { get; set; }
        public int IDestType { get; set; }
        public string strResultID { get; set; }
    }

    public class ActionResult
    {
        public int EID { get; set; }
        public string strFileName { get; set; }
        public string strPath { get; set; }
        public int IDestType { get; set; }
    }

    /// <summary>
    /// 執行狀態
    /// </summary>
    public class RetrunAction
    {
        public int EID { get; set; }
        public string Result { get; set; }
        public string Context { get; set; }
    }

    public class FileModel
    {
        public int FileID { get; set; }
        public string FolderName { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public long FileSize { get; set; }
    }

    /// <summary>
    /// Errors is one string, not a list, and nothing here ties Succeeded to Message or Errors.
    /// </summary>
    public class Response<T>
    {
        public T Data { get; set; }
        public bool Succeeded { get; set; }
        public string Message { get; set; }
        public string Errors { get; set; }
    }

    /// <summary>
    /// 查詢歷史
    /// </summary>
    public class HistroyQuery
    {
        public int EID { get; set; }
        /// <summary>
        /// Nothing here checks that DtStart is before DtEnd.
        /// </summary>
        public DateTime DtStart { get; set; }
        public DateTime DtEnd { get; set; }
    }

    /// <summary>
    /// 主畫面事件
    /// </summary>
    public class EventModel
    {
        public int ID { get; set; }
        public DateTime EventTime { get; set; }
        public string Img { get; set; }
        public string strMessage { get; set; }
    }

    /// <summary>
    /// 下拉選單項目
    /// </summary>
    public class cDDLitemStr
    {
        public string Dis { get; set; }
        /// <summary>
        /// The value is an int, shown with the text in Dis.
        /// </summary>
        public int Val { get; set; }
    }
}
