/*
 * Serves a machine's backup files and queues file jobs for CNC machines. Most actions look up the
 * machine by ID, either as a row in the SQLite EquipmentTable or as an entry in the cached
 * "CncInfoList". File work happens under App_Data, mostly in App_Data\<MachName>\BACKUP\.
 * Machine-side jobs are not run here. Instead an ActionModel is filled with direction, action
 * name, target ID and file name/path, then added to the cache under "API". Upload history is read
 * from the BackHistroy table.
 */
using ZenviTo.Models;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Dapper;
using ZenviTo.SQLLite;
using ZenviTo.Comm;
using System.Net;
using System.Web.Http.Results;
using System.Web.Http.Description;
using NSwag.Annotations;

namespace ZenviTo.Controllers
{
    public class BackController : ApiController
    {
        /// <summary>
        /// A new helper is created with each controller instance. Every query in this class goes
        /// through it.
        /// </summary>
        private SQLiteHelper _DBL = new SQLiteHelper();


        /// <summary>
        /// 備份檔案取得
        /// </summary>
        /// <returns></returns>
        public Response<List<FileModel>> Get(int SetEID,int itype)
        {
            // The machine ID is bound as a parameter rather than concatenated into the SQL text.
            string SqlText = " Select * From EquipmentTable where ID=@EID ";
            var parameters = new DynamicParameters();
            parameters.Add("@EID", SetEID, System.Data.DbType.String);
            // FirstOrDefault yields null when no row matches, which the check below turns into a
            // failed response.
            EquipmentTable vEqp = _DBL.Query<EquipmentTable>(SqlText, parameters).FirstOrDefault();

            Response<List<FileModel>> Res = new Response<List<FileModel>>();

            if (vEqp == null)
            {
                Res.Message=string.Format ("查無 SetEID {0} 設備資料", SetEID);
                Res.Succeeded = false;
                return Res;
            }


            // The backup folder is App_Data\<MachName>\BACKUP\ under the application base
            // directory. GetBackDownload reads the same folder.
            string root = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"App_Data");
            List<FileModel> vFileInfoList = new List<FileModel>();

            // When the folder is missing, Data stays null and the empty check below reports no
            // backup data.
            if (System.IO.Directory.Exists(root + "\\" + vEqp.MachName.ToString()+ "\\BACKUP\\"))
            {
                DirectoryInfo TheFolder = new DirectoryInfo(root + "\\" + vEqp.MachName.ToString()+ "\\BACKUP\\");
                // GetFiles lists only top-level files, so subfolders of BACKUP are not reported.
                foreach (FileInfo NextFile in TheFolder.GetFiles())
                {
                    FileModel vFrom = new FileModel();
                    vFrom.FileName = NextFile.Name;
                    vFrom.FilePath = NextFile.FullName;
                    vFrom.FileSize = NextFile.Length;
                    vFileInfoList.Add(vFrom);
                }

                Res.Data = vFileInfoList;
            }


            Res.Succeeded = true;
            // Succeeded is set true and then overridden. A missing folder and an empty folder both
            // end here with Succeeded false and the same message.
            if (Res.Data == null || Res.Data.Count() == 0)
            {
                Res.Message = "無備份資料";
                Res.Succeeded = false;
                return Res;
            }
            return Res;
        }




        /// <summary>
        /// 客戶端上傳檔案
        /// </summary>
        /// <returns></returns>
        public async Task<IHttpActionResult> PostBackUpload()
        {
            // Requests that are not multipart are rejected with 415 before anything is read.
            if (!Request.Content.IsMimeMultipartContent())
                throw new HttpResponseException(HttpStatusCode.UnsupportedMediaType);

            // Uploaded files are written straight into App_Data itself, not into a per-machine
            // folder, so the root is created if absent.
            string root = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"App_Data");
            bool exists = Directory.Exists(root);
            if (!exists)
            {
                Directory.CreateDirectory(root);
            }

