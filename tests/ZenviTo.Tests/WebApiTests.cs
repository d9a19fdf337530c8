/*
 * Drives the Web API controllers through an in-memory HttpServer that uses the program's route
 * registration. Each test has a fresh SQLite schema, files under App_Data, and a shared cache
 * filled for two machines. xUnit makes a new instance per test, so the constructor re-inserts both
 * equipment rows, refills the machine list and M1's file list, clears any queued API action, and
 * removes M1's App_Data folder. Routes that start machine work leave one ActionModel in the cache
 * under "API". TakeAction reads and removes it, so a test can check the queued request, and later
 * null checks show that rejected requests queued nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Web.Http;
using System.Web.Http.SelfHost;
using Xunit;
using ZenviTo.Comm;
using ZenviTo.Models;
using ZenviTo.SQLLite;

namespace ZenviTo.Tests
{
    /// <summary>
    /// The controllers through the program's routes, with the schema in SQLite, files under App_Data
    /// and the cache filled as MainView.DoSendData fills it: machine M1 connected, M2 not.
    /// </summary>
    public class WebApiTests : IDisposable
    {
        /// <summary>
        /// FreshDatabase empties all four tables, so only rows this test inserts exist. The EIDs
        /// are taken from the inserts rather than assumed.
        /// </summary>
        private readonly SQLiteHelper _db = TestHelpers.FreshDatabase();
        private readonly HttpClient _client;
        private readonly int _eid1, _eid2;
        private readonly string _m1 = Path.Combine(TestHelpers.AppData, "M1");

        public WebApiTests()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            // Using HttpServer as the client's handler runs each request in-process through the
            // registered routes, with no socket.
            _client = new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };

            _eid1 = _db.InsertObject(new EquipmentTable() { MachName = "M1", IP = "127.0.0.1", Port = 683 }).Value;
            _eid2 = _db.InsertObject(new EquipmentTable() { MachName = "M2", IP = "127.0.0.2", Port = 683 }).Value;
            // M1 is marked connected and M2 is not. The not-connected replies checked below rely
            // on this.
            CacheExt.CacheAdd("CncInfoList", new List<CncInfoModel>()
            {
                new CncInfoModel() { EID = _eid1, MachName = "M1", BolConn = true },
                new CncInfoModel() { EID = _eid2, MachName = "M2", BolConn = false },
            }, false);
            // M1's file list is cached under its EID as text, and GetNcFile filters it by IType.
            CacheExt.CacheAdd(_eid1.ToString(), new List<CncFile>()
            {
                new CncFile() { Name = "100", IType = 0 },
                new CncFile() { Name = "O200.NC", IType = 1 },
            }, false);
            // Removes any action left by an earlier test, so TakeAction and the null checks see
            // only this test's requests.
            CacheExt.CacheDel<ActionModel>("API");
            // Local NC and tool files are numbered from what is on disk, so leftovers in M1's
            // folder would shift the FileIDs the tests expect.
            if (Directory.Exists(_m1)) Directory.Delete(_m1, true);
        }

        public void Dispose()
        {
            _client.Dispose();
        }

        /// <summary>
        /// Fails the test on any status other than 200, then reads the body as T.
        /// </summary>
        private T Send<T>(HttpMethod method, string url, HttpContent content = null)
        {
            var response = _client.SendAsync(new HttpRequestMessage(method, url) { Content = content }).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return response.Content.ReadAsAsync<T>().Result;
        }

        /// <summary>
        /// Returns only the status, for requests the API rejects before it builds a Response body.
        /// </summary>
        private HttpStatusCode Status(HttpMethod method, string url, HttpContent content = null)
        {
            return _client.SendAsync(new HttpRequestMessage(method, url) { Content = content }).Result.StatusCode;
        }

        /// <summary>
        /// Reads and removes the queued action, so the next request is checked on its own and a
        /// later null check proves nothing else was queued.
        /// </summary>
        private static ActionModel TakeAction()
        {
            var action = CacheExt.GetCache<ActionModel>("API");
            Assert.NotNull(action);
            CacheExt.CacheDel<ActionModel>("API");
            return action;
        }

        /// <summary>
        /// One shared PATCH method object for the PATCH routes of the backup and tool controllers.
        /// </summary>
        private static readonly HttpMethod Patch = new HttpMethod("PATCH");

        [Fact]
        public void ListsTheMachinesOverHttpThroughTheProgramsHost()
        {
            // Listening on port 0 lets the system pick a free port. The port is read and the
            // listener released, so the self-host can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Unlike the other tests, this one goes through a real listener, so route registration
            // is also checked with the self-host configuration.
            var config = new HttpSelfHostConfiguration($"http://127.0.0.1:{port}/");
            WebApiConfig.Register(config);
            using (var server = new HttpSelfHostServer(config))
            using (var client = new HttpClient())
            {
                server.OpenAsync().Wait();
                var listed = client.GetAsync($"http://127.0.0.1:{port}/api/Melvirix/GetAllEqp").Result.Content.ReadAsAsync<Response<List<EquipmentTable>>>().Result;
                Assert.True(listed.Succeeded);
                Assert.Equal(new[] { "M1", "M2" }, listed.Data.Select(e => e.MachName));

                // After the table is emptied, the same request reports failure with a message
                // instead of returning an empty list.
                _db.Excute("Delete From EquipmentTable");
                var empty = client.GetAsync($"http://127.0.0.1:{port}/api/Melvirix/GetAllEqp").Result.Content.ReadAsAsync<Response<List<EquipmentTable>>>().Result;
                Assert.False(empty.Succeeded);
                Assert.Equal("尚未新增機台資訊", empty.Message);
                server.CloseAsync().Wait();
            }
        }

        [Fact]
        public void PostCncInfoListReturnsTheCachedMachines()
        {
            // The reply is the cached machine list in its cached order, so M1 comes first as
            // connected and M2 second.
            var info = Send<Response<List<CncInfoModel>>>(HttpMethod.Post, "api/Melvirix/PostCncInfoList");
            Assert.True(info.Succeeded);
            Assert.Equal(new[] { true, false }, info.Data.Select(c => c.BolConn));
        }

        [Fact]
        public void GetNcFileFiltersTheCachedListByDestination()
        {
            // IDestType 1 keeps only IType 1 files, leaving O200.NC. An unknown EID gives a failed
            // response, and IDestType 4 is out of range and returns an error text.
            var files = Send<Response<List<CncFile>>>(HttpMethod.Get, $"api/NcFile/GetNcFile?SetEID={_eid1}&IDestType=1");
            Assert.Equal("O200.NC", files.Data.Single().Name);
            Assert.False(Send<Response<List<CncFile>>>(HttpMethod.Get, "api/NcFile/GetNcFile?SetEID=999&IDestType=0").Succeeded);
            Assert.Equal("目的地值多最到 3", Send<Response<List<CncFile>>>(HttpMethod.Get, $"api/NcFile/GetNcFile?SetEID={_eid1}&IDestType=4").Errors);
        }

        [Fact]
        public void LocalNcFilesAreNumberedAndOneIsRestoredByItsId()
        {
            // Files sit in per-day folders under RPG/Back. FileID is numbered from 1, and
            // FolderName is the name of the folder holding the file.
            TestHelpers.Write(Path.Combine(_m1, "RPG", "Back", "2026_12_01", "O1"), "a");
            TestHelpers.Write(Path.Combine(_m1, "RPG", "Back", "2026_12_02", "O2"), "b");
            var local = Send<Response<List<FileModel>>>(HttpMethod.Get, $"api/NcFile/GetLocalNcFile?SetEID={_eid1}");
            Assert.Equal(new[] { 1, 2 }, local.Data.Select(f => f.FileID));
            var o2 = local.Data.Single(f => f.FileName == "O2");
            Assert.Equal("2026_12_02", o2.FolderName);
            Assert.Equal("查無 SetEID 999 設備資料", Send<Response<List<FileModel>>>(HttpMethod.Get, "api/NcFile/GetLocalNcFile?SetEID=999").Message);

            // PutNCRestroe finds the file by FileID from the same numbering and queues the restore
            // with its full path. The Data returned is the result ID that the action carries.
            var restore = Send<Response<string>>(HttpMethod.Put, $"api/NcFile/PutNCRestroe?SetEID={_eid1}&FileID={o2.FileID}&IDestType=3");
            Assert.True(restore.Succeeded);
            var action = TakeAction();
            Assert.Equal(new[] { "PutNCRestroe", _eid1.ToString(), o2.FilePath, "3", restore.Data }, new[] { action.strAction, action.strTo, action.strFileName, action.IDestType.ToString(), action.strResultID });
            // An unknown FileID, a disconnected machine and an out-of-range destination each
            // return a message or errors, and the final null check shows none of them queued an
            // action.
            Assert.Equal("找不到FileID=9", Send<Response<string>>(HttpMethod.Put, $"api/NcFile/PutNCRestroe?SetEID={_eid1}&FileID=9&IDestType=0").Message);
            Assert.Equal("該機台尚未連線", Send<Response<string>>(HttpMethod.Put, $"api/NcFile/PutNCRestroe?SetEID={_eid2}&FileID=1&IDestType=0").Message);
            Assert.NotNull(Send<Response<string>>(HttpMethod.Put, $"api/NcFile/PutNCRestroe?SetEID={_eid1}&FileID=1&IDestType=4").Errors);
            Assert.Null(CacheExt.GetCache<ActionModel>("API"));
        }

        [Fact]
        public void PostNcUploadSavesTheFileAndQueuesTheUpload()
        {
            var form = new MultipartFormDataContent();
            // The controller reads the multipart fields File, SetEID and IDestType. Its reply is
            // the bare result ID string, not wrapped in a Response.
            form.Add(new ByteArrayContent(new byte[] { 79, 49 }), "File", "UP.NC");
            form.Add(new StringContent(_eid1.ToString()), "SetEID");
            form.Add(new StringContent("3"), "IDestType");
            string id = Send<string>(HttpMethod.Post, "api/NcFile/PostNcUpload", form);
            Assert.Equal("Upload1", id);
            var action = TakeAction();
            Assert.Equal(new[] { "PostNcUpload", _eid1.ToString(), "UP.NC", "3", id }, new[] { action.strAction, action.strTo, action.strFileName, action.IDestType.ToString(), action.strResultID });
            // The uploaded bytes are saved to a local file, whose path the queued action carries
            // for the machine to send.
            Assert.Equal("O1", File.ReadAllText(action.strFilePath));
            var noMachine = new MultipartFormDataContent();
            noMachine.Add(new ByteArrayContent(new byte[] { 79, 49 }), "File", "UP.NC");
            // A form without SetEID gives 400, and a body that is not multipart gives 415.
            Assert.Equal(HttpStatusCode.BadRequest, Status(HttpMethod.Post, "api/NcFile/PostNcUpload", noMachine));
            Assert.Equal(HttpStatusCode.UnsupportedMediaType, Status(HttpMethod.Post, "api/NcFile/PostNcUpload", new StringContent("x")));
        }

        [Fact]
        public void GetNcDownloadQueuesTheDownloadOfAConnectedMachine()
        {
            // The result ID returned is the one the queued action carries, which GetRunInfo later
            // matches against history rows.
            var result = Send<Response<string>>(HttpMethod.Get, $"api/NcFile/GetNcDownload?SetEID={_eid1}&FileName=O200.NC&IDestType=1");
            Assert.Equal("Download1", result.Data);
            var action = TakeAction();
            Assert.Equal(new[] { "GetNcDownload", _eid1.ToString(), "O200.NC", "1", "Download1" }, new[] { action.strAction, action.strTo, action.strFileName, action.IDestType.ToString(), action.strResultID });
            // A disconnected machine and an unknown EID each return a message and queue nothing.
            Assert.Equal("該機台尚未連線", Send<Response<string>>(HttpMethod.Get, $"api/NcFile/GetNcDownload?SetEID={_eid2}&FileName=O1&IDestType=1").Message);
            Assert.Equal("無 999 EID", Send<Response<string>>(HttpMethod.Get, "api/NcFile/GetNcDownload?SetEID=999&FileName=O1&IDestType=1").Message);
            Assert.Null(CacheExt.GetCache<ActionModel>("API"));
        }

        [Fact]
        public void PostNcBackQueuesOneFileOrAll()
        {
            foreach (string name in new[] { "O200.NC", "*" })
            {
                // "*" is escaped in the query and arrives unchanged as the action's file name.
                // Both requests return the same result ID.
                var result = Send<Response<string>>(HttpMethod.Post, $"api/NcFile/PostNCBack?SetEID={_eid1}&FileName={Uri.EscapeDataString(name)}&IDestType=1");
                var action = TakeAction();
                Assert.Equal(new[] { "PostNCBack", name, "PostNCBack1" }, new[] { action.strAction, action.strFileName, result.Data });
            }
            // IDestType 5 is out of range for this route and returns errors instead of queueing.
            Assert.NotNull(Send<Response<string>>(HttpMethod.Post, $"api/NcFile/PostNCBack?SetEID={_eid1}&FileName=O1&IDestType=5").Errors);
            Assert.Null(CacheExt.GetCache<ActionModel>("API"));
        }

        [Fact]
        public void GetRunInfoReportsResultsAndADownloadsContent()
        {
            string downloaded = TestHelpers.Write(Path.Combine(_m1, "RPG", "Back", "O5"), "G0 X1");
            // GetRunInfo finds history rows by strResultID. For a download, it also returns the
            // text of the file at strPath as Context.
            _db.InsertObject(new NcHistory() { EID = _eid1, FileName = "O5", Action = 2, strResult = "M1 O5 下載成功", strResultID = "Download7", strPath = downloaded });
            // The upload row has no path, so only its result text is checked.
            _db.InsertObject(new NcHistory() { EID = _eid1, FileName = "O6", Action = 0, strResult = "M1 O6 上傳失敗", strResultID = "Upload8" });
            var download = Send<Response<List<RetrunAction>>>(HttpMethod.Get, "api/NcFile/GetRunInfo?strResultID=Download7").Data.Single();
            Assert.Equal("O5 檔案下載成功", download.Result);
            Assert.Equal("G0 X1", download.Context);
            Assert.StartsWith("O6 檔案上傳失敗", Send<Response<List<RetrunAction>>>(HttpMethod.Get, "api/NcFile/GetRunInfo?strResultID=Upload8").Data.Single().Result);
            // An ID with no history row yet returns a message instead of data.
            Assert.Equal("正在執行中，請等候", Send<Response<List<RetrunAction>>>(HttpMethod.Get, "api/NcFile/GetRunInfo?strResultID=None").Message);
        }

        [Fact]
        public void HistoriesAreFoundByMachineAndTime()
        {
            var now = DateTime.Now;
            // Only rows within an hour either side of now match the query, so the row three days
            // old is left out.
            _db.InsertObject(new NcHistory() { EID = _eid1, FileName = "O1", DateTime = now });
            _db.InsertObject(new NcHistory() { EID = _eid1, FileName = "OLD", DateTime = now.AddDays(-3) });
            _db.InsertObject(new BackHistroy() { EID = _eid1, FileName = "ALL.PRM", DateTime = now });
            _db.InsertObject(new ToolHistroy() { EID = _eid2, FileName = "TOOL.OFS", DateTime = now });
            var query = new HistroyQuery() { EID = _eid1, DtStart = now.AddHours(-1), DtEnd = now.AddHours(1) };
            // Each history type has its own route, and all three take the same HistroyQuery body
            // as JSON.
            Assert.Equal("O1", Send<Response<List<NcHistory>>>(HttpMethod.Post, "api/NcFile/PostNcHistroy", new ObjectContent<HistroyQuery>(query, new System.Net.Http.Formatting.JsonMediaTypeFormatter())).Data.Single().FileName);
            Assert.Equal("ALL.PRM", Send<Response<List<BackHistroy>>>(HttpMethod.Post, "api/Back/PostBackHistroy", new ObjectContent<HistroyQuery>(query, new System.Net.Http.Formatting.JsonMediaTypeFormatter())).Data.Single().FileName);
            // The tool row belongs to M2, so the M1 query finds none, and switching the EID finds
            // it.
            Assert.Equal("查詢無資料", Send<Response<List<ToolHistroy>>>(HttpMethod.Post, "api/Tool/PostToolHistroy", new ObjectContent<HistroyQuery>(query, new System.Net.Http.Formatting.JsonMediaTypeFormatter())).Message);
            query.EID = _eid2;
            Assert.Equal("TOOL.OFS", Send<Response<List<ToolHistroy>>>(HttpMethod.Post, "api/Tool/PostToolHistroy", new ObjectContent<HistroyQuery>(query, new System.Net.Http.Formatting.JsonMediaTypeFormatter())).Data.Single().FileName);
        }

        [Fact]
        public void BackupsAreListedAndDownloadedAsOneZip()
        {
            // While M1 has no zip in its BACKUP folder, the listing returns a message instead of
            // data.
            Assert.Equal("無備份資料", Send<Response<List<FileModel>>>(HttpMethod.Get, $"api/Back/Get?SetEID={_eid1}&itype=0").Message);
            TestHelpers.Write(Path.Combine(_m1, "BACKUP", "20261201000000.zip"), "z1");
            TestHelpers.Write(Path.Combine(_m1, "BACKUP", "20261202000000.zip"), "z2");
            var listed = Send<Response<List<FileModel>>>(HttpMethod.Get, $"api/Back/Get?SetEID={_eid1}&itype=0");
            Assert.Equal(new[] { "20261201000000.zip", "20261202000000.zip" }, listed.Data.Select(f => f.FileName).OrderBy(n => n));
            Assert.Equal("查無 SetEID 999 設備資料", Send<Response<List<FileModel>>>(HttpMethod.Get, "api/Back/Get?SetEID=999&itype=0").Message);

            // GetBackDownload packs the files of M1's BACKUP folder into one zip whose entries are
            // named by file name alone.
            var response = _client.GetAsync($"api/Back/GetBackDownload?SetEID={_eid1}").Result;
            Assert.Equal("application/zip", response.Content.Headers.ContentType.MediaType);
            using (var zip = new ZipArchive(new MemoryStream(response.Content.ReadAsByteArrayAsync().Result)))
            {
                Assert.Equal(new[] { "20261201000000.zip", "20261202000000.zip" }, zip.Entries.Select(e => e.Name).OrderBy(n => n));
            }
        }

        [Fact]
        public void PostBackUploadSavesTheFileAndQueuesIt()
        {
            var form = new MultipartFormDataContent();
            // No IDestType is sent, because a backup upload needs only the file and SetEID.
            form.Add(new ByteArrayContent(new byte[] { 1, 2 }), "File", "B.zip");
            form.Add(new StringContent(_eid1.ToString()), "SetEID");
            Assert.Equal(HttpStatusCode.OK, Status(HttpMethod.Post, "api/Back/PostBackUpload", form));
            var action = TakeAction();
            Assert.Equal(new[] { "PostBackUpload", _eid1.ToString(), "B.zip" }, new[] { action.strAction, action.strTo, action.strFileName });
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(action.strFilePath));
            Assert.Equal(HttpStatusCode.UnsupportedMediaType, Status(HttpMethod.Post, "api/Back/PostBackUpload", new StringContent("x")));
        }

        [Fact]
        public void BackPutQueuesAFullBackupIntoOneTouchBack()
        {
            // A full backup is queued with a target under App_Data. The path is built with
            // backslashes and ends in a separator.
            Assert.True(Send<Response<string>>(HttpMethod.Put, $"api/Back/PUT?SetEID={_eid1}").Succeeded);
            var action = TakeAction();
            Assert.Equal("PUTBack", action.strAction);
            Assert.Equal(TestHelpers.AppData + "\\M1\\OneTuchBack\\", action.strFilePath);
            // The not-connected message on this route ends with a space, unlike the one on the NC
            // file routes.
            Assert.Equal("該機台尚未連線 ", Send<Response<string>>(HttpMethod.Put, $"api/Back/PUT?SetEID={_eid2}").Message);
            Assert.Equal("無 999 EID", Send<Response<string>>(HttpMethod.Put, "api/Back/PUT?SetEID=999").Message);
            Assert.Null(CacheExt.GetCache<ActionModel>("API"));
        }

        [Fact]
        public void BackPatchQueuesARestoreFromTheBackupFolder()
        {
            // Only the 200 status is checked. The queued path is the named zip inside M1's BACKUP
            // folder.
            Assert.Equal(HttpStatusCode.OK, Status(Patch, $"api/Back/PATCH?SetEID={_eid1}&strName=20261201000000.zip"));
            var action = TakeAction();
            Assert.Equal("PATCHBackReStore", action.strAction);
            Assert.Equal(TestHelpers.AppData + "\\M1\\BACKUP\\20261201000000.zip", action.strFilePath);
            // A name with parent-folder steps is refused with 400, as are a disconnected machine
            // and an unknown EID.
            Assert.Equal(HttpStatusCode.BadRequest, Status(Patch, $"api/Back/PATCH?SetEID={_eid1}&strName={Uri.EscapeDataString("..\\..\\x.zip")}"));
            Assert.Equal(HttpStatusCode.BadRequest, Status(Patch, $"api/Back/PATCH?SetEID={_eid2}&strName=a.zip"));
            Assert.Equal(HttpStatusCode.BadRequest, Status(Patch, "api/Back/PATCH?SetEID=999&strName=a.zip"));
            Assert.Null(CacheExt.GetCache<ActionModel>("API"));
        }

        [Fact]
        public void ToolFilesAreListedBackedUpAndRestored()
        {
            TestHelpers.Write(Path.Combine(_m1, "TOOL", "20261201000000_TOOL.OFS"), "t");
            var listed = Send<Response<List<FileModel>>>(HttpMethod.Get, $"api/Tool/Get?SetEID={_eid1}&itype=0");
            // Tool files are numbered from 1, the same way as local NC files.
            Assert.Equal(1, listed.Data.Single().FileID);
            Assert.Equal("20261201000000_TOOL.OFS", listed.Data.Single().FileName);

            Assert.True(Send<Response<string>>(HttpMethod.Put, $"api/Tool/PUT?SetEID={_eid1}").Succeeded);
            var backup = TakeAction();
            // The tool backup targets M1's TOOL folder, and the PATCH below queues a restore from
            // that same folder with the chosen file name.
            Assert.Equal(new[] { "PUTToolBack", TestHelpers.AppData + "\\M1\\TOOL\\" }, new[] { backup.strAction, backup.strFilePath });
            Assert.Equal("該機台尚未連線 ", Send<Response<string>>(HttpMethod.Put, $"api/Tool/PUT?SetEID={_eid2}").Message);

            Assert.Equal(HttpStatusCode.OK, Status(Patch, $"api/Tool/PATCH?SetEID={_eid1}&strName=20261201000000_TOOL.OFS"));
            var restore = TakeAction();
            Assert.Equal(new[] { "PATCHToolReStore", "20261201000000_TOOL.OFS", TestHelpers.AppData + "\\M1\\TOOL\\" }, new[] { restore.strAction, restore.strFileName, restore.strFilePath });
            // An unknown EID on the tool PATCH route gives 400.
            Assert.Equal(HttpStatusCode.BadRequest, Status(Patch, "api/Tool/PATCH?SetEID=999&strName=a"));
            Assert.Null(CacheExt.GetCache<ActionModel>("API"));
        }
    }
}
