/*
 * Holds the single process-wide controller, created by the static constructor. The controller
 * loads the logger, the XML configuration, the component controllers, the shared window styles and
 * a background scan of the start-menu folder, then drives every controller from a one-second
 * timer. ShowWindows builds the small and large windows from controls the controllers supply for
 * each configured item, with the clock always first. ShowMenu assembles a popup of common buttons,
 * caller-supplied items and the start-menu folder tree, using the scan's cache once it is ready.
 * ReloadConfiguration tears windows and controllers down and rebuilds them in constructor order;
 * Terminate disposes the controllers and saves settings.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using lorvoFen;
using lorvoFen.gui;
using lorvoFen.log;
using lorvoFen.xml;
using StartMenuDotWPF.Enumeration;
using StartMenuDotWPF.Gui;
using StartMenuDotWPF.Gui.Clock;
using StartMenuDotWPF.Gui.MenuButton;
using StartMenuDotWPF.Gui.Mail;
using StartMenuDotWPF.Gui.News;
using StartMenuDotWPF.Gui.Preference;
using StartMenuDotWPF.Gui.Wmp;

namespace StartMenuDotWPF
{
	/// <summary>
	/// アプリケーションコントローラクラスです。
	/// </summary>
	public class ApplicationControler : IDisposable
	{
		/// <summary>
		/// アプリケーションコントローラのインスタンスです。
		/// </summary>
		static ApplicationControler _instance;

		#region Members of Logger
		/// <summary>
		/// Console logger created before anything else in the constructor; every later step logs
		/// through it with PrintPush/PrintPop nesting.
		/// </summary>
		ILogger _logger;
		#endregion

		#region Members of Controlers
		/// <summary>
		/// 制御しているコントローラのリストです。
		/// </summary>
		List<IComponentController> _controllers;
		#endregion

		#region Members of GUI

		/// <summary>
		/// Set by ShowWindows only when the small window is configured visible, and reset to null
		/// by DisposeWindows.
		/// </summary>
		MainWindow _mainWnd;
		/// <summary>
		/// Set by ShowWindows only when the large window is configured visible, and reset to null
		/// by DisposeWindows.
		/// </summary>
		LargeWindow _largeWnd;
		/// <summary>
		/// アプリケーションの設定ファイルです。
		/// </summary>
		Configuration _config;

		/// <summary>
		/// ウィンドウのスタイルが定義されたリソースディクショナリです。
		/// このリソースディクショナリを各ウィンドウにMergeして使用します。
		/// </summary>
		ResourceDictionary _customWindowStyle;
		#endregion

		#region Private Members
		/// <summary>
		/// Fires every second on the UI dispatcher and forwards the current time to each
		/// controller.
		/// </summary>
		DispatcherTimer _timer;

		List<IMenuBarItem> _menuItemInstances;

		// スタートメニューアイテムのキャッシュ
		Dictionary<string, MenuItemSource> _startMenuItems = null;

		// スタートメニューウィンドウ
		MenuWindow _menuWindow;
		#endregion

		#region Properties

		/// <summary>
		/// アプリケーションの設定です。
		/// </summary>
		public Configuration ApplicationConfig { get { return _config; } }

		/// <summary>
		/// カスタマイズされたウィンドウスタイルのリソースディクショナリです。
		/// </summary>
		/// <remarks>
		/// このリソースディクショナリを各ウィンドウにMergeして使用します。
		/// </remarks>
		public ResourceDictionary CustomWindowStyle { get { return _customWindowStyle; } }

		/// <summary>
		/// 唯一のApplicationControlerインスタンスを取得します
		/// </summary>
		public static ApplicationControler Instance { get { return _instance; } }

		/// <summary>
		/// lorvoFenが提供するILoggerのインスタンスを取得します
		/// </summary>
		/// <remarks>
		/// ログ出力には、このプロパティを通じてこのクラスが保持するILoggerのインスタンスを使用します。
		/// Console.WriteLineメソッドを直接つかって表示を行わないでください。
		/// </remarks>
		public ILogger Logger { get { return _logger; } }

		/// <summary>
		/// Positions used to index ApplicationConfig.Windows: small window at 0, large window at 1.
		/// </summary>
		public enum WindowTypeIndex
		{
			SmallWindow = 0,
			LargeWindow = 1,
		}
		public enum MenuItemIndex
		{
			MediaPlayer = 0,	// Windows Media Player control
			MailAccount = 1,	// Mail Checker
		}

		private MainWindow ApplicationWindowSmall
		{
			get { return _mainWnd; }
			set { _mainWnd = value; }
		}

		private LargeWindow ApplicationWindowLarge
		{
			get { return _largeWnd; }
			set { _largeWnd = value; }
		}
		#endregion

		public object MouseCaptureControl
		{
			get; set;
		}

		/// <summary>
		/// アプリケーションコントローラのインスタンスを初期化します
		/// </summary>
		static ApplicationControler()
		{
			// インスタンスを作成
			try
			{
				// Runs once, on first use of the class, so Instance is ready before any caller
				// reads it.
				_instance = new ApplicationControler();
			}
			catch (Exception e)
			{
				// Any constructor failure, including a wrapped configuration read error, is only
				// reported to the user here.
				MessageBox.Show(e.Message, "Application initialization Failed!",
						MessageBoxButton.OK, MessageBoxImage.Hand);
				// Instance then returns null for the rest of the process.
				_instance = null;
			}
		}


		/// <summary>
		/// 内部コンストラクタです.
		/// このクラスはシングルトンなので、Instanceで取得してください.
		/// </summary>
		protected ApplicationControler()
		{
			// Order matters: logging must exist before LoadConfiguration logs, and _config must be
			// built before the controllers, the resource dictionary and the start-menu scan read
			// it.
			InitializeLogger();
			XmlNode config = LoadConfiguration();
			_config = new Configuration().Init(config);
			_controllers = InitComponentControllers(config);
			_customWindowStyle = InitializeResourceDictionary(_config);
			LoadStartMenuItems();

			// The timer is created last so that no Tick runs before _controllers is filled.
			CreateTimer();
		}

		/// <summary>
		/// すべてのウィンドウを閉じ、useComponentを終了してアプリケーションを終了できる状態にします。
		/// </summary>
		public static void Terminate()
		{
			// useComponentを終了させる
			_instance.TerminateComponentControllers();
			// Controllers are disposed first, then Dispose saves the configuration if requested.
			_instance.Dispose();
		}

		private void InitializeLogger()
		{
			_logger = LoggerFactory.CreateLogger(LoggerName.ConsoleLogger);
			_logger.ShowCurrentLine = true;
			// All four levels are enabled, so DEBUG push/pop traces are printed as well.
			_logger.OutputLogLevel = new LogLevel[] { LogLevel.ERROR, LogLevel.WARN, LogLevel.INFO, LogLevel.DEBUG };
		}

		/// <summary>
		/// Returns the parsed root node, or null when the file or its folder is missing so that
		/// defaults are used; any other read error is wrapped and rethrown.
		/// </summary>
		private XmlNode LoadConfiguration()
		{
			// アプリケーションの設定をロード
			_logger.PrintPush(LogLevel.DEBUG, "Load Configuration");
			try
			{
				// XMLリーダをインスタンス化
				XmlReader r = new XmlReader();

				// 設定ファイルをロードする
				return r.LoadFromFile(Configuration.ConfigFileFullPath);
			}
			catch (Exception e)
			{
				if (e is FileNotFoundException || e is DirectoryNotFoundException)
				{
					_logger.Print(LogLevel.WARN, "アプリケーションの設定ファイルが存在しなかったのでデフォルト設定を使用する");
					return null;
				}
				else
				{
					// The original exception is kept as the inner exception; when this runs from
					// the constructor it reaches the static constructor's handler.
					throw new Exception("設定ファイルの読み込み時に例外発生", e);
				}
			}
			finally
			{
				// Floating buttonを作成
				_commonMenus = CreateCommonMenuItems();

				// The finally block runs on success, on a missing file and on failure alike, so
				// the common menu buttons are rebuilt on every load and the log push is always
				// popped.
				_logger.PrintPop();
			}
		}

		/// <summary>
		/// Builds the dictionary every window takes as its Resources: a background brush from the
		/// configured colour, two label foreground styles and a focus visual.
		/// </summary>
		private ResourceDictionary InitializeResourceDictionary(Configuration config)
		{
			_logger.PrintPush(LogLevel.DEBUG, "Initialize Resource Dictionaries");
			ResourceDictionary ret =  new ResourceDictionary();
			ret.Add("Window_BackgroundColor", new SolidColorBrush(config.BackgroundColor));

			// Defalut label style
			Style labelStyle = new Style(typeof(Control));
			labelStyle.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Colors.White)));
			ret.Add("Label_Style", labelStyle);

			// Alternative label style
			labelStyle = new Style(typeof(Control));
			labelStyle.Setters.Add(new Setter(Control.ForegroundProperty, new SolidColorBrush(Colors.LightGray)));
			ret.Add("Label_AltStyle", labelStyle);

			// Defalult control focus visual
			// see: http://stackoverflow.com/questions/11045584/customizing-the-focus-style-for-a-control
			FrameworkElementFactory rect = new FrameworkElementFactory(typeof(System.Windows.Shapes.Rectangle));
			rect.SetValue(System.Windows.Shapes.Rectangle.StrokeProperty, new SolidColorBrush(Colors.Cyan));
			rect.SetValue(System.Windows.Shapes.Rectangle.StrokeThicknessProperty, 1.0);
			// Dash array values are multiples of StrokeThickness: with thickness 1.0, one pixel is
			// drawn and two are skipped.
			rect.SetValue(System.Windows.Shapes.Rectangle.StrokeDashArrayProperty, new DoubleCollection(new double[] { 1.0, 2.0 }));
			rect.SetValue(System.Windows.Shapes.Rectangle.SnapsToDevicePixelsProperty, true);
			// The template's visual tree is only the dashed rectangle, so the focus cue is a cyan
			// dotted outline.
			ControlTemplate template = new ControlTemplate(typeof(Control));
			template.VisualTree = rect;
			Style style = new Style(typeof(Control));
			style.Setters.Add(new Setter(Control.TemplateProperty, template));
			ret.Add("Control_FocusVisualStyle", style);

			_logger.PrintPop();

			return ret;
		}

		/// <summary>
		/// Only the mail and news controllers receive the configuration node; clock and media
		/// player get null. List order fixes the order of Tick calls and of FindController matches.
		/// </summary>
		private List<IComponentController> InitComponentControllers(XmlNode configNode)
		{
			return new List<IComponentController>()
			{
				// 時計
				new ClockControl() { Parent = this }.Init(null),

				// Windows Media Planer
				new WmpControl() { Parent = this }.Init(null),

				// メールチェッカ
				new MailCheckerControl() { Parent = this }.Init(configNode),

				// ニュースチェッカ
				new NewsControl() { Parent = this}.Init(configNode),
			};
		}

		private void TerminateComponentControllers()
		{
			// 選択したUIの終了処理を実行
			foreach (IComponentController ctrl in _controllers)
			{
				// Every controller is disposed and the list emptied, so later ticks and lookups
				// find nothing until InitComponentControllers runs again.
				ctrl.Dispose();
			}
			_controllers.Clear();
		}

		private void CreateTimer()
		{
			// 各コンポーネントに定期処理を要請する
			if (_timer != null)
			{
				// Stops any earlier timer so that only one ever calls TickTimer.
				_timer.Stop();
				_timer = null;
			}
			_timer = new DispatcherTimer();
			_timer.Interval = new TimeSpan(0, 0, 1);
			_timer.IsEnabled = true;
			_timer.Tick += new EventHandler(TickTimer);
		}

		/// <summary>
		/// タイマイベント ハンドラです
		/// </summary>
		/// <param name="sender">DispatcherTimerオブジェクト</param>
		/// <param name="e">タイマイベント引数</param>
		private void TickTimer(object sender, EventArgs e)
		{
			// One timestamp is read per tick and shared, so all controllers see the same moment.
			DateTime now = DateTime.Now;
			foreach (IComponentController ctrl in _controllers)
			{
				ctrl.Tick(now);
			}
		}

		/// <summary>
		/// リソースの解放
		/// </summary>
		public void Dispose()
		{
			// Saves only when SaveWhenFinish is set; an IOException is shown to the user rather
			// than thrown, and other exceptions propagate. Windows and controllers are left
			// untouched here.
			_logger.PrintPush(LogLevel.DEBUG, "Dispose Application Controler.");

			// アプリケーションの設定を保存する
			if (ApplicationConfig.SaveWhenFinish)
			{
				// 設定ファイルに保存する
				try
				{
					ApplicationConfig.Save(Configuration.ConfigFileFullPath);
				}
				catch (IOException e)
				{
					MessageBox.Show(e.Message, "Save Configuration", MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
			_logger.PrintPop();
		}

		/// <summary>
		/// 設定を再ロードする
		/// </summary>
		public void ReloadConfiguration()
		{
			// すべてのウィンドウを削除して、GUI関連を全部破棄する
			DisposeWindows();

			// 選択したUIの終了処理を実行
			TerminateComponentControllers();

			// 新しい設定を読み込む
			XmlNode configNode = LoadConfiguration();
			// Steps mirror the constructor: configuration, start-menu scan, controllers, then
			// styles, so each rebuilt part reads the new _config.
			_config = new Configuration().Init(configNode);
			LoadStartMenuItems();

			// コンポーネントをリロード
			_controllers = InitComponentControllers(configNode);

			// リソースをリロードする
			_customWindowStyle = InitializeResourceDictionary(_config);

			// 新しいウィンドウを作成して表示
			if (!ShowWindows())
			{
				// ShowWindows returns false when both windows are configured hidden; with nothing
				// to display, the application exits.
				Application.Current.Shutdown();
			}
		}


		#region Windows Operation
		/// <summary>
		/// Exit and Preferences buttons shared by every popup menu; rebuilt on each configuration
		/// load.
		/// </summary>
		private List<Control> _commonMenus;

		private List<Control> CreateCommonMenuItems()
		{
			_logger.PrintPush(LogLevel.DEBUG, "CreateCommonMenuItems.");

			// Create FloatingButtons
			List<Control> ret = new List<Control>();

			// 終了ボタン
			ret.Add(
				new GryphLabelButton()
				{
					LabelFont = new FontFamily("webdings"),
					LabelString = "r",
					Caption = "Exit",
					OnClickEvent = () =>
					{
						Application.Current.Shutdown();
					}
				}
			);

			// 設定ボタン
			ret.Add(
				new GryphLabelButton()
				{
					LabelFont = new FontFamily("webdings"),
					LabelString = "2",
					Caption = "Preferences...",
					OnClickEvent = () =>
					{
						// 設定ウィンドウを作成
						PreferencesWindowControl control = new PreferencesWindowControl();
						// The view model comes from the control's DataContext and receives the
						// configuration object PreferenceProc loads from the same file the
						// controller uses.
						PreferencesWindowViewModel dataContext = (PreferencesWindowViewModel) control.DataContext;
						PreferenceProc preferenceProc = new PreferenceProc() { Logger = this._logger };

						// 設定ファイルを共有させるためにConfigurationInterfaceオブジェクトを紐づける
						dataContext.ConfigurationTarget = preferenceProc.Load(Configuration.ConfigFileFullPath);
						
						// Windowオブジェクトに意匠を設定
						TransparentWindow dlg = new TransparentWindow()
						{
							Title = "Preferences",
							VisibleCloseButton = true,
							VisibleTitleBar = true,
							WindowContent = control,
							Resources = this._customWindowStyle
						};

						// ダイアログを閉じた時の処理
						dataContext.CloseDialogAction = (isOK) =>
							{
								// OK writes the edited settings back to that file and then reloads
								// everything from it; cancel skips straight to closing the dialog.
								if (isOK)
								{
									preferenceProc.Save(dataContext.ConfigurationTarget, Configuration.ConfigFileFullPath);
									MessageBox.Show("設定を保存しました", "Save", MessageBoxButton.OK, MessageBoxImage.Exclamation);
									// The reload also recreates the windows, the controllers and
									// these common menu buttons.
									ReloadConfiguration();
								}
								dlg.Close();
							};

						// ダイアログ表示
						dlg.Show();
						dlg.Focus();
					}
				}
			);
			_logger.PrintPop();

			return ret;
		}

		/// <summary>
		/// 設定に応じて、ウィンドウを表示する
		/// </summary>
		/// <returns>
		///		表示させに成功した場合はtrue.
		///	</returns>
		public bool ShowWindows()
		{
			// 設定を読み込む
			if (!ApplicationConfig.Windows[(int) WindowTypeIndex.SmallWindow].Visibility &&
				!ApplicationConfig.Windows[(int) WindowTypeIndex.LargeWindow].Visibility)
			{
				// If neither window is visible, nothing is created and the caller decides what to
				// do.
				return false;	// 全部非表示なら戻る
			}

			// 時計は単独で使う
			IComponentController clockCtrl = null;
			foreach (IComponentController ctrl in _controllers)
			{
				// The clock controller is matched by exact type, and the last match wins; its
				// control is always the first entry of each window, whatever items are configured.
				if (ctrl.GetType() == typeof(ClockControl))
				{
					clockCtrl = ctrl;
				}
			}


			// 小さいウィンドウの設定
			WindowStartup config = ApplicationConfig.Windows[(int) WindowTypeIndex.SmallWindow];
			if (config.Visibility)
			{
				List<Control> controls = new List<Control>() {
					clockCtrl.GetControl(MenubarItemType.SmallWindow, null)
				};

				// Each configured item node names a controller by its type attribute; nodes whose
				// type matches no ItemTypeKey are skipped silently.
				foreach (XmlNode node in config.Items)
				{
					IComponentController ctrl = FindController(node.Attributes["type"]);
					if (ctrl != null)
					{
						controls.Add(ctrl.GetControl(MenubarItemType.SmallWindow, node));
					}
				}

				// ウィンドウを作成して設定を食わせる
				ApplicationWindowSmall = new MainWindow()
				{
					Topmost = config.TopMost,
					Resources = _customWindowStyle
				}.Init(controls);

				// ウィンドウを描画
				ApplicationWindowSmall.Show();

				// ウィンドウ座標を指定
				System.Drawing.Point p = Scaling.GetScaledPoint(ApplicationWindowSmall, new System.Drawing.Point((int)config.Location.X, (int)config.Location.Y));
				// The window is shown before it is positioned because the scaling factor is only
				// known once it is on screen; the saved location is truncated to whole pixels and
				// converted through Scaling.
				ApplicationWindowSmall.Left = p.X;
				ApplicationWindowSmall.Top = p.Y;
			}

			// 大きいウィンドウを表示
			config = ApplicationConfig.Windows[(int) WindowTypeIndex.LargeWindow];
			// Built the same way as the small window, from the large-window entry of the
			// configuration.
			if (config.Visibility)
			{
				List<Control> controls = new List<Control>() {
					clockCtrl.GetControl(MenubarItemType.LargeWindow, null)
				};

				foreach (XmlNode node in config.Items)
				{
					IComponentController ctrl = FindController(node.Attributes["type"]);
					if (ctrl != null)
					{
						controls.Add(ctrl.GetControl(MenubarItemType.LargeWindow, node));
					}
				}

				// ウィンドウを作成して設定を食わせる
				ApplicationWindowLarge = new LargeWindow()
				{
					Topmost = config.TopMost,
					Resources = _customWindowStyle
				}.Init(controls);

				// ウィンドウを描画
				ApplicationWindowLarge.Show();

				// ウィンドウ座標を指定
				System.Drawing.Point p = Scaling.GetScaledPoint(ApplicationWindowLarge, new System.Drawing.Point((int)config.Location.X, (int)config.Location.Y));
				ApplicationWindowLarge.Left = p.X;
				ApplicationWindowLarge.Top = p.Y;
			}

			// True whenever at least one window was configured visible.
			return true;
		}

		/// <summary>
		/// Linear search over _controllers comparing ItemTypeKey with ordinal, case-sensitive
		/// equality; returns the first match or null.
		/// </summary>
		private IComponentController FindController(string typeId)
		{
			foreach (IComponentController ctrl in _controllers)
			{
				if (typeId == ctrl.ItemTypeKey) {
					return ctrl;
				}
			}
			return null;
		}

		/// <summary>
		/// ウィンドウを削除する
		/// </summary>
		public void DisposeWindows()
		{
			// Small Windowをしまう
			if (ApplicationWindowSmall != null)
			{
				// Close then Dispose, and the field is nulled so that a later call or ShowWindows
				// starts fresh.
				ApplicationWindowSmall.Close();
				ApplicationWindowSmall.Dispose();
				ApplicationWindowSmall = null;
			}

			// Large Windowを閉じる
			if (ApplicationWindowLarge != null)
			{
				ApplicationWindowLarge.Close();
				ApplicationWindowLarge.Dispose();
				ApplicationWindowLarge = null;
			}
		}
		#endregion
		#region User Operation

		/// <summary>
		/// スタートメニューを表示
		/// </summary>
		public void ShowMenu(int x, int y, string extendedMenuLabel, List<Control> extendedMenuItem)
		{
			// Menu content order: common buttons under an empty heading, then optional extended
			// items under their label, then the top level of the start-menu folder as "Programs".
			// Extended items are added only when both label and list are non-null.
			_logger.PrintPush(LogLevel.DEBUG, "ShowMenu");

			// インスタンス生成
			_menuWindow = new MenuWindow();

			// ウィンドウ設定
			_menuWindow.Resources = CustomWindowStyle;

			// メニューをプッシュ
			MenuItemList menuList = new MenuItemList();
			menuList.AddRange(_commonMenus, "");	// 共通メニュー
			if (extendedMenuLabel != null && extendedMenuItem != null)
			{
				menuList.AddRange(extendedMenuItem, extendedMenuLabel);			// 拡張メニュー
			}
			// Starts at depth 1; subfolders become buttons that load the next depth only when
			// clicked.
			menuList.AddRange(FindStartMenuItems(_menuWindow, new DirectoryInfo(_config.StartMenuBasePath), 1), "Programs");	// スタートメニュー
			_menuWindow.PushMenu(menuList);

			// ウィンドウ表示位置を制御
			// 一番上に表示
			_menuWindow.Topmost = true;
			// 保存されている大きさを設定
			if (ApplicationConfig.MenuSize.Width > 0)
			{
				// A positive saved width counts as a saved size; otherwise the window keeps its
				// default size.
				_menuWindow.Width = ApplicationConfig.MenuSize.Width;
				_menuWindow.Height = ApplicationConfig.MenuSize.Height;
			}

			// 表示
			_menuWindow.Show();

			// 指定座標が収まるスクリーンを取得し
			var scr = System.Windows.Forms.Screen.FromPoint(Scaling.GetScaledPoint(_menuWindow, new System.Drawing.Point(x, y), true));

			// そのスクリーンのワーキングエリアに合わせて表示位置を決定
			System.Drawing.Point next =  Scaling.GetScaledPoint(_menuWindow, new System.Drawing.Point(scr.WorkingArea.Right, scr.WorkingArea.Bottom));
			// The menu opens rightward when it fits before the working area's right edge,
			// otherwise it is flipped to the left. Example: edge 1920, x = 1800, width 300 gives
			// 120 < 300, so Left = 1500.
			_menuWindow.Left = (next.X - x) >= _menuWindow.Width ? x : x - _menuWindow.Width;
			// Same rule vertically: below the point when it fits above the working area's bottom,
			// otherwise above it.
			_menuWindow.Top = (next.Y - y) >= _menuWindow.Height ? y : y - _menuWindow.Height;

			// フォーカスをウィンドウに設定
			_menuWindow.menuList.Focus();

			// Pops the push made at the start of this method.
			_logger.PrintPop();
		}

		/// <summary>
		/// スタートメニューを表示
		/// </summary>
		/// <param name="x">表示 X位置</param>
		/// <param name="y">表示 Y位置</param>
		/// <param name="clickedItem">クリックしたメニューアイテム</param>
		public void ShowMenu(int x, int y, IMenuBarItem clickedItem)
		{
			// インスタンス生成
			_menuWindow = new MenuWindow();
			
			// ウィンドウ設定
			_menuWindow.Resources = CustomWindowStyle;
			
			// メニューをプッシュ
			MenuItemList menuList = new MenuItemList();
			menuList.AddRange(_commonMenus, "");	// 共通メニュー
			// Unlike the other overload, the middle section comes from the clicked item's menu
			// items and caption, and is skipped when the item or its list is null; nothing is
			// logged.
			if (clickedItem != null && clickedItem.GetMenuItems() != null)
			{
				menuList.AddRange(clickedItem.GetMenuItems(), clickedItem.GetMenuCaption());			// クリックしたアイテムのメニュー
			}
			menuList.AddRange(FindStartMenuItems(_menuWindow, new DirectoryInfo(_config.StartMenuBasePath), 1), "Programs");// スタートメニュー
			_menuWindow.PushMenu(menuList);

			// ウィンドウ表示位置を制御
			// 一番上に表示
			_menuWindow.Topmost = true;
			// 保存されている大きさを設定
			if (ApplicationConfig.MenuSize.Width > 0)
			{
				_menuWindow.Width = ApplicationConfig.MenuSize.Width;
				_menuWindow.Height = ApplicationConfig.MenuSize.Height;
			}
			// 表示（表示してから画面の拡大率が分かる）
			_menuWindow.Show();

			// 指定座標が収まるスクリーンを取得し
			var scr = System.Windows.Forms.Screen.FromPoint(Scaling.GetScaledPoint(_menuWindow, new System.Drawing.Point(x, y), true));

			// そのスクリーンのワーキングエリアに合わせて表示位置を決定
			System.Drawing.Point next = Scaling.GetScaledPoint(_menuWindow, new System.Drawing.Point(scr.WorkingArea.Right, scr.WorkingArea.Bottom));
			// Same flipping rule as the other overload, with an example of edge 1920, x = 1800 and
			// width 300 placing Left at 1500.
			_menuWindow.Left = (next.X - x) >= _menuWindow.Width ? x : x - _menuWindow.Width;
			_menuWindow.Top = (next.Y - y) >= _menuWindow.Height ? y : y - _menuWindow.Height;

			// フォーカスをウィンドウに設定
			_menuWindow.menuList.Focus();
		}

		/// <summary>
		/// 表示中のメニューアイテムを指定したアイテムに変更します。
		/// </summary>
		/// <param name="itemList">設定するメニューアイテム</param>
		public void UpdateMenu(MenuItemList itemList)
		{
			// Does nothing when no menu is open; otherwise pushes a new page onto it.
			if (_menuWindow == null) return;
			_menuWindow.PushMenu(itemList);
		}

		/// <summary>
		/// メニューを閉じます。
		/// </summary>
		public void CloseMenu()
		{
			// Only a visible menu is closed and forgotten; a hidden one stays referenced.
			if (_menuWindow != null && _menuWindow.IsVisible)
			{
				_menuWindow.Close();
				_menuWindow = null;
			}
		}

		/// <summary>
		/// Starts a background walk of the start-menu folder that fills a cache of captions and
		/// icons keyed by full path.
		/// </summary>
		private void LoadStartMenuItems()
		{
			// Cleared first so that menus built during the new scan do not use entries from the
			// previous configuration; until the walk finishes, FindStartMenuItems reads each file
			// directly.
			_startMenuItems = null;

			Thread th = new Thread(new ParameterizedThreadStart((o) =>
			{
				Dictionary<string, MenuItemSource> itemList = new Dictionary<string, MenuItemSource>();
				var target = new DirectoryInfo(o.ToString());
				LoadStartMenuItems(itemList, target, 1);
				// The dictionary is filled privately and published in one assignment, so
				// _startMenuItems is either null or the finished walk.
				_startMenuItems = itemList;
			}));
			// Apartment state has to be set before Start; the base path is passed as the thread
			// argument and read back through o.ToString().
			th.SetApartmentState(ApartmentState.STA);
			th.Start(_config.StartMenuBasePath);
		}

		/// <summary>
		/// Recurses into subfolders while level is below StartMenuMaxLevel, then adds this folder's
		/// files. Example: with a maximum of 3, folders at depths 1 and 2 are descended and depth 3
		/// lists files only. An error while listing skips the rest of that listing.
		/// </summary>
		private void LoadStartMenuItems(Dictionary<string, MenuItemSource> itemList, DirectoryInfo dir, int level)
		{
			// サブディレクトリは再帰する
			if (level < ApplicationConfig.StartMenuMaxLevel)
			{
				try
				{
					foreach (DirectoryInfo d in dir.GetDirectories())
					{
						LoadStartMenuItems(itemList, d, level + 1);
					}
				}
				catch (Exception) { }// デバイスの準備ができていないとか来ることがあるので無視
			}

			// このディレクトリのアイテムを一覧に追加
			try
			{
				// Files are added at every depth, including the deepest one.
				foreach (FileInfo f in dir.GetFiles())
				{
					MenuItemSource s = new MenuItemSource(f);
					itemList.Add(f.FullName, s);
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// スタートメニューを検索し、スタートメニューの項目を生成
		/// </summary>
		/// <param name="dir">検索するディレクトリ</param>
		/// <param name="level">現在の検索レベル</param>
		/// <returns>スタートメニューの検索結果</returns>
		private List<Control> FindStartMenuItems(MenuWindow targetWindow, DirectoryInfo dir, int level)
		{
			// Builds one menu page: folder buttons first, only below the maximum depth, then file
			// buttons; listing errors end that part silently.
			List<Control> ret = new List<Control>();

			// このディレクトリのサブディレクトリを一覧に追加
			if (level < ApplicationConfig.StartMenuMaxLevel)
			{
				try
				{
					foreach (DirectoryInfo d in dir.GetDirectories())
					{
						MenuItemButton btn = new MenuItemButton();

						// アイコンとキャプションを設定
						SetMenuItemLabel(btn, d);

						// 押されたときの動作を設定
						btn.OnClickEvent = () =>
						{
							// Clicking a folder builds its page on demand, one level deeper and
							// headed by the folder name, and pushes it onto the same menu window.
							var nextDir = new DirectoryInfo(btn.TargetPath);

							// 配下のディレクトリを列挙してリストに登録する
							var nextMenuList = new MenuItemList();
							nextMenuList.AddRange(FindStartMenuItems(targetWindow, nextDir, level + 1), nextDir.Name);

							// メニューを更新
							targetWindow.PushMenu(nextMenuList);
						};
						ret.Add(btn);
					}
				}
				catch (Exception) { }// デバイスの準備ができていないとか来ることがあるので無視
			}

			// このディレクトリのアイテムを一覧に追加
			try
			{
				foreach (FileInfo f in dir.GetFiles())
				{
					MenuItemButton btn = new MenuItemButton();

					// 事前キャッシュが取得出来ていればそれを使い、ダメなら取得する
					if (_startMenuItems != null && _startMenuItems.ContainsKey(f.FullName))
					{
						// A cache hit reuses the precomputed caption and icon instead of
						// extracting the icon again.
						SetMenuItemLabel(btn, _startMenuItems[f.FullName]);
					}
					else
					{
						// アイコンとキャプションを設定
						SetMenuItemLabel(btn, f);
					}

					// メニュー項目クリック時はそのエントリを起動する
					btn.OnClickEvent = () =>
					{
						try
						{
							// A launch failure is shown in a message box titled with the item's
							// caption instead of propagating.
							System.Diagnostics.Process.Start(btn.TargetPath);
						}
						catch (Exception e)
						{
							MessageBox.Show(e.Message, btn.Caption, MessageBoxButton.OK, MessageBoxImage.Hand);
						}
					};
					ret.Add(btn);
				}
			}
			catch (Exception) { }

			// リストを返す
			return ret;
		}

		private static Label CreateGroupLabel(string caption)
		{
			return new Label()
			{
				Content = caption,
				FontWeight = FontWeights.Bold,
				Foreground = new SolidColorBrush(Colors.White)
			};
		}

		/// <summary>
		/// メニュー項目を作成
		/// </summary>
		/// <param name="target">設定するメニュー項目</param>
		/// <param name="targetFile">起動対象</param>
		private static void SetMenuItemLabel(MenuItemButton target, FileSystemInfo targetFile)
		{	
			// Folders keep their full name as caption; files ending in ".lnk" (case-sensitive)
			// lose only the last such suffix, e.g. "Notepad.lnk" becomes "Notepad".
			target.TargetPath = targetFile.FullName;

			// XXX.lnkの場合は拡張子を除いて名前を設定
			if (targetFile is FileInfo && targetFile.Name.EndsWith(".lnk"))
			{
				target.Caption = targetFile.Name.Substring(0, targetFile.Name.LastIndexOf(".lnk"));
			}
			else
			{
				target.Caption = targetFile.Name;
			}

			// アイコンを設定
			var ret = IconExtractor.GetImageSourceFromFile(targetFile.FullName);
			if (ret != null)
			{
				target.IconImage = ret;
			}

			return;
		}

		/// <summary>
		/// スタートメニュー項目から起動用メニュー項目を生成
		/// </summary>
		/// <param name="target">起動用メニュー項目</param>
		/// <param name="source">スタートメニュー項目</param>
		private static void SetMenuItemLabel(MenuItemButton target, MenuItemSource source)
		{
			// Copies the cached values as they are, including a null icon.
			target.TargetPath = source.FullPath;
			target.Caption = source.Caption;
			target.IconImage = source.IconImageSource;
			return;
		}
		#endregion
	}
}
