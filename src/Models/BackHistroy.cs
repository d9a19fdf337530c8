using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ZenviTo.Models
{
    /// <summary>
    /// 工具機全備份、還原
    /// </summary>
    public class BackHistroy
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        /// <summary>
        /// 機台ID
        /// </summary>
        public int EID { get; set; }

        /// <summary>
        /// 檔名
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// 時間
        /// </summary>
        public DateTime DateTime { get; set; }

        ///1:備份  2：還原
        public int Action { get; set; }

        ///執行結果
        public string strResult { get; set; }

        ///Result代碼
        public string strResultID { get; set; }

        ///路徑
        public string strPath { get; set; }

        ///回傳代碼說明
        public string strMapCode { get; set; }
    }
}
