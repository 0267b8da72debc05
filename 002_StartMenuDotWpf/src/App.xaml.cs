/*
 * At startup the handler gets the controller singleton, optionally claims a named mutex to refuse
 * a second running copy, and then shows the windows. Any failure along the way calls Shutdown. On
 * exit the handler terminates the controller if one exists and releases the mutex if this process
 * holds it.
 */
using System.Threading;
using System.Windows;

namespace StartMenuDotWPF
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
	{
		/// <summary>
		/// 多重起動を防ぐためのミューテックス名
		/// </summary>
		private static readonly string MUTEX_NAME = "ObraTo.StartMenuDotWpf";

		/// <summary>
		/// Stays null when multiple instances are allowed or when another process already owns the
		/// name, so the exit handler releases only a mutex this process owns.
		/// </summary>
		private Mutex _mutex;

		private void Application_Startup(object sender, StartupEventArgs e)
		{
			// 初期化に失敗した場合は理由を表示済み
			ApplicationControler controler = ApplicationControler.Instance;
			// A null instance means initialization failed; the message has already been shown, so
			// startup only needs to shut down.
			if (controler == null)
			{
				Shutdown();
				return;
			}

			// 多重起動が許可されていなければ、既に起動しているか確認する
			if (!controler.ApplicationConfig.EnableMultiInstance)
			{
				bool createdNew;
				// The constructor asks for initial ownership, and createdNew is false when another
				// process has already created the mutex under this name; in that case this process
				// does not own it.
				_mutex = new Mutex(true, MUTEX_NAME, out createdNew);
				if (!createdNew)
				{
					// The field is cleared so that Application_Exit does not call ReleaseMutex on
					// a mutex this process never owned, which would throw.
					_mutex.Dispose();
					_mutex = null;
					Shutdown();
					return;
				}
			}

			if (!controler.ShowWindows())
			{
				Shutdown();
			}
		}

		private void Application_Exit(object sender, ExitEventArgs e)
		{
			if (ApplicationControler.Instance != null)
			{
				ApplicationControler.Terminate();
			}
			if (_mutex != null)
			{
				_mutex.ReleaseMutex();
			}
		}
	}
}
