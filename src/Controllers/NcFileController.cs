/*
 * Exposes Web API endpoints that let a client list, upload, download, back up and restore NC files
 * for CNC machines, and poll for the outcome. The command endpoints do not do the transfer
 * themselves: each builds an ActionModel with a result ID taken from the NcHistory row count, adds
 * it to the cache under the key "API" and returns that ID. The client then passes the ID to
 * GetRunInfo, which reads the NcHistory rows with that ID and reports "still running" while there
 * are none. Restore needs GetLocalNcFile to run first, because it resolves FileID against the file
 * list that call caches for each SetEID. Whether a machine is connected is read from the cached
 * "CncInfoList".
 */
using Dapper;
using ZenviTo.Models;
using ZenviTo.SQLLite;
using NLog;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using static ZenviTo.Comm.CacheExt;
using ZenviTo.Comm;

namespace ZenviTo.Controllers
{
    /// <summary>
    /// Each endpoint signals failure through the Response Succeeded and Message fields, or Errors,
    /// rather than through HTTP status codes. PostNcUpload is the exception: it returns 400 for bad
    /// input and 415 or 500 through HttpResponseException.
    /// </summary>
    public class NcFileController : ApiController
    {
        /// <summary>
        /// Created with each controller instance and used for every NcHistory and EquipmentTable
        /// query below.
        /// </summary>
        private SQLiteHelper _DBL = new SQLiteHelper();

        // GET: api/NcFile/5
        public Response<List<CncFile>> GetNcFile(string SetEID, int IDestType)
        {
            Response<List<CncFile>> rs = new Response<List<CncFile>>();
            // Destination types 0 to 3 are accepted; 4 and above get an error and leave Succeeded
            // at its default.
            if (IDestType >= 4)
            {
                rs.Errors = "目的地值多最到 3";
            }
            else
            {
                // The cache entry under the bare SetEID holds the machine's file list for all
                // destination types, so the list is filtered by IType here.
                var vObject = GetCache<List<CncFile>>(SetEID);

                if (vObject != null)
                {
                    rs.Data = vObject.Where(r => r.IType == IDestType).ToList();
                }
                // A missing cache entry and an empty filter result are treated the same way, as a
                // failed lookup with a prompt to check the connection.
                if (rs.Data == null || rs.Data.Count() == 0)
                {
                    rs.Message = "無該cnc的nc清單，請確認是否有連線";
                    rs.Succeeded = false;
                }
                else
                {
                    rs.Succeeded = true;
                }
            }
            return rs;
        }

