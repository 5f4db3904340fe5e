/*
 * Sets up crash reporting before handing control to the single-instance launcher: Windows Forms
 * exceptions are made to propagate, and any unhandled exception that reaches the app domain is
 * sent to Sentry.
 */
using System;
using System.Windows.Forms;
using BelleLix.Models;
using Sentry;

namespace BelleLix
{
    class EntryPoint
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // ThrowException keeps Windows Forms from routing UI-thread exceptions to
            // Application.ThreadException, so they reach the AppDomain handler registered below.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);

            SentrySdk.Init(options =>
            {
                options.Dsn = Config.SentryDsn;
                options.IsGlobalModeEnabled = true;
            });
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            new SingleInstanceManager().Run(args);
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object, so a thrown value that is not an Exception is
            // not reported.
            if (e.ExceptionObject is Exception exception)
            {
                SentrySdk.CaptureException(exception);
            }
        }
    }
}
