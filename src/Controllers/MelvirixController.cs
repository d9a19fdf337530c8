/*
 * Exposes two read-only lists: every equipment row from the SQLite table, and the live CNC info
 * list kept in the cache under "CncInfoList". Both wrap the list in a Response and set Succeeded
 * false with a message when the list is null or empty. Otherwise they report the item count.
 */
using ZenviTo.Comm;
using ZenviTo.Models;
using ZenviTo.SQLLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using NSwag.Annotations;

namespace ZenviTo.Controllers
{
    /// <summary>
    /// 一般設備CNC機台上傳資料
    /// </summary>
    public class MelvirixController : ApiController
    {
        private SQLiteHelper _DBL = new SQLiteHelper();

        /// <summary>
        /// 取機台上傳資訊
        /// </summary>
        /// <returns></returns>
        public Response<List<EquipmentTable>> GetAllEqp()
        {
            Response<List<EquipmentTable>> Res = new Response<List<EquipmentTable>>();
            // GetALL returns every row, and ToList materializes them so Count can be taken below.
            Res.Data = _DBL.GetALL<EquipmentTable>().ToList();
            Res.Succeeded = true;
            if (Res.Data == null || Res.Data.Count() == 0)
            {
                Res.Message = "尚未新增機台資訊";
                Res.Succeeded = false;
                return Res;
            }
            Res.Message = string.Format("機台資訊 共{0}筆", Res.Data.Count());
            return Res;
        }


        /// <summary>
        /// The cached list object itself is returned as Data, not a copy made here. A missing cache
        /// entry leaves Data null and yields a failed response.
        /// </summary>
        public Response<List<CncInfoModel>> PostCncInfoList()
        {
            Response<List<CncInfoModel>> Res = new Response<List<CncInfoModel>>();
            List<CncInfoModel> vObject = CacheExt.GetCache<List<CncInfoModel>>("CncInfoList"); //所有CNC資訊

            if (vObject != null)
            {
                Res.Data = vObject;
            }
            Res.Succeeded = true;
            if (Res.Data == null || Res.Data.Count() == 0)
            {
                Res.Message = "尚未有機台資訊，請確認是否有新增機台";
                Res.Succeeded = false;
                return Res;
            }
            Res.Message = string.Format("機台資訊 共{0}筆", Res.Data.Count());
            return Res;
        }
    }
}
