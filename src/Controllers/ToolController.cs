/*
 * Web API controller for machine tool data. PATCH and PUT look up the equipment row by ID in
 * SQLite and find the machine in the cached "CncInfoList". If that machine is connected, they
 * store an ActionModel under the single cache key "API", describing either a restore (PC->CNC) or
 * a backup download (CNC->PC) in the machine's App_Data TOOL folder. They return without waiting
 * for the transfer. PostToolHistroy reads ToolHistroy rows for one EID within a date range, and
 * Get lists the backup files in that same TOOL folder.
 */
using Dapper;
using ZenviTo.Comm;
using ZenviTo.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http;


namespace ZenviTo.Controllers
{   
    public class ToolController : ApiController
    {
        SQLLite.SQLiteHelper _DBL = new SQLLite.SQLiteHelper();

        #region RestFul
        public async Task<IHttpActionResult> PATCH(int SetEID, string strName)
        {
            string SqlText = $" Select * From EquipmentTable where ID=@EID ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@EID", SetEID, DbType.String);
            EquipmentTable vEqp = _DBL.Query<EquipmentTable>(SqlText, parameters).FirstOrDefault();

            if (vEqp == null)
            {
                return BadRequest($"無 {SetEID.ToString()} EID");
            }

            #region  執行還原動作
            List<CncInfoModel> vObject = CacheExt.GetCache<List<CncInfoModel>>("CncInfoList");
            CncInfoModel VFIND = vObject.Where(R => R.EID == SetEID.ToInt32OrDefault(0)).FirstOrDefault();
            if (VFIND != null)
            {
                // A machine that is listed but not connected gets a BadRequest, so no action is
                // queued for it.
                if (VFIND.BolConn)
                {
                    string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"); //取得專案目錄
                    ActionModel Act = new ActionModel();
                    Act.strFrom = "PC->CNC";
                    Act.strAction = "PATCHToolReStore";
                    Act.strTo = SetEID.ToString();
                    Act.strFileName = strName;
                    // The path is App_Data, then the machine name, then TOOL, with a trailing
                    // backslash. For MachName "M01" this gives "<base>\App_Data\M01\TOOL\", the
                    // same folder Get lists.
                    Act.strFilePath = root + @"\" + vEqp.MachName.ToString() + @"\TOOL\";
                    // CacheAdd replaces any existing "API" entry, so an earlier action that has
                    // not yet been taken is overwritten. With false, no absolute expiration is
                    // set, so the entry stays until it is removed.
                    CacheExt.CacheAdd<ActionModel>("API", Act, false);
                    // PATCH reports failures as BadRequest and success as an empty 200. PUT
                    // instead always returns 200 with a Response body.
                    return Ok();
                }
                return BadRequest("該機台尚未連線 ");
            }
            else
            {
                return BadRequest($"無 {SetEID.ToString()} EID");
            }
            #endregion
        }


        public async Task<IHttpActionResult> PUT(int SetEID)
        {
            string SqlText = $" Select * From EquipmentTable where ID=@EID ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@EID", SetEID, DbType.String);
            EquipmentTable vEqp = _DBL.Query<EquipmentTable>(SqlText, parameters).FirstOrDefault();
            Response<string> Result = new Response<string>();
            if (vEqp == null)
            {
                Result.Message = string.Format("查無 SetEID {0} 設備資料", SetEID);
                Result.Succeeded = false;
                return Ok(Result);
            }
            // Succeeded starts false, so the not-connected and unknown-EID branches report
            // failure. Only the connected branch sets it to true.
            Result.Succeeded = false;
            List<CncInfoModel> vObject = CacheExt.GetCache<List<CncInfoModel>>("CncInfoList");