        [Route("api/NcFile/GetLocalNcFile")]
        public Response<List<FileModel>> GetLocalNcFile(string SetEID)
        {
            string SqlText = " Select * From EquipmentTable where ID=@EID ";
            DynamicParameters Param = new DynamicParameters();
            Param.Add("@EID", SetEID, DbType.String);

            // When no EquipmentTable row has this ID, the method returns early and nothing is
            // cached. A later restore for this SetEID then finds no file list.
            var item = _DBL.Query<EquipmentTable>(SqlText , Param).FirstOrDefault();

            List<FileModel> listSource = new List<FileModel>();
            Response<List<FileModel>> rs = new Response<List<FileModel>>();
            if (item == null)
            {
                rs.Message = "查無 SetEID " + SetEID + " 設備資料";
                rs.Succeeded = false;

                return rs;
            }
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            // Backups are read from App_Data\<MachName>\RPG\Back under the application base
            // directory.
            var path = root + "\\" + item.MachName + "\\RPG\\Back";

            if (Directory.Exists(path))
            {
                // 指定目錄路徑
                DirectoryInfo rootDir = new DirectoryInfo(path);
                // FileIDs start at 1 and keep counting across all subfolders in enumeration order.
                // Two subfolders holding 2 and 3 files give IDs 1 to 5. PutNCRestroe resolves an
                // ID against the list cached below, so an ID stays valid only until the next call
                // rebuilds the list.
                int iFileID = 1;
                // 取得下層的目錄
                DirectoryInfo[] subDirs = rootDir.GetDirectories();

                // 遍歷每個目錄
                foreach (DirectoryInfo subDir in subDirs)
                {
                    // 取得目錄下的檔案
                    FileInfo[] files = subDir.GetFiles();

                    // 遍歷每個檔案
                    foreach (FileInfo file in files)
                    {
                        // 新增檔案到 listSource 中
                        listSource.Add(new FileModel
                        {
                            FolderName = subDir.Name,
                            FileName = file.Name,
                            FilePath = file.FullName,
                            FileSize = file.Length,
                            FileID = iFileID
                        });
                        // Only files one level down, inside the subfolders of Back, are listed.
                        // Files that sit directly in Back are skipped.
                        iFileID = iFileID + 1;
                    }
                }
            }

            // Any earlier entry under this per-machine key is removed when the lookup finds one,
            // so the new list can be added in its place.
            var vObject = GetCache<ActionModel>("GetLocalNcFile" + SetEID); 
            if (vObject!=null)
            {
                CacheDel<ActionModel>("GetLocalNcFile" + SetEID);
            }
            // The list is cached even when it is empty. PutNCRestroe then finds an empty list and
            // reports every FileID as not found.
            CacheAdd<List<FileModel>>("GetLocalNcFile" + SetEID, listSource, false);
            rs.Data = listSource;
            rs.Succeeded = true;
            if (rs.Data == null || rs.Data.Count() == 0)
            {
                rs.Message = "無備份資料";
                rs.Succeeded = false;
            }
            return rs;
        }

        // 上傳nc到cnc
        // POST api/NcFile
        public async Task<IHttpActionResult> PostNcUpload()
        {
            // Only multipart form posts are accepted; other content types get 415 before anything
            // is read.
            if (!Request.Content.IsMimeMultipartContent())
            {
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);
            }
            string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data"); 

            if (!Directory.Exists(root))
            {
                Directory.CreateDirectory(root);
            }

