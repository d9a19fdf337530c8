using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;



namespace ZenviTo.Models
{

    /// <summary>
    /// 工具機備份、還原、下載檔案
    /// </summary>
    public class ToolHistroy
    {


        /// <summary>
        /// The database assigns ID on insert. FileSize is an int, so it cannot hold sizes above
        /// int.MaxValue (about 2 GB).
        /// </summary>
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

        /// <summary>
        /// 檔案大小
        /// </summary>
        public int FileSize { get; set; }

        ///0:備份  1：還原
        public int Action { get; set; }

        ///0：檔案傳輸成功
        ///0：檔案傳輸失敗
        ///11：CRC轉檔失敗
        public string strResult { get; set; }

        ///Result代碼
        ///000：檔案傳輸成功
        ///001：檔案傳輸失敗
        ///06B：無法打開檔案
        ///100：檔案尚未接收
        public string strResultID { get; set; }

        ///路徑
        public string strPath { get; set; }

        ///關聯表單
        public string strMapCode { get; set; }


    }






}