            CncInfoModel VFIND = vObject.Where(R => R.EID == SetEID.ToInt32OrDefault(0)).FirstOrDefault();
            if (VFIND != null)
            {
                if (VFIND.BolConn)
                {
                    string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"); //取得專案目錄
                    ActionModel Act = new ActionModel();
                    Act.strFrom = "CNC->PC";
                    Act.strAction = "PUTToolBack";
                    Act.strTo = SetEID.ToString();
                    Act.strFilePath = root + @"\" + vEqp.MachName.ToString() + @"\TOOL\";
                    CacheExt.CacheAdd<ActionModel>("API", Act, false);                    
                    Result.Message = "執行刀具資料下載中，請稍後至歷史記錄確認下載結果";
                    Result.Succeeded = true;
                }
                else
                {
                    Result.Message = "該機台尚未連線 ";                    
                }                
            }
            else
            {
                Result.Message = "無 " + SetEID.ToString() + " EID";             
            }
            return Ok(Result);
        }
        #endregion

        #region 方法
        /// <summary>
        /// 查詢刀具歷史
        /// </summary>
        /// <param name="query"> </param>
        /// <returns></returns>
        [Route("api/Tool/PostToolHistroy")]
        public Response<List<ToolHistroy>> PostToolHistroy([FromBody] HistroyQuery query)
        {
            Response<List<ToolHistroy>> Result = new Response<List<ToolHistroy>>();
            if (query != null)
            {
                try
                {
                    // SQL BETWEEN includes both ends, so rows stamped exactly at DtStart or DtEnd
                    // are returned.
                    string SQL = @"Select * From ToolHistroy where EID=@eid and DateTime between @a and @b";
                    DynamicParameters parameters = new DynamicParameters();

                    parameters.Add("@eid", query.EID, DbType.Int32);
                    parameters.Add("@a", query.DtStart, DbType.DateTime);
                    parameters.Add("@b", query.DtEnd, DbType.DateTime);
                    Result.Data = _DBL.Query<ToolHistroy>(SQL, parameters).ToList();
                }
                catch (Exception ex)
                {
                    Result.Errors = ex.Message;
                }
                // Succeeded is set even after a caught exception. In that case Data was never
                // assigned, so the check below turns it back to false with the no-data message,
                // and Errors keeps the exception text.
                Result.Succeeded = true;
                if (Result.Data == null || Result.Data.Count() == 0)
                {
                    Result.Message = "查詢無資料";
                    Result.Succeeded = false;
                }
                else
                {
                    Result.Message = String.Format("查詢 共{0}筆", Result.Data.Count());
                }                
            }
            else
            {
                Result.Message = "無法查詢，參數有問題";
            }
            return Result;
        }
            /// <summary>
            /// 取得刀具備份資料
            /// </summary>
            /// <returns></returns>
            public Response<List<FileModel>> Get(int SetEID, int itype)
        {
            string SqlText = $" Select * From EquipmentTable where ID=@EID ";
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("@EID", SetEID, DbType.String);
            EquipmentTable vEqp = _DBL.Query<EquipmentTable>(SqlText, parameters).FirstOrDefault();
            Response<List<FileModel>> Result = new Response<List<FileModel>>();
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"); //取得專案目錄
            List<FileModel> vLoacl = new List<FileModel>();
            // If the equipment is missing or the folder does not exist, Data stays null. The check
            // below then reports no backups.
            if (vEqp != null && Directory.Exists(root + @"\" + vEqp.MachName + @"\TOOL\"))
            {
                DirectoryInfo TheFolder = new DirectoryInfo(root + @"\" + vEqp.MachName + @"\TOOL\");
                int i = 1;
                // GetFiles lists only top-level files, not subfolders, in no guaranteed order.
                // FileID is a 1-based position in that listing, not a stable identifier.
                foreach (var vFile in TheFolder.GetFiles())
                {                 
                    FileModel Model = new FileModel();
                    Model.FileID = i++;
                    Model.FileName = vFile.Name;
                    Model.FilePath = vFile.FullName;
                    Model.FileSize = vFile.Length;                   
                    vLoacl.Add(Model);
                }
                Result.Data = vLoacl;
            }
            Result.Succeeded = true;
            // An existing but empty TOOL folder also ends here with Succeeded false.
            if (Result.Data == null || Result.Data.Count() == 0)
            {
                Result.Message = "無備份資料";
                Result.Succeeded = false;
            }
            return Result;
        }

        #endregion
    }
}