            try
            {
                // The whole multipart body is buffered in memory, so each part can be read more
                // than once.
                var provider = new MultipartMemoryStreamProvider();
                await Request.Content.ReadAsMultipartAsync(provider);

                string SqlText = " Select count(*) From NcHistory ";
                var vCount = _DBL.Query<int>(SqlText).ToList();
                // The result ID is the NcHistory row count plus one. The "######" format writes
                // the number without padding: with 41 rows the ID is "Upload42".
                int iMAX = vCount[0] + 1;

                // Act
                ActionModel Act = new ActionModel();
                Act.strResultID = "Upload" + iMAX.ToString("######");
                Act.strFrom = "PC->CNC";
                Act.strAction = "PostNcUpload";

                foreach (var item in provider.Contents)
                {
                    // Parts are matched by form field name with quotes removed. Parts with other
                    // names are ignored, and the parts may arrive in any order.
                    switch (item.Headers.ContentDisposition.Name.Trim('\"'))
                    {
                        case "File":
                            var fileName = item.Headers.ContentDisposition.FileName?.Trim('\"');
                            var fileBytes = await item.ReadAsByteArrayAsync();
                            if (fileName == null || fileName.Length == 0)
                                return BadRequest("無檔案名，請檢查是否有附加檔案");
                            // Path.GetFileName drops any folder part of the client's name, so the
                            // file always lands directly in App_Data. FileMode.Create overwrites a
                            // file with the same name.
                            var outputPath = Path.Combine(root, Path.GetFileName(fileName));
                            using (var output = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                            {
                                await output.WriteAsync(fileBytes, 0, fileBytes.Length);
                            }

                            // strFileName keeps the name as the client sent it, while strFilePath
                            // holds the saved location.
                            Act.strFileName = fileName;
                            Act.strFilePath = outputPath;
                            break;
                        case "SetEID":
                            string valueEID = string.Empty;
                            using (Stream s = item.ReadAsStreamAsync().Result)
                            {
                                using (StreamReader sr = new StreamReader(s))
                                {
                                    // The stream is rewound first so the whole field value is read
                                    // from its start.
                                    s.Seek(0, SeekOrigin.Begin);
                                    valueEID = sr.ReadToEnd();
                                    Act.strTo = valueEID;
                                }
                            }
                            break;
                        case "IDestType":
                            using (Stream s = item.ReadAsStreamAsync().Result)
                            {
                                using (StreamReader sr = new StreamReader(s))
                                {
                                    s.Seek(0, SeekOrigin.Begin);
                                    var value = sr.ReadToEnd();
                                    // When no IDestType part is sent, Act.IDestType keeps the
                                    // default of ActionModel.
                                    Act.IDestType = value.ToInt16OrDefault();
                                }
                            }
                            break;


                    }
                }

                // The check runs only after every part is processed, so a file may already be
                // saved to disk when the request is rejected for a missing SetEID.
                if (string.IsNullOrEmpty(Act.strTo))
                {
                    return BadRequest("SetEID 不得為空");
                }

                // Queuing the action under "API" is the only hand-off here; the caller uses the
                // returned strResultID to poll GetRunInfo.
                CacheAdd<ActionModel>("API", Act, false);

                return Ok(Act.strResultID);
            }
            catch (Exception e)
            {
                // Any failure while reading or saving is returned as a 500 whose body is the
                // exception message.
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.InternalServerError)
                {
                    Content = new StringContent(e.Message)
                });
            }
        }

        // 下載nc檔
        public async Task<IHttpActionResult> GetNcDownload(string SetEID, string FileName, int IDestType)
        {
            var vObject = CacheExt.GetCache<List<CncInfoModel>>("CncInfoList");

            Response<string> Result = new Response<string>();
            Result.Succeeded = false;

            // The machine is found by comparing the cached integer EID with SetEID converted by
            // ToInt32OrDefault.
            CncInfoModel VFIND = vObject.Where(R => R.EID == SetEID.ToInt32OrDefault()).FirstOrDefault();
            if (VFIND != null)
            {
                // An action is queued only when the machine is known and BolConn is set; otherwise
                // only Message explains why.
                if (VFIND.BolConn)
                {
                    // get action id 
                    string SqlText = " Select count(*) From NcHistory ";
                    var vCount = _DBL.Query<int>(SqlText).ToList();
                    int iMAX = vCount[0] + 1;

                    // Act
                    ActionModel Act = new ActionModel();
                    // The ID uses the same count-plus-one rule as the upload, with the prefix
                    // "Download".
                    Act.strResultID = "Download" + iMAX.ToString("######");
                    Act.strFrom = "CNC->PC";
                    Act.strAction = "GetNcDownload";
                    Act.strFileName = FileName;
                    Act.strTo = SetEID;
                    Act.IDestType = IDestType;
                    CacheAdd("API", Act, false);
                    Result.Data = Act.strResultID;
                    Result.Message = "「 CNC->PC」執行 NC檔 下載";
                    Result.Succeeded = true;
                }
                else
                {
                    Result.Message = "該機台尚未連線";
                }
            }
            else
            {
                Result.Message = "無 " + SetEID + " EID" ;
            }



            // The response is always HTTP 200; the outcome is in Result.Succeeded and
            // Result.Message.
            return Ok(Result);

        }

        //備份 nc檔 到PC
        // POST api/NcFile/5
        public async Task<IHttpActionResult> PostNCBack(string SetEID, string FileName, int IDestType)
        {

            Response<string> Result = new Response<string>();
            // The same 0 to 3 limit on destination types as GetNcFile.
            if (IDestType >= 4)
            {
                Result.Errors = "目的地值多最到 3";
            }
            else
            {
                Result.Succeeded = false;
                var vObject = CacheExt.GetCache<List<CncInfoModel>>("CncInfoList");

                CncInfoModel VFIND = vObject.Where(R => R.EID == SetEID.ToInt32OrDefault()).FirstOrDefault();
                if (VFIND != null)
                {
                    if (VFIND.BolConn)
                    {
                        // get action id 
                        string SqlText = " Select count(*) From NcHistory ";
                        var vCount = _DBL.Query<int>(SqlText).ToList();
                        int iMAX = vCount[0] + 1;

                        // Act
                        ActionModel Act = new ActionModel();
                        // The backup ID prefix is the action name, e.g. "PostNCBack42" when
                        // NcHistory has 41 rows.
                        Act.strResultID = "PostNCBack" + iMAX.ToString("######");
                        Act.strFrom = "CNC->PC";
                        Act.strAction = "PostNCBack";
                        Act.strFileName = FileName;
                        Act.strTo = SetEID;
                        Act.IDestType = IDestType;
                        CacheAdd<ActionModel>("API", Act, false);
                        Result.Data = Act.strResultID;
                        Result.Message = "「CNC->PC」執行 NC檔 備份中 ";
                        Result.Succeeded = true;
                    }
                    else
                    {
                        Result.Message = "該機台尚未連線";
                    }
                }
                else
                {
                    Result.Message = "無 " + SetEID + " EID";
                }
            }
            

            return Ok(Result);
        }

        // 取得執行狀態
        // GET api/NcFile/GetRunInfo
        [Route("api/NcFile/GetRunInfo")]
        public Response<List<RetrunAction>> GetRunInfo(string strResultID)
        {
            Response<List<RetrunAction>> rs = new Response<List<RetrunAction>>();

            // Several rows can share one result ID, and each becomes one RetrunAction.
            string SqlText = "Select * From NcHistory where strResultID=@strResultID";
            DynamicParameters Param = new DynamicParameters();
            Param.Add("@strResultID", strResultID, DbType.String);
            var vObject = _DBL.Query<NcHistory>(SqlText , Param).ToList();

            List<RetrunAction> rlist = new List<RetrunAction>();
            foreach (NcHistory item in vObject)
            {
                RetrunAction r = new RetrunAction();
                r.EID = item.EID;
                if (item.strResult != null)
                {
                    // Success is judged only by whether strResult contains the success text. A
                    // null strResult is reported as a failure with the same message.
                    if (item.strResult.IndexOf("成功") != -1)
                    {
                        // Action values of 1 or less are labelled upload, and all higher values
                        // download.
                        r.Result = item.FileName + " 檔案"+ (item.Action<=1 ? "上傳" : "下載") + "成功";
                    }
                    else
                    {
                        r.Result = item.FileName + " 檔案" + (item.Action <= 1 ? "上傳" : "下載") + "失敗<br>請確認網際網路連線";

                    }
                }
                else
                {
                    r.Result = item.FileName + " 檔案" + (item.Action <= 1 ? "上傳" : "下載") + "失敗<br>請確認網際網路連線";

                }

                // iS is 0 for a null strResult, so no Context is set. With no comma, IndexOf gives
                // -1 and Substring(0) copies the whole string. With "OK,done", iS is 1 and Context
                // becomes "done". A comma at index 0 is skipped as well.
                int iS = item.strResult == null ? 0 : item.strResult.IndexOf(",");

                if ( iS != 0 )
                {
                    r.Context = item.strResult.Substring(iS+1);
                }

                // 客戶下載則直接將檔案輸出
                if (item.Action == 2)
                {
                    string path = item.strPath;
                    if ( File.Exists(path))
                    {
                        FileStream fs = new FileStream(path, FileMode.Open);
                        StreamReader sr = new StreamReader(fs);
                        r.Context = sr.ReadToEnd();
                        sr.Dispose();
                        fs.Close();
                    }
                }

                rlist.Add(r);
            }
            rs.Succeeded = true;

            // 執行成功則回傳 true, 否則等待再次呼叫
            if (rlist.Count() == 0)
            {
                rs.Message = "正在執行中，請等候";
                rs.Succeeded = false;
            }
            else{
                rs.Data = rlist;
            }
            return rs;

        }

        // 還原nc檔到CNC
        // PUT api/NcFile/5
        public async Task<IHttpActionResult> PutNCRestroe(string SetEID, int FileID, int IDestType)
        {

            Response<string> Result = new Response<string>();
            if (IDestType >= 4)
            {
                Result.Errors = "目的地值多最到 3";
            }
            else
            {

                Result.Succeeded = false;
                var vObject = CacheExt.GetCache<List<CncInfoModel>>("CncInfoList");

                // Restore uses the same machine lookup and connection check as download and backup
                // before looking at the file list.
                CncInfoModel VFIND = vObject.Where(R => R.EID == SetEID.ToInt32OrDefault()).FirstOrDefault();
                if (VFIND != null)
                {
                    if (VFIND.BolConn)
                    {
                        // get file list
                        var vObjectFILE = CacheExt.GetCache<List<FileModel>>("GetLocalNcFile" + SetEID);
                        if (vObjectFILE != null)
                        {
                            List<FileModel> vlist = vObjectFILE;
                            if (vlist != null)
                            {
                                FileModel vFind = vlist.Where(r => r.FileID == FileID).FirstOrDefault();
                                if (vFind != null)
                                {
                                    // get action id 
                                    string SqlText = " Select count(*) From NcHistory ";
                                    var vCount = _DBL.Query<int>(SqlText).ToList();
                                    int iMAX = vCount[0] + 1;
                                    // Act
                                    ActionModel Act = new ActionModel();
                                    Act.strResultID = "PutNCRestroe" + iMAX.ToString("######");
                                    Act.strFrom = "PC->CNC";
                                    Act.strAction = "PutNCRestroe";
                                    // Unlike the other actions, strFileName here holds the full
                                    // path of the backup file, not a bare name.
                                    Act.strFileName = vFind.FilePath;
                                    Act.strTo = SetEID;
                                    Act.IDestType = IDestType;
                                    CacheAdd<ActionModel>("API", Act, false);
                                    Result.Data = Act.strResultID;
                                    Result.Message = "「PC->CNC」執行 NC檔 檔還原中 ";
                                    Result.Succeeded = true;
                                }
                                else
                                {
                                    Result.Message = "找不到FileID=" + FileID.ToString();
                                }

                            }
                            else
                            {
                                Result.Message = "備份檔案清單資訊 為空，請執行取得備份清單 api  GetLocalNcFile";
                            }
                        }
                        else
                        {
                            Result.Message = "尚無備份檔案清單資訊 請先執行取得備份清單 api  GetLocalNcFile";
                        }
                    }
                    else
                    {
                        Result.Message = "該機台尚未連線";
                    }
                }
                else
                {
                    Result.Message = "無 " + SetEID + " EID";
                }
            }
            return Ok(Result);
        }

        // 查詢歷史指紀錄
        // POST api/NcFile/PostNcHistroy
        [Route("api/NcFile/PostNcHistroy")]
        public Response<List<NcHistory>> PostNcHistroy([FromBody] HistroyQuery query)
        {
            Response<List<NcHistory>> rs = new Response<List<NcHistory>>();
            if (query != null)
            {

                // BETWEEN includes both ends, so rows stamped exactly at DtStart or DtEnd are
                // returned.
                string SqlText = "Select * From NcHistory where EID=@eid and DateTime between @a and @b";
                DynamicParameters Param = new DynamicParameters();
                try
                {
                    Param.Add("@eid", query.EID, DbType.Int32);
                    Param.Add("@a", query.DtStart, DbType.DateTime);
                    Param.Add("@b", query.DtEnd, DbType.DateTime);
                    rs.Data = _DBL.Query<NcHistory>(SqlText , Param).ToList();
                }catch (Exception ex) { rs.Errors = ex.Message; };
                

                rs.Succeeded = true;

                if (rs.Data == null || rs.Data.Count() == 0)
                {
                    rs.Message = "查詢無資料";
                    rs.Succeeded = false;
                }
                else
                {
                    rs.Message = $"查詢 共{rs.Data.Count()}筆";
                }

            }
            else
            {
                // A body that does not bind to HistroyQuery leaves query null; Succeeded then
                // keeps its default and Data stays unset.
                rs.Message = "無法查詢，參數有問題" ;
            }
            return rs;
        }

    }
}
