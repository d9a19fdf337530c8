/*
 * Starts the program: runs the text of SQLLite/sqllitedb.sql through SQLiteHelper.Excute, sets the
 * grid's localization manager, opens a self-hosted Web API server and then shows the main window.
 * On exit the server is closed before the base exit runs.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web.Http.SelfHost;
using System.Windows;
using Telerik.Windows.Controls;
using ZenviTo.Comm;
using ZenviTo.SQLLite;

namespace ZenviTo
{
    public partial class App : Application
    {
        private HttpSelfHostServer _server;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new SQLiteHelper().Excute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SQLLite", "sqllitedb.sql")));
            LocalizationManager.Manager = new CustomLocalizationManager();

            var config = new HttpSelfHostConfiguration(ConfigurationManager.AppSettings["BaseAddress"] ?? "http://localhost:9000/");
            WebApiConfig.Register(config);
            _server = new HttpSelfHostServer(config);
            // Startup blocks here until the server is open, so the API is up before the window
            // appears.
            _server.OpenAsync().Wait();

            new MainWindow().Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            _server?.CloseAsync().Wait();
            base.OnExit(e);
        }
    }
}
