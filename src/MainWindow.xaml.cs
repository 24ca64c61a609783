/*
 * Main window of a firmware flashing tool. The constructor gets machine identity and the chosen
 * image names from Helper, picks the gen1 or gen2 tool folder from the Win10 flag, shows model,
 * BIOS and EC, and exits if another instance holds the named mutex. The agreement toggle enables
 * btn_y. Its click runs flash, which first starts a profile helper and registers it to run once at
 * the next logon, then starts the series-specific flasher and may schedule a restart. When loaded,
 * the window scales itself to the work area against a 3840x2160 reference.
 */
using System;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Management;
using System.Windows.Interop;
using Microsoft.Win32;
using SmartFlash.Properties;

namespace SmartFlash
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Name of the system-wide mutex used to allow a single running instance.
        /// </summary>
        private static string appGuid = "{789414C1-E39F-4F60-180F-6B1C974D02E9}";

        /// <summary>
        /// Kept in a static field so the mutex stays referenced for the life of the process. A
        /// second instance then finds it already existing.
        /// </summary>
        private static Mutex mtx;

        public static double screen_width = 0.0;
        public static double screen_height = 0.0;
        /// <summary>
        /// Design-time size, captured in the constructor after InitializeComponent and before
        /// s1_Loaded rescales the window.
        /// </summary>
        public static double orginal_w = 0.0;
        public static double orginal_h = 0.0;
        private string _model, _brand,_series;


        public static double scale_x = 0.0;
        public static double scale_y = 0.0;
        /// <summary>
        /// Filled by Helper.xml_read. The model shown in the UI is the WMI _model, not this one.
        /// </summary>
        private string model, bios, ec, bin;

        /// <summary>
        /// Ends with a backslash, so file names are appended directly.
        /// </summary>
        string FlashToolPath;

        public const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Sequential layout keeps the fields in the native order that a WM_COPYDATA receiver
        /// reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }


        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int PostMessage(IntPtr hWnd, int msg, int wParam, uint lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern long SendMessage(IntPtr hWnd, int Msg, uint wParam, out COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        static extern uint RegisterWindowMessage(string lpString);
        uint MSG_keyboard = RegisterWindowMessage("WM_SYNC_AORUSFUSION");

        public MainWindow()
        {
            // This writes VrTag and Win10 into Helper's static fields, which xml_read reads on the
            // next line, so this call must come first.
            Helper.wmi_basic_info(out _brand, out _model, out _series, out Helper.VrTag, out Helper.Win10);
            Helper.xml_read(out model, out bios, out ec, out bin);

        
            // The else branch covers the only other value, so FlashToolPath is always set.
            if (Helper.Win10 == true)
            {
                FlashToolPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\gen1\\";
            }
            else if (Helper.Win10 == false)
            {
                FlashToolPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\gen2\\";
            }
            // Named controls exist only after InitializeComponent, so the label and size reads
            // come after it.
            InitializeComponent();

            // Appends to the label text set in XAML. A null value appends nothing.
            model_text.Text += _model;
            bios_text.Text += bios;
            ec_text.Text += ec; 

            orginal_w = this.RootWindow.Width;
            orginal_h = this.RootWindow.Height;
            bool isNewMutex;
            // If isNewMutex is false, another process already created the mutex. Exit then ends
            // this process with code 1 before the window is shown.
            mtx = new Mutex(false, appGuid, out isNewMutex);
            try
            {
                if (!isNewMutex)
                {
                    Environment.Exit(1);
                }
                else
                {
                }

            }
            catch
            {
                this.Close();
            }
        }

        private void Confirm_Checked(object sender, RoutedEventArgs e)
        {
            btn_y.IsEnabled = true;
        }

        private void Confirm_Unchecked(object sender, RoutedEventArgs e)
        {
            btn_y.IsEnabled = false;
        }

        private void agreeClick(object sender, RoutedEventArgs e)
        {
            // The agreement image's opacity doubles as the toggle state: 0 means not agreed.
            if (imgAgree.Opacity == 0)
            {
                imgAgree.Opacity = 1;
                btn_y.IsEnabled = true;
            }
            else
            {
                imgAgree.Opacity = 0;
                btn_y.IsEnabled = false;
            }
        }

        private void BtnClick(object sender, RoutedEventArgs e)
        {
            // Buttons are told apart by their XAML Name, so renaming one in XAML silently disables
            // its case.
            string btn_name = ((Button)sender).Name;
            switch (btn_name)
            {
                case "btn_y":
                    // A null or unknown series flashes nothing, so no restart happens.
                    flash(ref _series);                  
                    
                    break;
                case "btn_n":                   
                case "btn_c":
                    // Decline and cancel both end the process immediately with the current exit
                    // code.
                    Environment.Exit(Environment.ExitCode);
                    break;
            }
        }

        private void flash(ref string series)
        {

            // This runs before the series switch, so the helper starts and the RunOnce entry is
            // written even when the series matches no case.
            setKeyboardLightEffect();
            

            switch (series)
            {
                case "G":               
                    // Appends to AddDelayTime.txt in the working directory, for example
                    // "G|C:\App\gen1\|image.bin".
                    Helper.printLog("AddDelayTime.txt", series + '|' + FlashToolPath + '|' + bin);
                    // Quotes are stripped from the combined path, which is then wrapped in quotes
                    // so a path with spaces passes as one argument. With FlashToolPath
                    // "C:\App\gen1\" and bin "x.bin", binArg is "C:\App\gen1\x.bin" in quotes. A
                    // null bin gives an empty argument.
                    string binArg = bin == null ? "" : "\"" + (FlashToolPath + bin).Replace("\"", "") + "\"";
                    if (Helper.Win10 == true)
                    {
                        Process proc = Process.Start(FlashToolPath + "AFUWINx64.EXE", binArg + " /P /N /B /R /Q /capsule");                     
                        // Waiting on the UI thread leaves the window unresponsive while flashing.
                        // The 10-second restart is scheduled only after the tool exits, and its
                        // exit code is not checked.
                        proc.WaitForExit();
                        
                        Process.Start("shutdown", "-r -t 10");
                    }                      
                    else if (Helper.Win10 == false)
                    {
                        // Started before the flasher so that, after its 5-second sleep, it can
                        // find the flasher's window.
                        Thread th = new Thread(SendKey);
                        th.Start();
                        Process proc = Process.Start(FlashToolPath + "BgtWinx64.EXE", binArg + " /P /N /B /capsule");             
                        // No restart is scheduled on this branch.
                        proc.WaitForExit();
                    }
                   
                    break;

                case "Q":
                    bin = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\" + bin;

                    Process proc1 = Process.Start(bin);
                    proc1.WaitForExit();
                    Process.Start("shutdown", "-r -t 2");
                    break;
            }
        }

        private void setKeyboardLightEffect()
        {
            // The copy source and the File.Exists check below both use the working directory,
            // while the copy target is the user's local application data folder.
            string currDir = Directory.GetCurrentDirectory();
            // This user's own folder: the RunOnce entry starts this copy at the next logon.
            string targetDir = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string fileName = "switchProfile.exe";
            try
            {
                // Overwriting replaces an older copy. A failed copy is swallowed, and the steps
                // below still run.
                File.Copy(Path.Combine(currDir, fileName), Path.Combine(targetDir, fileName), true);
            }
            catch (Exception)
            {
            }

            try
            {
                // Everything below needs the helper in the working directory. It is started with
                // "FlashBios" and not waited on.
                if (File.Exists("switchProfile.exe"))
                {
                    Process process = new Process();
                    process.StartInfo.FileName = "switchProfile.exe";
                    process.StartInfo.Arguments = "FlashBios";

                    process.Start();

                    // Windows runs values under RunOnce at this user's next logon and removes
                    // them. The key is opened writable.
                    RegistryKey runOnce = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", true);

                    if (runOnce != null)
                    {
                        runOnce.SetValue("AfterFlashBios", "\"" + Path.Combine(targetDir, fileName) + "\" AfterFlashBios");
                        runOnce.Close();
                    }

                    else if (runOnce == null)
                    {
                        // Reached only when the RunOnce key does not exist yet.
                        RegistryKey createdRunOnce = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce", true);

                        createdRunOnce.SetValue("AfterFlashBios", "\"" + Path.Combine(targetDir, fileName) + "\" AfterFlashBios");
                        createdRunOnce.Close();

                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Finds a top-level window by title and sends it a WM_COPYDATA carrying an ANSI string.
        /// When no such window exists, nothing is sent.
        /// </summary>
        private void setKeyboardLightEffect2()
        {
            IntPtr hWnd = FindWindow(null, "FusionServer");
            try
            {
                if (hWnd != IntPtr.Zero)
                {
                    String data = "flashbios;C:\\Program Files\\AI Gaming NO.1\\topapp.xml|appname;3dsmax";

                    // The unmanaged buffer can be freed after SendMessage returns because
                    // SendMessage blocks until the receiver has handled the message.
                    IntPtr pnt = Marshal.StringToHGlobalAnsi(data);


                    COPYDATASTRUCT cds;
                    cds.dwData = IntPtr.Zero;
                    cds.cbData = data.Length;
                    cds.lpData = pnt;
                    SendMessage(hWnd, WM_COPYDATA, 0, out cds);

                    Marshal.FreeHGlobal(pnt);
                }
            }
            catch
            {

            }

        }

        private void s1_Loaded(object sender, RoutedEventArgs e)
        {
            Window w = System.Windows.Application.Current.MainWindow;
            PresentationSource s = PresentationSource.FromVisual(w);
            System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(w).Handle);
            // M11 and M22 are the DPI scale factors from device-independent units to pixels.
            scale_x = s.CompositionTarget.TransformToDevice.M11;
            scale_y = s.CompositionTarget.TransformToDevice.M22;

            screen_width = SystemParameters.WorkArea.Width;
            screen_height = SystemParameters.WorkArea.Height;

            // For example, a design width of 1200 on a work area 1920 wide gives 1200*1920/3840 =
            // 600. The height is scaled the same way against 2160.
            this.RootWindow.Width = orginal_w * screen_width / 3840;
            this.RootWindow.Height = orginal_h * screen_height / 2160;

            // Centers the window in the work area, measured from its origin at 0,0.
            this.RootWindow.Left = (screen_width - this.RootWindow.Width) / 2;
            this.RootWindow.Top = (screen_height - this.RootWindow.Height) / 2;
            this.RootWindow.HorizontalAlignment = HorizontalAlignment.Center;

        }

        private void s1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed, and the catch ignores that.
                this.DragMove();
            }
            catch { }
        }

        private void Start_MouseLeave(object sender, MouseEventArgs e)
        {
            this.txtCancel.Foreground = System.Windows.Media.Brushes.LightGray;

        }

        private void Start_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover color, opaque red 255 and green 100. MouseLeave restores light gray.
            this.txtCancel.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0xff, 100, 0));
        }

        private void Start_MouseLeave1(object sender, MouseEventArgs e)
        {
            this.txtFlash.Foreground = System.Windows.Media.Brushes.LightGray;

        }

        private void Start_MouseEnter1(object sender, MouseEventArgs e)
        {
            this.txtFlash.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xff, 0xff, 100, 0));
        }

        /// <summary>
        /// Runs on a background thread. After 5 seconds it posts one message, without waiting, to
        /// the main window of the first process with the gen2 flasher's name. If no such process
        /// exists, it does nothing.
        /// </summary>
        private void SendKey()
        {


            Thread.Sleep(5000);
            Process[] processes = Process.GetProcessesByName("BgtWinx64");
            if (processes.Length > 0)
                PostMessage(processes[0].MainWindowHandle, 0x0100, 32, 0);
        }


    }
}
