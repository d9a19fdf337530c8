/*
 * Runs a MelvirixMachine against a controller whose storage is a temporary folder that EZNC_ROOT
 * points to, with one subfolder per machine address. One fixture seeds that folder, builds the
 * machine and waits until it reports a connection, its file list and its main program. Every test
 * in the class then shares that one machine and its files. Machine work finishes in the
 * background, so tests either queue it through Run, which waits for the history record to reach
 * NCActList, or poll files and flags with WaitFor. Test parallelisation is disabled for the
 * assembly, so the environment variables set here are not changed by another test while one runs.
 */
using System;
using System.IO;
using System.Linq;
using NLog;
using Xunit;
using ZenviTo.CNCs;
using ZenviTo.Models;

namespace ZenviTo.Tests
{
    /// <summary>One machine on the controller stand-in at 127.0.0.1, created as MainView creates it.</summary>
    public class MachineFixture
    {
        /// <summary>
        /// Controller-side folder for this machine's address. Tests seed files in its subfolders
        /// IC1, FUSB, PRG/USER, DAT, LOG and PRM, and inspect them there.
        /// </summary>
        public readonly string Drive;
        /// <summary>
        /// A new local folder for each fixture, so files left from earlier runs cannot cause the
        /// "(1)" name clashes that the download test counts on.
        /// </summary>
        public readonly string Local = Path.Combine(Path.GetTempPath(), "zenvito-local-" + Guid.NewGuid().ToString("N"));
        public readonly MelvirixMachine Machine;

        public MachineFixture()
        {
            string root = Path.Combine(Path.GetTempPath(), "zenvito-eznc-" + Guid.NewGuid().ToString("N"));
            // This must be set before the machine is built, because the wait below expects the
            // seeded files to be listed without any further call.
            Environment.SetEnvironmentVariable("EZNC_ROOT", root);
            Drive = Path.Combine(root, "127.0.0.1");
            // The last-write time is set so that ConnectsAndPolls can check how this file's
            // timestamp is formatted in the file list.
            File.SetLastWriteTime(TestHelpers.Write(Path.Combine(Drive, "PRG", "USER", "100"), "O100"), new DateTime(2026, 12, 1, 15, 30, 0));
            TestHelpers.Write(Path.Combine(Drive, "IC1", "O200.NC"), "O200");
            TestHelpers.Write(Path.Combine(Drive, "FUSB", "O300.NC"), "O300");
            Directory.CreateDirectory(Local);
            Logger logger = LogManager.GetCurrentClassLogger();
            var equipment = new EquipmentTable() { ID = 1, MachName = "M1", IP = "127.0.0.1", Port = 683, Model = 0 };
            Machine = new MelvirixMachine(ref logger, ref equipment);
            // The machine connects and polls on its own, so the fixture blocks until it reports a
            // connection, at least three listed files and a main program, or until the default
            // 30-second timeout fails the test.
            TestHelpers.WaitFor(() => Machine.CNC.BolConn && Machine.CNC.FileList.Count >= 3 && Machine.CNC.MainPrg != null);
        }

        /// <summary>
        /// Joins the parts under Drive. For example, OnDrive("IC1", "UP1.NC") gives Drive, then
        /// IC1, then UP1.NC, joined with the platform's separator.
        /// </summary>
        public string OnDrive(params string[] parts) => Path.Combine(new[] { Drive }.Concat(parts).ToArray());

        /// <summary>
        /// Gives a fresh history record for EID 1 to the queueing call, then blocks until NCActList
        /// contains it. Only then are its result fields filled for the test to read.
        /// </summary>
        public NcHistory Run(Action<NcHistory> queue)
        {
            var history = new NcHistory() { EID = 1 };
            queue(history);
            TestHelpers.WaitFor(() => Machine.NCActList.Contains(history));
            return history;
        }
    }

    public class MelvirixMachineTests : IClassFixture<MachineFixture>
    {
        private readonly MachineFixture F;
        /// <summary>
        /// Every test uses the fixture's single machine, so files written on the drive by one test
        /// are still there for the next.
        /// </summary>
        private MelvirixMachine M => F.Machine;

        public MelvirixMachineTests(MachineFixture fixture)
        {
            F = fixture;
        }

