/*
 * Decides at startup whether to run a one-off USB setup or open the main window. Arguments
 * starting with '-' are read as flags. With a setup flag, Setup launches a helper executable from
 * the assembly's folder with elevation, waits for it, turns its exit code into a message, and the
 * app then shuts down without showing a window. Otherwise the normal main window is created and
 * shown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Diagnostics;


namespace QuaraTor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
		protected override void OnStartup(StartupEventArgs e)
		{
			if (e.Args != null)
			{
				// The silent flag has an effect only alongside the setup flag; on its own the app
				// starts normally.
				bool runSetup = false;
				bool runSilent = false;
				for (int i = 0; i < e.Args.Length; i++)
				{
					string arg = e.Args[i];
					if (!string.IsNullOrWhiteSpace(arg) && arg[0] == '-')
					{
						// Anything from the first colon on is dropped and the name is lower-cased,
						// so "-Setup:abc" yields "setup".
						int index = arg.IndexOf(':');
						string parameter;
						if (index >= 0)
						{
							parameter = arg.Substring(1, index - 1);
						}
						else
						{
							parameter = arg.Substring(1, (arg.Length - 1));
						}
						parameter = parameter.ToLower();
						if (parameter == "setup")
						{
							runSetup = true;
						}
						else if (parameter == "silent")
						{
							runSilent = true;
						}
					}
				}
				if (runSetup)
				{
					Setup(runSilent, true);
					// Returning right after Shutdown skips base.OnStartup and the creation of the
					// main window.
					this.Shutdown();
					return;
				}
			}
			base.OnStartup(e);
			MainWindow window = new MainWindow();
			Application.Current.MainWindow = window;
			Application.Current.MainWindow.Show();
		}

		public void Setup(bool silent, bool runFromCommandLine)
		{
			// Build a string that will be shown to the user
			string message = string.Empty;
			if (!runFromCommandLine)
			{
				message = "Before continuing, please make sure that USB communication in the Nor150 is active and has the fixed IP address: 10.150.150.1, and that the USB cable between the Nor150 and the PC is plugged in.";
				MessageBox.Show(message, "NorConnect", MessageBoxButton.OK, MessageBoxImage.Information);
			}
			// Warning is the default; only exit codes 0 and 1 switch the icon to Information.
			MessageBoxImage image = MessageBoxImage.Warning;
			// Build path to the USB setup program
			string exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Valdevel.Utility.exe");
			// Check if the USB setup program exists
			if (File.Exists(exePath))
			{
				try
				{
					// Launch and wait for the USB setup program to return
					using (Process process = new Process())
					{
						ProcessStartInfo startInfo = new ProcessStartInfo();
						startInfo.FileName = exePath;
						startInfo.Arguments = "usb";
						startInfo.WindowStyle = ProcessWindowStyle.Hidden;
						// Shell execute must be on for the "runas" verb to request elevation.
						startInfo.UseShellExecute = true;
						startInfo.Verb = "runas";
						process.StartInfo = startInfo;
						process.Start();
						// This blocks the calling thread until the helper exits, so ExitCode is
						// only read once it is set.
						process.WaitForExit();
						int exitCode = process.ExitCode;
						if (exitCode == 0)
						{
							message = "USB was already initialized.";
							image = MessageBoxImage.Information;
						}
						else if (exitCode == 1)
						{
							message = "USB setup completed successfully.";
							image = MessageBoxImage.Information;
						}
						else if (exitCode == -1)
						{
							message = "USB setup failed. Communication to the Nor150 may not work.\nYou need administrator rights to run the USB setup program.";
						}
						else
						{
							message = "USB setup failed. Communication to the Nor150 may not work.\nPlease make sure that USB communication in the Nor150 is active and has the fixed IP address: 10.150.150.1, and that the USB cable between the Nor150 and the PC is plugged in.";
						}
					}
				}
				catch (Exception ex)
				{
					// Failures to start the process, including a refused elevation request, end up
					// here rather than in the exit-code checks.
					message = string.Format("USB setup failed.\nMessage: {0}", ex.Message);
				}
			}
			else
			{
				message = "Unable to find the USB setup program.\nCommunication to the Nor150 may not work.";
			}
			// The silent flag hides only this result box, not the earlier notice, which depends on
			// runFromCommandLine.
			if (!string.IsNullOrEmpty(message) && !silent)
			{
				MessageBox.Show(message, "NorConnect", MessageBoxButton.OK, image);
			}
		}
	}
}