            try
            {
                // This provider buffers every part fully in memory before the loop runs.
                var provider = new MultipartMemoryStreamProvider();
                await Request.Content.ReadAsMultipartAsync(provider);

                // One ActionModel collects the fields from all parts, whatever order they arrive
                // in.
                ActionModel Act = new ActionModel();
                Act.strFrom = "PC->CNC";
                Act.strAction = "PostBackUpload";
                UploadResponse uploadResponse = new UploadResponse();
                foreach (var content in provider.Contents)
                {
                    // Parts are chosen by their Content-Disposition name with quotes trimmed, and
                    // other names are ignored. A part without that header throws, and the catch
                    // turns this into a 500.
                    switch (content.Headers.ContentDisposition.Name.Trim('"'))
                    {
                        case "File":
                            // GetFileName keeps only the last path segment of the client's name.
                            // For example, "a\b\prog.nc" is saved as "prog.nc".
                            var fileName = System.IO.Path.GetFileName(content.Headers.ContentDisposition.FileName.Trim('"'));
                            byte[] fileBytes = await content.ReadAsByteArrayAsync();

                            string outputPath = System.IO.Path.Combine(root, fileName);
                            // FileMode.Create overwrites any existing file of the same name.
                            using (FileStream output = new FileStream(outputPath, FileMode.Create, FileAccess.Write))
                            {
                                await output.WriteAsync(fileBytes, 0, fileBytes.Length);
                            }
                            // With several File parts, every file is written but Act keeps only
                            // the last one's name and path.
                            Act.strFileName = fileName;
                            Act.strFilePath = outputPath;
                            break;
                        // The SetEID part's raw text becomes the target ID, without parsing it as
                        // a number.
                        case "SetEID":
                            string value = string.Empty;
                            using (var s = content.ReadAsStreamAsync().Result)
                            {
                                using (var sr = new StreamReader(s))
                                {
                                    // The stream is rewound to its start before being read to the
                                    // end.
                                    s.Seek(0, System.IO.SeekOrigin.Begin);
                                    value = sr.ReadToEnd();
                                    Act.strTo = value;
                                }
                            }
                            break;
                    }
                }
                // The action is queued even when no File or SetEID part was sent, leaving those
                // fields unset.
                CacheExt.CacheAdd("API", Act, false);

                // UploadResponse has no members, so the reply body carries no data.
                return Ok(uploadResponse);
            }
            catch (Exception ex)
            {
                // Any failure, including a failed disk write, is returned as a 500 whose body is
                // the exception message.
                throw new HttpResponseException(
                       new HttpResponseMessage(HttpStatusCode.InternalServerError)
                       {
                           Content = new StringContent(ex.Message)
                       });
            }
        }

        /// <summary>
        /// 工具機上傳檔案
        /// </summary>
        /// <returns></returns>
        //PUT XPATH : API/Back/PUT?SetEID=1
        public async Task<IHttpActionResult> PUT(int SetEID)
        {
            string SqlText = " Select * From EquipmentTable where ID=@EID ";
            var parameters = new DynamicParameters();
            parameters.Add("@EID", SetEID, System.Data.DbType.String);
            EquipmentTable vEqp = _DBL.Query<EquipmentTable>(SqlText, parameters).FirstOrDefault();

            Response<string> Result = new Response<string>();

            // An unknown ID still returns HTTP 200, and only the message is set.
            if (vEqp == null)
            {
                Result.Message = "無 " + SetEID.ToString() + " EID";
                return Ok(Result);
            }




            // The result starts as failed and becomes true only once the job is queued below.
            Result.Succeeded = false;
            // Live connection state comes from the cached machine list, not from the database.
            List<CncInfoModel> vObject = CacheExt.GetCache<List<CncInfoModel>>("CncInfoList"); //所有CNC資訊
            CncInfoModel VFIND = vObject.Where(R => R.EID == SetEID.ToInt32OrDefault(0)).FirstOrDefault();
            if (VFIND != null)
            {
                // Only machines flagged as connected get a job. An offline machine returns 200
                // with a failure message.
                if (VFIND.BolConn) //CNC 機台在線上
                {
                    string root = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"App_Data");

                    ActionModel Act = new ActionModel();
                    Act.strFrom = "CNC->PC";
                    Act.strAction = "PUTBack";
                    Act.strTo = SetEID.ToString();
                    // The job targets App_Data\<MachName>\OneTuchBack\, which differs from the
                    // BACKUP folder that Get and GetBackDownload read.
                    Act.strFilePath = root + "\\" + vEqp.MachName.ToString() + "\\OneTuchBack\\";

                    // Queuing only starts the job. Success here means queued, and the outcome must
                    // be checked later in the history.
                    CacheExt.CacheAdd("API", Act, false);
                    Result.Message = "執行NC全備份下載中，請稍後至歷史記錄確認下載結果";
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

        /// <summary>
        /// 客戶端下載檔案
        /// </summary>
        /// <returns></returns>
        //Get XPATH : API/Back/GetBackDownload?SetEID=1
        public async Task<IHttpActionResult> GetBackDownload(int SetEID)
        {
            string SqlText = " Select * From EquipmentTable where ID=@EID ";
            var parameters = new DynamicParameters();
            parameters.Add("@EID", SetEID, System.Data.DbType.String);

            // The lookup and all file work sit inside the try, so any exception becomes a 500 with
            // its message.
            try
            {
                EquipmentTable vEqp = _DBL.Query<EquipmentTable>(SqlText, parameters).FirstOrDefault();
                if (vEqp == null) return BadRequest("無 " + SetEID.ToString() + " EID");
                string root = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"App_Data");
                bool exists = Directory.Exists(root);
                if (!exists)
                {
                    Directory.CreateDirectory(root);
                }
                // A missing backup folder yields 400. An existing but empty folder produces a zip
                // with no entries.
                if (!Directory.Exists(root + "\\" + vEqp.MachName.ToString() + "\\BACKUP\\")) return BadRequest("無備份資料");
                string[] vfiles2 = Directory.GetFiles(root + "\\" + vEqp.MachName.ToString() + "\\BACKUP\\");

                List<string> files = new List<string>();

                foreach (string s in vfiles2)
                {
                    files.Add(s);
                }



                // The zip sits in the machine folder, one level above BACKUP, so it is never
                // picked up as one of its own entries. Its 32-hex-digit GUID name keeps concurrent
                // downloads apart.
                string zipCreatePath = root + "\\" + vEqp.MachName.ToString() + "\\back" + Guid.NewGuid().ToString("N") + ".zip";

                if (System.IO.File.Exists(zipCreatePath)) System.IO.File.Delete(zipCreatePath);
                // The using block closes the archive before the file is reopened for reading, so
                // the zip is complete when streamed.
                using (ZipArchive archive = System.IO.Compression.ZipFile.Open(zipCreatePath, ZipArchiveMode.Create))
                {
                    foreach (string file in files)
                    {
                        // The entry name is the text after the last backslash. For example,
                        // "...\BACKUP\O1000.nc" becomes "O1000.nc" at the zip root.
                        archive.CreateEntryFromFile(file, file.Substring(file.LastIndexOf(@"\") + 1));
                    }
                }

                // DeleteOnClose removes the temporary zip once the response stream is closed, so
                // each download leaves no file behind.
                FileStream fileStream = new FileStream(zipCreatePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096, FileOptions.DeleteOnClose);

                HttpResponseMessage result = new HttpResponseMessage(HttpStatusCode.OK);
                result.Content = new StreamContent(fileStream);
                result.Content.Headers.ContentType = new MediaTypeHeaderValue("application/zip");
                result.Content.Headers.ContentLength = fileStream.Length;
                // The client always receives the name back.zip, whatever the machine.
                result.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = "back.zip"
                };

                return new ResponseMessageResult(result);
            }
            catch (Exception ex)
            {
                throw new HttpResponseException(
                       new HttpResponseMessage(HttpStatusCode.InternalServerError)
                       {
                           Content = new StringContent(ex.Message)
                       });
            }
        }

        /// <summary>
        /// 客戶端上傳回機台
        /// </summary>
        /// <returns></returns>
        public async Task<IHttpActionResult> PATCH(int SetEID, string strName)
        {
            // The machine name comes from the cached entry, and no database lookup is made here.
            List<CncInfoModel> vObject = CacheExt.GetCache<List<CncInfoModel>>("CncInfoList"); //所有CNC資訊
            CncInfoModel VFIND = vObject.Where(R => R.EID == SetEID.ToInt32OrDefault(0)).FirstOrDefault();

            if (VFIND != null)
            {
                if (VFIND.BolConn)
                {
                    string root = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"App_Data");
                    string backFolder = root + "\\" + VFIND.MachName + "\\BACKUP\\";
                    // The requested name is appended to the backup folder and must still resolve
                    // inside it. For example, "..\x" resolves to App_Data\<MachName>\x and is
                    // rejected with 400.
                    if (!IsInsideFolder(backFolder, backFolder + strName))
                    {
                        return BadRequest("檔名不正確");
                    }
                    // The restore job carries the full path of the backup file to send back to the
                    // machine.
                    ActionModel Act = new ActionModel();
                    Act.strFrom = "PC->CNC";
                    Act.strAction = "PATCHBackReStore";
                    Act.strTo = SetEID.ToString();
                    Act.strFileName = strName;
                    Act.strFilePath = backFolder + strName;
                    CacheExt.CacheAdd("API", Act, false);
                    return Ok();
                }

                return BadRequest("該機台尚未連線 ");
            }
            return BadRequest("無 " + SetEID.ToString() + " EID");
        }

        /// <summary>
        /// GetFullPath resolves ".." segments and relative parts in both paths, then a
        /// case-insensitive prefix comparison decides. Any exception from path resolution, such as
        /// invalid characters, returns false.
        /// </summary>
        private static bool IsInsideFolder(string folder, string path)
        {
            try
            {
                string baseDir = System.IO.Path.GetFullPath(folder);
                string fullPath = System.IO.Path.GetFullPath(path);
                return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }




        /// <summary>
        /// 查詢上下傳歷史
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("api/Back/PostBackHistroy")]
        public Response<List<BackHistroy>> PostBackHistroy([FromBody] HistroyQuery query)
        {
            Response<List<BackHistroy>> Result = new Response<List<BackHistroy>>();

            if (query != null)
            {
                try
                {
                    // BETWEEN includes both DtStart and DtEnd.
                    string strSQL = "Select * From BackHistroy where EID=@eid and DateTime between @a and @b";
                    var parameters = new DynamicParameters();
                    parameters.Add("@eid", query.EID, System.Data.DbType.Int32);
                    parameters.Add("@a", query.DtStart, System.Data.DbType.DateTime);
                    parameters.Add("@b", query.DtEnd, System.Data.DbType.DateTime);

                    Result.Data = _DBL.Query<BackHistroy>(strSQL, parameters).ToList();
                }
                catch (Exception ex)
                {

                    // On a query error the message goes to Errors and Data stays null. The empty
                    // check below then reports no data with Succeeded false.
                    Result.Errors = ex.Message;
                }

                Result.Succeeded = true;
                if (Result.Data == null || Result.Data.Count() == 0)
                {
                    Result.Message = "查詢無資料";
                    Result.Succeeded = false;
                }
                else
                {
                    // For example, three matching rows put the count 3 into the message.
                    Result.Message = string.Format("查詢 共{0}筆", Result.Data.Count());
                }
            }
            else
            {
                // A missing or unreadable body leaves Data and Succeeded unset and only sets this
                // message.
                Result.Message = "無法查詢，參數有問題";
            }

            return Result;
        }
    }
}
