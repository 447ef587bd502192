/*
 * Sets up the WPF application and its crash handling. The constructor prepares the logger, the
 * message dialogs and the keyboard, joystick and mouse controllers, then logs the title and
 * version. Startup also hooks the AppDomain-wide unhandled-exception event. Both exception
 * handlers log the exception as fatal, show one error dialog that points at the settings folder,
 * and shut down with exit code -1.
 */
using Yukarinette.Controller;
using Yukarinette.Dialog;
using System;
using System.Reflection;
using System.Windows;

[assembly: log4net.Config.XmlConfigurator]

namespace Yukarinette
{
    /// <summary>
    /// アプリケーションクラス
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public App()
        {
            // The logger is set first so that every later initialization step has a log4net logger
            // to write to; the logger is named after App, the type that declares this constructor.
            YukarinetteLogger.Instance.SetLogger(log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType));
            MessageDialog.Initialize();

            KeyboardController.Instance.Initialize();
            JoystickController.Instance.Initialize();
            MouseController.Instance.Initialize();

            YukarinetteLogger.Instance.Info(Common.AppTitle);
            YukarinetteLogger.Instance.Info(Common.AppVersion);
        }

        /// <summary>
        /// アプリ起動時のイベント
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            YukarinetteLogger.Instance.Info("Progmram Start.");
            // Registered at startup because the dispatcher handler only sees exceptions on the UI
            // thread, while this event also sees exceptions from other threads.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        /// <summary>
        /// アプリ終了時のイベント
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            YukarinetteLogger.Instance.Info("Progmram Exit.");
        }

        /// <summary>UnhandledExceptionハンドラ</summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            YukarinetteLogger.Instance.Fatal(e.ExceptionObject);
            // 別スレッドの例外でも、ダイアログと終了はUIスレッドで行う
            Dispatcher.Invoke(new Action(() =>
            {
                ShowFatalMessageDialog();
                Shutdown(-1);
            }));
        }

        /// <summary>DispatcherUnhandledExceptionハンドラ</summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            YukarinetteLogger.Instance.Fatal(e.Exception);
            ShowFatalMessageDialog();
            // Shutdown(-1) asks the application to exit with code -1 once the dialog call has
            // returned.
            Shutdown(-1);
        }

        /// <summary>致命的な例外発生メッセージダイアログを表示</summary>
        private void ShowFatalMessageDialog()
        {
            YukarinetteMessageDialog.Instance.Show(
                YukarinetteMessageDialogKindType.ERROR,
                "致命的なエラー",
                string.Format("致命的なエラーが発生しました。\n{0} にログが出力されています。\n復旧できない場合は開発者に問い合わせてください。", YukarinetteCommon.AppSettingFolder));
        }
    }
}