        [Fact]
        public void ConnectsAndPolls()
        {
            Assert.True(M.CNC.BolConn);
            Assert.Equal("5", M.CNC.CncType);
            Assert.Equal(3, M.CNC.MaxAxes);
            // Axis names past MaxAxes read as "--". With three axes, the fourth and fifth slots
            // show this.
            Assert.Equal(new[] { "X", "Y", "Z", "--", "--" }, M.CNC.AxisName.Take(5));
            Assert.Equal("STANDIN-1.0", M.CNC.NcVer);
            Assert.Equal("SN-127.0.0.1", M.CNC.SerialNumber);
            Assert.Equal("MEM", M.CNC.AutMsg);
            Assert.Equal("START", M.CNC.RunMsg);
            Assert.Equal("1000", M.CNC.MainPrg);
            // IType gives where a file lives: 0 for PRG/USER, 1 for IC1 and 3 for FUSB, matching
            // the folders seeded in the fixture. A size of 4 is the length of the four characters
            // written to O200.NC.
            TestHelpers.WaitFor(() => M.CNC.FileList.ToList().Any(f => f.Name == "100" && f.IType == 0 && f.strDatetime == "2026-12-01 15:30")
                && M.CNC.FileList.ToList().Any(f => f.Name == "O200.NC" && f.IType == 1 && f.Size == 4)
                && M.CNC.FileList.ToList().Any(f => f.Name == "O300.NC" && f.IType == 3));
        }

        [Fact]
        public void AnAddressThatCannotBePingedStaysDisconnected()
        {
            Logger logger = LogManager.GetCurrentClassLogger();
            var equipment = new EquipmentTable() { ID = 9, MachName = "M9", IP = null, Port = 683 };
            var machine = new MelvirixMachine(ref logger, ref equipment);
            TestHelpers.WaitFor(() => machine.CNC.strACTION == "無法Ping該ip", 15000);
            Assert.False(machine.CNC.BolConn);
        }

        /// <summary>Local paths are written the program's way, with \ before the file name.</summary>
        private string LocalFile(string name, string text) => TestHelpers.Write(F.Local + "\\" + name, text);

        [Fact]
        public void UploadsToIc1FusbAndUserPrograms()
        {
            string local = LocalFile("UP1.NC", "O1");
            // Types 1 and 2 both land in IC1, 3 in FUSB and 0 in PRG/USER. The target is deleted
            // first, so reading it back proves that this upload wrote it.
            foreach (var (type, folder) in new[] { (1, "IC1"), (2, "IC1"), (3, "FUSB"), (0, "PRG/USER") })
            {
                File.Delete(F.OnDrive(folder, "UP1.NC"));
                var history = F.Run(h => M.CncFileUpload(local, type, h));
                Assert.Equal("成功", history.strMapCode);
                Assert.Contains("上傳成功", history.strResult);
                Assert.Equal("O1", File.ReadAllText(F.OnDrive(folder, "UP1.NC")));
            }
        }

        [Fact]
        public void DownloadsFromEachPlaceUnderAUniqueLocalName()
        {
            foreach (var (type, name) in new[] { (1, "O200.NC"), (3, "O300.NC"), (0, "100") })
            {
                // Local paths use a backslash, as the program does. The first download takes this
                // name, and the second, finding it taken, is expected under the same name with
                // "(1)" appended.
                string local = F.Local + "\\" + name;
                // Removing both names left by an earlier run makes the second download's name
                // predictable.
                File.Delete(local);
                File.Delete(local + "(1)");
                Assert.Equal("成功", F.Run(h => M.CncFileDowload(local, name, type, h)).strMapCode);
                var second = F.Run(h => M.CncFileDowload(local, name, type, h));
                Assert.Equal(local + "(1)", second.strPath);
                Assert.Equal(File.ReadAllText(F.OnDrive(type == 1 ? "IC1" : type == 3 ? "FUSB" : "PRG/USER", name)), File.ReadAllText(second.strPath));
            }
            // A file that is not in IC1 gives the COPY_NOFILE code and a failed result rather than
            // an exception.
            var missing = F.Run(h => M.CncFileDowload(F.Local + "\\NONE.NC", "NONE.NC", 1, h));
            Assert.Equal("COPY_NOFILE", missing.strMapCode);
            Assert.Contains("下載失敗", missing.strResult);
        }

        [Fact]
        public void DeletesFromEachPlace()
        {
            string ic1 = TestHelpers.Write(F.OnDrive("IC1", "DEL.NC"), "x");
            string usb = TestHelpers.Write(F.OnDrive("FUSB", "DEL.NC"), "x");
            string user = TestHelpers.Write(F.OnDrive("PRG", "USER", "0700"), "x");
            // Type 2 deletes from IC1, 3 from FUSB and 0 from PRG/USER, as the seeded paths above
            // show. The removal is awaited by polling.
            M.CncFileDelete("DEL.NC", 2);
            M.CncFileDelete("DEL.NC", 3);
            M.CncFileDelete("0700", 0);
            TestHelpers.WaitFor(() => !File.Exists(ic1) && !File.Exists(usb) && !File.Exists(user));
        }

