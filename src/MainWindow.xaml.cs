/*
 * Clears or moves a set of per-user cache and profile folders, plus loose files, found under the
 * USERPROFILE directory. The constructor resolves each folder path once into a field, shows it in
 * a label with a matching tooltip, and collects the profile's top-level "fcc*" files into
 * listLogFiles and the list box. Those fields are then the shared state that the browse, clear and
 * move handlers read. Clear and Move each refuse to start while certain processes run and end
 * others first. They then act only on folders whose check box is ticked and which exist: Clear
 * deletes them, while Move relocates them into a new dated folder under a location the user picks.
 */
using Clear_TC_Data.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using FileSystem = Microsoft.VisualBasic.FileIO.FileSystem;

namespace Clear_TC_Data
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Paths are set once in the constructor and never change afterwards. strTCLockPath stays
        /// null when no lock folder is found; every later use tolerates that, because
        /// Directory.Exists(null) returns false and OpenDirectoryLocation returns early on null.
        /// </summary>
        string strFCCPath = null; 
        string strTCPath = null;
        string strSiemensPath = null;
        string strAppDataSiemensPath = null;
        string strAppDataTCPath = null;
        string strTCLockPath = null;
        string strUserProfile = null;


        /// <summary>
        /// Full paths of the "fcc*" files at the top level of the profile. Clear replaces this list
        /// with a fresh scan, while Move uses whatever it currently holds and skips entries that no
        /// longer exist.
        /// </summary>
        List<string> listLogFiles = new List<string>();
        /// <summary>
        /// A single dialog lives as long as the window, so its SelectedPath carries over from one
        /// Move to the next.
        /// </summary>
        System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
        public MainWindow()
        {
            InitializeComponent();
            // All six boxes start ticked, so by default Clear and Move act on every folder.
            chkFCC.IsChecked = true;
            chkSiemens.IsChecked = true;
            chkTC.IsChecked = true;
            chkAppDataSiemens.IsChecked = true;
            chkAppDataTc.IsChecked = true;
            chkTCLock.IsChecked = true;

            // Each path below is this value with a backslash and a fixed suffix; for example,
            // C:\Users\name becomes C:\Users\name\FCCCache.
            strUserProfile = Environment.GetEnvironmentVariable("USERPROFILE");
            
            // Sets the default ShowDuration to Int32.MaxValue milliseconds for every
            // DependencyObject, so a tooltip stays open as long as the pointer rests on it instead
            // of closing after the default timeout.
            ToolTipService.ShowDurationProperty.OverrideMetadata(typeof(DependencyObject), new FrameworkPropertyMetadata(Int32.MaxValue));
            ToolTip tipFCC = new ToolTip();
            // The chained assignment stores the same string in the field and in the label, and the
            // tooltip then copies the label's content.
            lblFCC.Content = strFCCPath = strUserProfile + "\\FCCCache";
     
            tipFCC.Content = lblFCC.Content;
            tipFCC.Foreground = System.Windows.Media.Brushes.Blue;
            lblFCC.ToolTip = tipFCC;

            ToolTip tipTC = new ToolTip();
            lblTC.Content = strTCPath = strUserProfile + "\\Teamcenter";

            tipTC.Content = lblTC.Content;
            tipTC.Foreground = System.Windows.Media.Brushes.Blue;
            lblTC.ToolTip = tipTC;


            ToolTip tipSiemens = new ToolTip();
            lblSiemens.Content = strSiemensPath = strUserProfile + "\\Siemens";

            tipSiemens.Content = lblSiemens.Content;
            tipSiemens.Foreground = System.Windows.Media.Brushes.Blue;
            lblSiemens.ToolTip = tipSiemens;



            ToolTip tipAppDataSiemens = new ToolTip();
            lblAppDataSiemens.Content = strAppDataSiemensPath = strUserProfile + "\\AppData\\Local\\Siemens";

            tipAppDataSiemens.Content = lblAppDataSiemens.Content;
            tipAppDataSiemens.Foreground = System.Windows.Media.Brushes.Blue;
            lblAppDataSiemens.ToolTip = tipAppDataSiemens;


            ToolTip tipAppDataTc = new ToolTip();
            lblAppDataTC.Content = strAppDataTCPath = strUserProfile+ "\\AppData\\Roaming\\Teamcenter";

            // This tooltip takes the field rather than the label's content, but both hold the same
            // string.
            tipAppDataTc.Content = strAppDataTCPath;
            tipAppDataTc.Foreground = System.Windows.Media.Brushes.Blue;
            lblAppDataTC.ToolTip = tipAppDataTc;


            // Only the top level of the profile is searched for folders whose names contain
            // "_lock_". When several match, only the first returned is used; when none match, the
            // label keeps its XAML content and strTCLockPath stays null.
            string[] lockFile = Directory.GetDirectories(strUserProfile, "*_lock_*", SearchOption.TopDirectoryOnly);
            if(lockFile.Length!= 0)
            {
                ToolTip tipTCLock = new ToolTip();
                lblTCLock.Content = strTCLockPath = lockFile[0];

                tipTCLock.Content = strTCLockPath;
                tipTCLock.Foreground = System.Windows.Media.Brushes.Blue;
                lblTCLock.ToolTip = tipTCLock;
            }

            // GetFiles returns files only, so a folder whose name starts with "fcc" is not listed
            // here.
            listLogFiles = Directory.GetFiles(strUserProfile, "fcc*", SearchOption.TopDirectoryOnly).ToList();
            foreach(var strItem in listLogFiles)
            {
                listLogs.Items.Add(strItem);
            }

        }
        /// <summary>
        /// A directory cannot be run as a program, so this relies on the start going through the
        /// shell, which opens the folder in a maximized window. A null or empty path returns
        /// silently, which is the case for a missing lock folder; a path that does not exist shows
        /// a message instead.
        /// </summary>
        public void OpenDirectoryLocation(string strDirectoryPath)
        {
            if (string.IsNullOrEmpty(strDirectoryPath))
            {
                return;
            }

            if (!Directory.Exists(strDirectoryPath))
            {
                MessageBox.Show("The Directory could not be located. Make sure it exists.", "Missing Directory", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Process explorerProcess = new Process();
            explorerProcess.StartInfo = new ProcessStartInfo { WindowStyle = ProcessWindowStyle.Maximized, FileName = strDirectoryPath };
            explorerProcess.Start();
        }
        /// <summary>
        /// One handler serves all six browse buttons. The sender is compared with each named button
        /// to choose the path, and a sender that matches none of them does nothing.
        /// </summary>
        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            if (button.Equals(btnBrowseFCC))
            {
                OpenDirectoryLocation(strFCCPath);
            }
            else if(button.Equals(btnBrowseSiemens))
            {
                OpenDirectoryLocation(strSiemensPath);
            }
            else if (button.Equals(btnBrowseTC))
            {
                OpenDirectoryLocation(strTCPath);
            }
            else if (button.Equals(btnBrowseAppDataSiemens))
            {
                OpenDirectoryLocation(strAppDataSiemensPath);
            }
            else if (button.Equals(btnBrowseAppDataTC))
            {
                OpenDirectoryLocation(strAppDataTCPath);
            }
            else if (button.Equals(btnBrowseTCLock))
            {
                OpenDirectoryLocation(strTCLockPath);
            }
        }

        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("For any errors or issues, please contact Alex (Alex Morgan, CAD Admin)", "Help", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The message appears only when none of the six folders exists, with a null lock path
        /// counting as missing. Log files are not considered, and the window stays open either way.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if(!Directory.Exists(strFCCPath) && !Directory.Exists(strTCPath) && !Directory.Exists(strSiemensPath) && !Directory.Exists(strAppDataTCPath) && !Directory.Exists(strAppDataSiemensPath) && !Directory.Exists(strTCLockPath))
            {
                System.Windows.MessageBox.Show("It seems like the TC data on this system is already cleared.\nNo action is required.", "TC Data does not exist.", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                
            }
        }

        /// <summary>
        /// The fixed install path is tried first; otherwise the bare name "portal.bat" is left for
        /// the system to resolve. A failure of either start ends in the same guidance message.
        /// </summary>
        private void BtnStartTC_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists("C:\\Siemens\\TC12\\portal\\portal.bat"))
                {
                    Process.Start("C:\\Siemens\\TC12\\portal\\portal.bat");
                }
                else
                {
                    Process.Start("portal.bat");
                }
            }
            catch (Exception)
            {
                MessageBox.Show("You can launch TC from here only if you have added the batch file 'portal.bat' in Environment variables. The file can be found in TC installation directory. Eg. 'C:\\Siemens\\TC12\\portal\\portal.bat'\n\nThis variable can be viewed and edited in:\n1. Right click 'This PC'\n2. Properties.\n3. Advance System Settings\n4. Advance tab\n5. Environment Variable\n6. System Variables\n7. Edit path variable\n8. Add new entry. Entries are separated by;", "Failed to invoke Teamcenter", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// The popup is closed by the hyperlink and button handlers, not by MouseLeave, whose
        /// handler is empty.
        /// </summary>
        private void imgInfo_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            infotooltip.IsOpen = true;
        }

        private void imgInfo_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            infotooltip.IsOpen = false;
        }

        /// <summary>
        /// All three navigate handlers close the popup and open the link's absolute URI through the
        /// shell. Setting Handled stops the hyperlink from also navigating by itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            infotooltip.IsOpen = false;
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate_1(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            infotooltip.IsOpen = false;
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

        private void Hyperlink_RequestNavigate1(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            infotooltip.IsOpen = false;
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            infotooltip.IsOpen = false;

        }
        /// <summary>
        /// Runs in this order: blocking checks, ending processes, deleting ticked folders, deleting
        /// log files, then reporting success.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // These checks run before the wait cursor is set and before any process is ended,
                // so an early return leaves everything unchanged. Only the first running match is
                // reported.
                if (Process.GetProcessesByName("Teamcenter").Length != 0)
                {
                    System.Windows.MessageBox.Show("Please close the running instance of Teamcenter before proceeding.", "Teamcenter Running", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                else if (Process.GetProcessesByName("edge").Length != 0)
                {
                    System.Windows.MessageBox.Show("Please close the running instance of Solid Edge before proceeding.", "SOLID EDGE Running", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // The finally block restores the arrow cursor on every exit path, including the
                // rethrow.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                
                KillProcesses();


                // Only the first subfolder of the FCC folder is cleaned file by file, with
                // attributes reset to Normal so read-only files can be deleted. An error inside
                // one subfolder is swallowed so the rest continue; the recursive delete of the
                // whole FCC folder afterwards still throws if anything remains that cannot be
                // removed.
                if (chkFCC.IsChecked.Value && Directory.Exists(strFCCPath) && Directory.GetDirectories(strFCCPath).Length != 0)
                {
                    // Example: with FCCCache\A\B1 and FCCCache\A\B2 on disk, the inner call
                    // returns A and fileList becomes B1 and B2.
                    var fileList = Directory.GetDirectories(Directory.GetDirectories(strFCCPath)[0]);
                    foreach (var item in fileList)
                    {
                        try
                        {
                            var files = Directory.GetFiles(item);
                            foreach (var file in files)
                            {
                                File.SetAttributes(file, FileAttributes.Normal);
                                File.Delete(file);
                            }
                            Directory.Delete(item, true);
                        }
                        catch (Exception)
                        {

                        }

                    }
                    // An exception here skips every later folder and the log-file step and goes to
                    // the catch block below.
                    Directory.Delete(strFCCPath, true);
                }

                // Each remaining folder is handled on its own: if it is ticked and exists, it is
                // deleted recursively. A failure stops the sequence, so later folders are left in
                // place.
                if (chkSiemens.IsChecked.Value && Directory.Exists(strSiemensPath))
                {
                    Directory.Delete(strSiemensPath, true);
                }

                if (chkTC.IsChecked.Value && Directory.Exists(strTCPath))
                {
                    Directory.Delete(strTCPath, true);
                }

                if (chkAppDataSiemens.IsChecked.Value && Directory.Exists(strAppDataSiemensPath))
                {
                    Directory.Delete(strAppDataSiemensPath, true);
                }

                if (chkAppDataTc.IsChecked.Value && Directory.Exists(strAppDataTCPath))
                {
                    Directory.Delete(strAppDataTCPath, true);
                }

                if (chkTCLock.IsChecked.Value && Directory.Exists(strTCLockPath))
                {
                    Directory.Delete(strTCLockPath, true);
                }

                listLogFiles.Clear();
                // The rescan also picks up log files created after the window opened.
                listLogFiles = Directory.GetFiles(strUserProfile, "fcc*", SearchOption.TopDirectoryOnly).ToList();
                foreach(var item in listLogFiles)
                {
                    File.Delete(item);
                }

                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;


                // Success is judged by the label contents, which equal the constructor's paths,
                // and only three folders are checked. For example, if chkSiemens was unticked and
                // that folder still exists, no message appears and the list box keeps its items.
                if (!Directory.Exists(lblFCC.Content.ToString()) && !Directory.Exists(lblSiemens.Content.ToString()) && !Directory.Exists(lblTC.Content.ToString()))
                {
                    listLogs.Items.Clear();
                    System.Windows.MessageBox.Show("Successfully deleted all the cached data for Teamcenter.\nYou can launch the application now.", "Success..", MessageBoxButton.OK, MessageBoxImage.Information);
                }

            }
            catch (Exception ex)
            {
                // After the message is shown, the exception is rethrown and propagates out of the
                // click handler.
                System.Windows.MessageBox.Show(ex.Message, "Exception");
                throw;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }

        /// <summary>
        /// Goes through every running process and matches names with exact, case-sensitive
        /// comparison against the listed names. Errors while reading or ending one process are
        /// ignored, so the loop continues.
        /// </summary>
        private void KillProcesses()
        {
            foreach (var item in Process.GetProcesses())
            {
                try
                {
                    if (item.ProcessName.Equals("iexplore") || item.ProcessName.Equals("java") || item.ProcessName.Equals("javaw"))
                    {
                        KillProcessAndChildrens(item.Id);
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Ends a process tree depth first through a WMI query on the parent process ID. Example:
        /// if pid 10 has child 20, and 20 has child 30, the order of ending is 30, then 20, then
        /// 10.
        /// </summary>
        private static void KillProcessAndChildrens(int pid)
        {
            ManagementObjectSearcher processSearcher = new ManagementObjectSearcher
              ("Select * From Win32_Process Where ParentProcessID=" + pid.ToString());
            ManagementObjectCollection processCollection = processSearcher.Get();

            // We must kill child processes first!
            if (processCollection != null)
            {
                foreach (ManagementObject mo in processCollection)
                {
                    KillProcessAndChildrens(Convert.ToInt32(mo["ProcessID"]));
                }
                processCollection.Dispose();
            }
            processSearcher.Dispose();

            try
            {
                // GetProcessById throws ArgumentException when no process has the given ID, and
                // that case is treated as already ended. Other exceptions, such as a refused Kill,
                // propagate to the catch in KillProcesses.
                var proc = Process.GetProcessById(pid);
                if (!proc.HasExited)
                {
                    proc.Kill();
                }
            }
            catch (ArgumentException)
            {
                // Process already exited.
            }
        }
        /// <summary>
        /// Moves the ticked folders and the listed log files into a new folder under a location the
        /// user picks.
        /// </summary>
        private void BtnMove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike Clear, the wait cursor is set before the check. The finally block
                // restores the arrow cursor even on the early returns.
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // Only this one process name blocks a move.
                if (Process.GetProcessesByName("Teamcenter").Length != 0)
                {
                    System.Windows.MessageBox.Show("Please close the running instance of Teamcenter before proceeding.", "Teamcenter Running", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }


                // A cancelled dialog leaves SelectedPath unchanged from the previous selection, so
                // only an OK ends the java processes and moves the data.
                if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                // A process that cannot be killed, or has already exited, is skipped.
                foreach (var process in Process.GetProcessesByName("java"))
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception)
                    {

                    }
                }
                foreach (var process in Process.GetProcessesByName("javaw"))
                {
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception)
                    {

                    }
                }
                // When SelectedPath is empty or whitespace, nothing is moved and no message is
                // shown.
                if (!string.IsNullOrWhiteSpace(folderBrowserDialog.SelectedPath))
                {
                    string strBaseTarget = folderBrowserDialog.SelectedPath;

                    // The folder name comes from the culture-dependent short date, with '/'
                    // replaced because it is not valid in a file name. A later run on the same day
                    // gets the time added, so nothing it moves collides with an earlier run's data.
                    strBaseTarget = strBaseTarget + "\\TCData_" +
                        DateTime.Now.ToShortDateString().Replace('/', '_');
                    // Example: the base folder is SelectedPath\TCData_<date>; on a later run that
                    // day it becomes SelectedPath\TCData_<date>_143005. If even the time-stamped
                    // folder exists, it is reused.
                    if (Directory.Exists(strBaseTarget))
                    {
                        strBaseTarget = strBaseTarget + DateTime.Now.ToString("_HHmmss");
                    }
                    // strGroupTarget keeps the run folder, while strBaseTarget is reused as each
                    // item's destination.
                    string strGroupTarget = strBaseTarget;
                    if (!Directory.Exists(strBaseTarget))
                    {
                        Directory.CreateDirectory(strBaseTarget);
                    }

                    // CreateDirectory throws rather than returning on failure, so this check is a
                    // second guard.
                    if (!Directory.Exists(strBaseTarget))
                    {
                        System.Windows.MessageBox.Show("Failed to create move directory..cannot proceed. Check with CAD Admin", "Failed to move..", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                    // Walks the same first-subfolder layout as Clear, but only resets attributes,
                    // ignoring errors. The whole FCC folder is then moved under the run folder,
                    // keeping its name.
                    if (chkFCC.IsChecked.Value && Directory.Exists(strFCCPath) && Directory.GetDirectories(strFCCPath).Length != 0)
                    {

                        var fileList = Directory.GetDirectories(Directory.GetDirectories(strFCCPath)[0]);
                        foreach (var item in fileList)
                        {
                            try
                            {
                                var files = Directory.GetFiles(item);
                                foreach (var file in files)
                                {
                                    File.SetAttributes(file, FileAttributes.Normal);
                                }

                            }
                            catch (Exception)
                            {

                            }

                        }
                        strBaseTarget = strBaseTarget + "\\" + Path.GetFileName(strFCCPath);
                        // FileSystem.MoveDirectory can also move to a different drive, which
                        // Directory.Move cannot.
                        FileSystem.MoveDirectory(strFCCPath, strBaseTarget);
                    }

                    if (chkSiemens.IsChecked.Value && Directory.Exists(strSiemensPath))
                    {
                        strBaseTarget = strGroupTarget + "\\" + Path.GetFileName(strSiemensPath);
                        FileSystem.MoveDirectory(strSiemensPath, strBaseTarget);
                    }

                    if (chkTC.IsChecked.Value && Directory.Exists(strTCPath))
                    {
                        strBaseTarget = strGroupTarget + "\\" + Path.GetFileName(strTCPath);
                        FileSystem.MoveDirectory(strTCPath, strBaseTarget);
                    }

                    if (chkAppDataSiemens.IsChecked.Value && Directory.Exists(strAppDataSiemensPath))
                    {
                        // The "AppData_" prefix is needed because these two folders' last segments
                        // equal those of strSiemensPath and strTCPath; without it, the
                        // destinations would collide.
                        strBaseTarget = strGroupTarget + "\\AppData_" + Path.GetFileName(strAppDataSiemensPath);
                        FileSystem.MoveDirectory(strAppDataSiemensPath, strBaseTarget);
                    }

                    if (chkAppDataTc.IsChecked.Value && Directory.Exists(strAppDataTCPath))
                    {
                        strBaseTarget = strGroupTarget + "\\AppData_" + Path.GetFileName(strAppDataTCPath);
                        FileSystem.MoveDirectory(strAppDataTCPath, strBaseTarget);
                    }

                    if (chkTCLock.IsChecked.Value && Directory.Exists(strTCLockPath))
                    {
                        strBaseTarget = strGroupTarget + "\\" + Path.GetFileName(strTCLockPath);
                        FileSystem.MoveDirectory(strTCLockPath, strBaseTarget);
                    }

                    // The list can still hold log files that a Clear or an earlier Move removed.
                    foreach (var item in listLogFiles.Where(File.Exists))
                    {
                        // Example: C:\Users\name\fcc.log is moved to <run folder>\fcc.log.
                        // File.Move throws if a file with that name is already there.
                        File.Move(item, strGroupTarget + "\\" + Path.GetFileName(item));
                    }
                    // listLogFiles and the list box are not refreshed, so they still show the
                    // moved files.
                    System.Windows.MessageBox.Show("All TC data moved to directory: " + strGroupTarget, "Data moved successfully", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception)
            {
                // Exceptions are rethrown without a message, unlike in Clear; the cursor is still
                // reset in finally.
                throw;
            }
            finally
            {
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;
            }
        }
    }
}
