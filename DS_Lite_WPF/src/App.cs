using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using Utility;

namespace DS_Lite_WPF;

public class App : Application
{
	private const int SW_MAXIMIZE = 3;

	private const int SW_SHOWNORMAL = 1;

	private static Mutex singleInstanceMutex = new Mutex(initiallyOwned: true, "Easy Signage");

	private COPYDATASTRUCT m_CDS;

	[DllImport("user32.dll")]
	private static extern bool ShowWindow(IntPtr hWnd, int cmdShow);

	private void Application_Startup(object sender, StartupEventArgs e)
	{
		// Only the first copy gets the mutex, so a zero timeout makes every later copy skip the
		// window and go straight to signalling the running one.
		if (singleInstanceMutex.WaitOne(TimeSpan.Zero, exitContext: true))
		{
			new MainWindow
			{
				WindowState = WindowState.Normal
			}.Show();
			return;
		}
		try
		{
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
			int processHandle = WindowCommunicationUtility.GetProcessHandle(fileNameWithoutExtension);
			if (processHandle != 0)
			{
				m_CDS.dwData = IntPtr.Zero;
				m_CDS.lpData = "normal";
				// The extra byte counts the string's terminating null.
				m_CDS.cbData = "normal".Length + 1;
				// WM_COPYDATA asks the running copy to restore its window with the
				// text "normal".
				WindowCommunicationUtility.SendMessage(processHandle, WindowCommunicationUtility.WM_COPYDATA, 0, ref m_CDS);
			}
			// Only the first process that has a main window is brought forward, and this copy then
			// shuts down, also when the running copy has no window to show.
			foreach (Process item in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Where((Process p) => p.MainWindowHandle != IntPtr.Zero))
			{
				ShowWindow(item.MainWindowHandle, SW_SHOWNORMAL);
				break;
			}
			Current.Shutdown();
		}
		catch (Exception)
		{
			// If signalling fails, this copy still closes.
			Current.Shutdown();
		}
	}

	[DebuggerNonUserCode]
	public void InitializeComponent()
	{
		base.Startup += Application_Startup;
	}

	[STAThread]
	[DebuggerNonUserCode]
	public static void Main()
	{
		App app = new App();
		app.InitializeComponent();
		app.Run();
	}
}
