using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace ZenviTo.Models
{
    /// <summary>
    /// 機台設定
    /// </summary>
    public class EquipmentTable
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ID { get; set; }

        /// <summary>
        /// 機台名稱
        /// </summary>
        public string MachName { get; set; }

        /// <summary>
        /// 機台IP
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// 通訊埠
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// 設備型號
        /// </summary>
        public int Model { get; set; }
    }
}