        [Fact]
        public void AFiveAxisMachineReadsItsServosAndWritesOnlyTheOffsetsItHas()
        {
            Logger logger = LogManager.GetCurrentClassLogger();
            var equipment = new EquipmentTable() { ID = 5, MachName = "M5", IP = "127.0.0.2", Port = 683 };
            // Makes the controller at the second address report five axes. It is cleared in
            // finally once the connection is made, so that later machines are not affected.
            Environment.SetEnvironmentVariable("EZNC_AXES", "5");
            var machine = new MelvirixMachine(ref logger, ref equipment);
            try
            {
                TestHelpers.WaitFor(() => machine.CNC.BolConn && machine.CNC.MaxAxes == 5);
            }
            finally
            {
                Environment.SetEnvironmentVariable("EZNC_AXES", null);
            }
            machine.CncSv_Load();
            // ServoLoadList is indexed by axis from 1 (in ReadsPositionsAndLoads slot 2 is Y), so
            // slot 5 is the fifth axis.
            Assert.Equal("5", machine.CNC.ServoLoadList[5].Name);
            Assert.Equal(53, machine.CNC.ServoLoadList[5].Value);

            // A separate client to the same controller reads back what the machine wrote, without
            // going through the machine's own cached values.
            var controller = new EZNCAUTLib.DispEZNcCommunication();
            controller.SetTCPIPProtocol("127.0.0.2", 683);
            // Only X, Y, Z and A are given. Axis 4 is polled until it reads 4, and then the fifth
            // axis of offset 54 is expected to read 0.
            machine.WriteWorkOffset(new WorkOffsetData() { Index = 54, X = 1, Y = 2, Z = 3, A = 4 });
            TestHelpers.WaitFor(() => controller.Tool_GetToolWorkOffset2(4, 54, out double a) == 0 && a == 4);
            controller.Tool_GetToolWorkOffset2(5, 54, out double fifth);
            Assert.Equal(0, fifth);
        }

        /// <summary>
        /// Resets the done flag and the result list before queueing, so the wait sees only this run
        /// finishing and the assertions see only its entries.
        /// </summary>
        private void RunBackup(Action queue)
        {
            M.BolBackOk = false;
            M.BackActList.Clear();
            queue();
            TestHelpers.WaitFor(() => M.BolBackOk);
        }

        [Fact]
        public void BacksUpTheManualBackupFolderElseTheFilesOfTheType()
        {
            // With a BACKUP_MANUAL folder in IC1, the backup takes that folder's files (type 1).
            // Once the folder is removed, it falls back to the files of the type (type 2), where
            // SRAM.BIN, never seeded, is expected to fail.
            string manual = F.OnDrive("IC1", "BACKUP_MANUAL");
            TestHelpers.Write(Path.Combine(manual, "A.BIN"), "a");
            // The target ends with a separator because the assertions build file paths as target
            // plus name.
            string target = F.Local + "/back1/";
            Directory.CreateDirectory(target);
            RunBackup(() => M.CncBackDowload(target));
            Assert.Equal(1, M.IBackType);
            Assert.Equal("成功", M.BackActList.Single(b => b.FileName == "A.BIN").strMapCode);
            Assert.Equal("a", File.ReadAllText(target + "A.BIN"));

            Directory.Delete(manual, true);
            TestHelpers.Write(F.OnDrive("PRM", "ALL.PRM"), "prm");
            RunBackup(() => M.CncBackDowload(target));
            Assert.Equal(2, M.IBackType);
            Assert.Contains(M.BackActList, b => b.FileName == "ALL.PRM" && b.strMapCode == "成功" && b.Action == 1);
            Assert.Contains(M.BackActList, b => b.FileName == "SRAM.BIN" && b.strResult.Contains("下載失敗"));
            Assert.Equal("prm", File.ReadAllText(target + "ALL.PRM"));
        }

        [Fact]
        public void RestoresTheLocalFilesToTheController()
        {
            string source = F.Local + "/restore/";
            TestHelpers.Write(source + "ALL.PRM", "restored");
            // The restore copies ALL.PRM from the local folder over the one in the controller's
            // PRM folder.
            RunBackup(() => M.CncBackReStory(source));
            Assert.Equal("restored", File.ReadAllText(F.OnDrive("PRM", "ALL.PRM")));
        }

