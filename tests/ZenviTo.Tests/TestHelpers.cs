using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Xunit;
using ZenviTo.SQLLite;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenviTo.Tests
{
    internal static class TestHelpers
    {
        /// <summary>
        /// .NET Framework ends BaseDirectory with a separator and the program appends to it; the
        /// AppDomain that xunit makes under Mono has none, so it is added here.
        /// </summary>
        static TestHelpers()
        {
            if (AppDomain.CurrentDomain.BaseDirectory.EndsWith("/")) return;
            var setup = (AppDomainSetup)typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AppDomain.CurrentDomain);
            setup.ApplicationBase += "/";
        }

        public static readonly string BaseDir = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string AppData = Path.Combine(BaseDir, "App_Data");

        /// <summary>Creates the tables from the program's schema file and empties them.</summary>
        public static SQLiteHelper FreshDatabase()
        {
            var db = new SQLiteHelper();
            db.Excute(File.ReadAllText(Path.Combine(BaseDir, "SQLLite", "sqllitedb.sql")));
            db.Excute("Delete From EquipmentTable; Delete From NcHistory; Delete From BackHistroy; Delete From ToolHistroy;");
            return db;
        }

        public static void WaitFor(Func<bool> condition, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < timeoutMs, "condition not met in time");
                Thread.Sleep(50);
            }
        }

        /// <summary>The text of a file, or null while it is missing or still open for writing.</summary>
        public static string TryRead(string path)
        {
            try
            {
                return File.ReadAllText(path);
            }
            catch (IOException)
            {
                return null;
            }
        }

        public static string Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }
}
