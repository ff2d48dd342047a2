/*
 * A static constructor makes every WPF element format with the user's current culture, then hooks
 * app-domain and dispatcher unhandled-exception handlers. Both handlers share one NLog logger,
 * show the same localized shutdown message and then log the exception.
 */
using System;
using System.Windows;

using System.Windows.Forms;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Win32;
using NLog;
using Streamer;
using Timer = System.Windows.Forms.Timer;

namespace VirtualPuck
{
    public class App 
    {
        /// <summary>
        /// Runs once, when GeneratedApplication.Main looks App up in app.xaml's resources, before
        /// the first window opens.
        /// </summary>
        static App()
        {
            // WPF elements default to the en-US language whatever the OS culture, so overriding
            // the metadata on FrameworkElement makes bindings and formatting follow the current
            // culture's IETF tag instead.
            FrameworkElement.LanguageProperty.OverrideMetadata(
              typeof(FrameworkElement),
              new FrameworkPropertyMetadata(
                  XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            // This one logger is captured by both handlers below.
            var nlogLogger = LogManager.GetCurrentClassLogger();

            AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
            {
                System.Windows.MessageBox.Show(Properties.Resources.UnexpectedErrorShutdownNow);
                nlogLogger.DebugException("app domain unhandled exception",
                                          (Exception)args.ExceptionObject);
            };
            // The message box is shown before logging. Handled is never set, so the dispatcher
            // exception still goes on to end the app.
            Dispatcher.CurrentDispatcher.UnhandledException +=
                (sender, args) =>
                {
                    System.Windows.MessageBox.Show(Properties.Resources.UnexpectedErrorShutdownNow);
                    nlogLogger.DebugException("dispatcher unhandled exc", args.Exception);
                };
        }
    }
}
