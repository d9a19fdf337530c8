// Stand-in for the controller's EZSocket COM object EZNCAUTLib.DispEZNcCommunication: a device
// that can't be had here, so this is one small plain controller with exactly the members that
// MelvirixMachine calls. Its drive is a local folder: EZNC_ROOT, else EZNC under the program's
// folder, then one subfolder per controller address. Paths that start with the drive name map
// into that folder; any other path is the PC's own. Common variables and tool and work offsets are
// kept in memory per controller address. The axis count is EZNC_AXES when the address is set,
// else 3. A listing ends with no entry (null). Error codes are those of CNCs/Enum.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace EZNCAUTLib
{
    public class DispEZNcCommunication
    {
        private const string Drive = "M01:";
        private const int COPY_NOFILE = unchecked((int)0x80030442);
        private const int COPY_NODIR = unchecked((int)0x80030491);
        private const int COPY_WRITE_NOTWRITABLE = unchecked((int)0x80030495);
        private const int OPEN_CANNOTOPEN = unchecked((int)0x80b00202);
        private const int OPEN_FILENOTEXIST = unchecked((int)0x80b0020c);

        private static readonly Dictionary<string, Dictionary<string, double>> Memory = new Dictionary<string, Dictionary<string, double>>();

        private string _root;
        private Dictionary<string, double> _values = new Dictionary<string, double>();
        private List<string> _listing;
        private int _next;
        private FileStream _file;
        private int _axes;

        public int SetTCPIPProtocol(string address, int port)
        {
            string baseDir = Environment.GetEnvironmentVariable("EZNC_ROOT") ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EZNC");
            _root = Path.Combine(baseDir, address);
            _axes = int.TryParse(Environment.GetEnvironmentVariable("EZNC_AXES"), out int axes) ? axes : 3;
            lock (Memory)
            {
                if (!Memory.TryGetValue(address, out _values)) Memory[address] = _values = new Dictionary<string, double>();
            }
            return 0;
        }

        /// <summary>
        /// Connects to nothing and ignores every argument; the real EZSocket Open3 opens the link
        /// to the controller and fails when it cannot.
        /// </summary>
        public int Open3(int sysType, int machine, int timeOut, string hostName) => 0;

        public int Close2(int mode)
        {
            _file?.Dispose();
            _file = null;
            return 0;
        }

        public int SetHead(int head) => 0;

        private string Map(string path, bool forWrite = false)
        {
            if (!path.StartsWith(Drive, StringComparison.OrdinalIgnoreCase)) return path;
            string local = Path.Combine(_root, path.Substring(Drive.Length).Replace('\\', '/').TrimStart('/'));
            if (forWrite) Directory.CreateDirectory(Path.GetDirectoryName(local));
            return local;
        }

        #region File

        public int File_GetDriveInformation(out string driveInformation)
        {
            driveInformation = Drive + "\r\n";
            return driveInformation.Length;
        }

        /// <summary>
        /// Gives a fixed 16 MB for any path, where the real controller reports the drive it is
        /// asked about.
        /// </summary>
        public int File_GetDriveSize(string path, out int size)
        {
            size = 16 * 1024 * 1024;
            return 0;
        }

        public int File_FindDir2(string dirName, int type, out string info)
        {
            string dir = Map(dirName);
            _listing = Directory.Exists(dir)
                ? new DirectoryInfo(dir).GetFiles().OrderBy(f => f.Name)
                    .Select(f => $"{f.Name}\t{f.Length}\t{f.LastWriteTime:yyyy/MM/dd HH:mm}\t").ToList()
                : new List<string>();
            _next = 0;
            return File_FindNextDir2(out info);
        }

        public int File_FindNextDir2(out string info)
        {
            if (_listing == null || _next >= _listing.Count)
            {
                info = null;
                return 0;
            }
            info = _listing[_next++];
            return 1;
        }

        public int File_ResetDir()
        {
            _listing = null;
            return 0;
        }

        public int File_Copy2(string source, string target)
        {
            string from = Map(source);
            if (!File.Exists(from)) return COPY_NOFILE;
            try
            {
                File.Copy(from, Map(target, true), true);
                return 0;
            }
            catch (DirectoryNotFoundException)
            {
                return COPY_NODIR;
            }
            catch (IOException)
            {
                return COPY_WRITE_NOTWRITABLE;
            }
        }

        public int File_Delete2(string path)
        {
            string local = Map(path);
            if (!File.Exists(local)) return OPEN_FILENOTEXIST;
            File.Delete(local);
            return 0;
        }

        public int File_OpenFile4(string path, int mode)
        {
            Close2(0);
            try
            {
                _file = new FileStream(Map(path, true), FileMode.Create, FileAccess.Write);
                return 0;
            }
            catch (IOException)
            {
                return OPEN_CANNOTOPEN;
            }
        }

        public int File_WriteFile(object data)
        {
            if (_file == null) return OPEN_CANNOTOPEN;
            byte[] bytes = (byte[])data;
            _file.Write(bytes, 0, bytes.Length);
            return 0;
        }

        public int File_CloseFile3() => Close2(0);

        public int File_OpenNCFile2(string path, int mode) => File_OpenFile4(path, mode);

        public int File_WriteNCFile(object data) => File_WriteFile(data);

        public int File_CloseNCFile2() => Close2(0);

        #endregion

        #region System and status

        public int Parameter_GetData3(int section, int number, int count, int axis, out object value)
        {
            value = number == 1026 ? new object[] { "X", "Y", "Z" } : new object[] { _axes };
            return 0;
        }

        public int System_GetVersion(int kind, int index, out string version)
        {
            version = "STANDIN-1.0";
            return 0;
        }

        public int System_GetSystemInformation(int kind, out int information)
        {
            information = 1;
            return 0;
        }

        public int System_GetSerialNo(out string serialNo)
        {
            serialNo = "SN-" + Path.GetFileName(_root);
            return 0;
        }

        /// <summary>
        /// Always reports no alarm and ignores language and type, where the real controller returns
        /// its active alarms.
        /// </summary>
        public int System_GetAlarm2(int language, int type, out string message)
        {
            message = "NO ALARM";
            return 0;
        }

        /// <summary>Automatic run and start set, so the run text is START.</summary>
        public int Status_GetRunStatus(int index, out int status)
        {
            Thread.Sleep(5);
            status = index == 1 || index == 2 ? 1 : 0;
            return 0;
        }

        /// <summary>Mode bits with bit 8 (MEM) set.</summary>
        public int Device_ReadBlock(int deviceType, string address, int size, out object data)
        {
            // Ignores deviceType, address and size and always gives the same 16 mode bits, where
            // the real call reads the requested device block.
            int[] bits = new int[16];
            bits[8] = 1;
            data = bits;
            return 0;
        }

        public int Program_GetProgramNumber2(int kind, out string programNumber)
        {
            programNumber = "1000";
            return 0;
        }

        public int Operation_Search(string name, int kind, int index) => 0;

        #endregion

        #region Monitors and positions

        public int Monitor_GetSpindleMonitor(int kind, int index, out int value, out string text)
        {
            value = kind * 10 + index;
            text = value.ToString();
            return 0;
        }

        public int Monitor_GetSpindleDiagnosis(int kind, int index, out int value, out string text) => Monitor_GetSpindleMonitor(kind, index, out value, out text);

        public int Monitor_GetServoMonitor(int axis, int kind, out int value, out string text)
        {
            value = axis * 10 + kind;
            text = value.ToString();
            return 0;
        }

        public int Position_GetMachinePosition2(int axis, out double position, int error)
        {
            position = axis * 100.0;
            return 0;
        }

        public int Position_GetWorkPosition2(int axis, out double position, int error)
        {
            position = axis * 10.0;
            return 0;
        }

        public int Position_GetCurrentPosition(int axis, out double position)
        {
            position = axis * 1.0;
            return 0;
        }

        public int Position_GetDistance2(int axis, out double position, int error)
        {
            position = axis * 0.5;
            return 0;
        }

        #endregion

        #region Variables and offsets

        private int Read(string key, out double value)
        {
            lock (Memory) _values.TryGetValue(key, out value);
            return 0;
        }

        private int Write(string key, double value)
        {
            lock (Memory) _values[key] = value;
            return 0;
        }

        public int Tool_GetType(out int type)
        {
            type = 4;
            return 0;
        }

        public int Tool_GetToolSetSize(out int size)
        {
            size = 8;
            return 0;
        }

        public int CommonVariable_Read2(int number, out double value, out int state)
        {
            state = 1;
            return Read("V" + number, out value);
        }

        public int CommonVariable_Write2(int number, double value, int kind) => Write("V" + number, value);

        public int Tool_GetOffset2(int type, int kind, int number, out double value, out int state)
        {
            state = 1;
            return Read($"T{type},{kind},{number}", out value);
        }

        public int Tool_SetOffset(int type, int kind, int number, double value, int state) => Write($"T{type},{kind},{number}", value);

        public int Tool_GetToolWorkOffset2(int axis, int number, out double value) => Read($"W{axis},{number}", out value);

        public int Tool_SetToolWorkOffset2(int axis, int number, double value, int error) => Write($"W{axis},{number}", value);

        #endregion
    }
}
