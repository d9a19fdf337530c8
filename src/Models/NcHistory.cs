using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ZenviTo.Models
{
    /// <summary>
    /// NC檔上傳、下載、備份、還原
    /// </summary>
    public class NcHistory
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        /// <summary>
        /// 機台ID
        /// </summary>
        public int EID { get; set; }

        /// <summary>
        /// 目的地 0:PRG\USER 1,2:IC1 3:FUSB
        /// </summary>
        public int IDestType { get; set; }

        /// <summary>
        /// 檔名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 時間
        /// </summary>
        public DateTime DateTime { get; set; }

        ///0:上傳  1：還原  2：下載  3：備份
        public int Action { get; set; }

        ///執行結果
        public string strResult { get; set; }

        ///Result代碼
        public string strResultID { get; set; }

        ///路徑
        public string strPath { get; set; }

        ///回傳代碼說明
        public string strMapCode { get; set; }

        ///完成後刪除檔案
        public bool bolDelFile { get; set; }

        ///要刪除的檔案
        public string strDelFilePath { get; set; }
    }
}