        [Fact]
        public void BacksUpToolFilesAndUploadsOneWithoutItsTimestamp()
        {
            TestHelpers.Write(F.OnDrive("DAT", "TOOL.OFS"), "tool");
            string folder = F.Local + "\\TOOL\\";
            Directory.CreateDirectory(folder);
            // Cleared first, so the wait and the Single lookups below see only this run's entries.
            M.BackToolFileList.Clear();
            M.BolBackToolOk = false;
            M.CncTOOLFileDowload(folder);
            TestHelpers.WaitFor(() => M.BolBackToolOk);
            // Downloaded tool files carry a prefix before _TOOL.OFS, so they are matched by
            // suffix. TLIFE.TLF was never seeded, so its download fails.
            var tool = M.BackToolFileList.Single(t => t.FileName.EndsWith("_TOOL.OFS"));
            Assert.True(tool.BoolSuccess);
            Assert.False(M.BackToolFileList.Single(t => t.FileName.EndsWith("_TLIFE.TLF")).BoolSuccess);

            File.WriteAllText(tool.FilePath, "changed");
            // The upload is given the prefixed local name, but the controller copy is checked
            // under the bare TOOL.OFS, so the prefix is dropped on the way up.
            M.CncTOOLFileUpload(folder, tool.FileName);
            // TryRead gives null while the file is missing or still being written, so the wait
            // keeps polling instead of failing on an IOException.
            TestHelpers.WaitFor(() => TestHelpers.TryRead(F.OnDrive("DAT", "TOOL.OFS")) == "changed");
        }

        [Fact]
        public void DownloadsTheOperationRecord()
        {
            TestHelpers.Write(F.OnDrive("LOG", "ALLLOG.LOG"), "log");
            string local = F.Local + "\\ALLLOG.LOG";
            M.GetUserOperationRecordDowload(local);
            TestHelpers.WaitFor(() => TestHelpers.TryRead(local) == "log");
        }

        [Fact]
        public void WritesAndReadsVariablesToolOffsetsAndWorkOffsets()
        {
            M.WriteMicro(500, 1.5);
            // ReadMicro refreshes MicroList for indexes 500 to 501 on each poll until the written
            // value appears. Index 501 was never written and reads 0.
            TestHelpers.WaitFor(() => { M.ReadMicro(500, 501); return M.CNC.MicroList.Single(m => m.Index == 500).Value == 1.5; });
            Assert.Equal(0, M.CNC.MicroList.Single(m => m.Index == 501).Value);

            Assert.Equal(4, M.CNC.OfsType);
            M.WriteCutter(new ToollifeData() { Index = 2, LENGTH_GEOM = 10.5, LENGTH_WEAR = 0.1, RADIUS_GEOM = 4, RADIUS_WEAR = 0.2 });
            // The tool list counts as complete once its count equals CNC.UseNo, and it must then
            // hold the entry written for index 2.
            TestHelpers.WaitFor(() => M.CNC.ToollifeList.Count == M.CNC.UseNo && M.CNC.ToollifeList.ToList().Any(t => t.Index == 2 && t.LENGTH_GEOM == 10.5 && t.RADIUS_WEAR == 0.2));

            M.WriteWorkOffset(new WorkOffsetData() { Index = 55, X = 1, Y = 2, Z = 3 });
            TestHelpers.WaitFor(() => { M.ReadWorkOffset(); var g55 = M.CNC.WorkOffsetList.Single(w => w.Index == 55); return g55.X == 1 && g55.Y == 2 && g55.Z == 3; });
            // A final read, so the count of 7 and the EXT name at index 60 are taken from a fresh
            // list.
            M.ReadWorkOffset();
            Assert.Equal(7, M.CNC.WorkOffsetList.Count);
            Assert.Equal("EXT", M.CNC.WorkOffsetList.Single(w => w.Index == 60).Name);
        }

        [Fact]
        public void ReadsPositionsAndLoads()
        {
            M.CncRdPosition();
            M.CncSv_Load();
            M.CncRdsp_Load();
            // Position lists are read from slot 1, matching ServoLoadList, where slot 2 is Y.
            Assert.Equal(new double[] { 100, 200, 300 }, M.CNC.Mach_axisValueList.Skip(1).Take(3));
            Assert.Equal(30, M.CNC.Abs_axisValueList[3]);
            Assert.Equal(2, M.CNC.Rel_axisValueList[2]);
            Assert.Equal(1.5, M.CNC.Dist_axisValueList[3]);
            Assert.Equal("Y", M.CNC.ServoLoadList[2].Name);
            Assert.Equal(23, M.CNC.ServoLoadList[2].Value);
            Assert.Equal("S1", M.CNC.SpindleLoadList[0].Name);
            Assert.Equal(31, M.CNC.SpindleLoadList[0].Value);
        }
    }
}
