using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace SmartFlash
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        string _model;
        string _brand;
        string _series;
        string model;
        string bios;
        string ec;
        string bin;
        public MainWindow()
        {
            // Both reads run before InitializeComponent, so an exception in either stops the
            // window from being built.
            Helper.wmi_basic_info(out _brand,out _model,out _series);
            Helper.xml_read(out model, out bios, out ec, out bin);
            InitializeComponent();
            // Shows the WMI model of this machine, not the model from info.xml.
            model_text.Text += _model;
            bios_text.Text += bios;
            ec_text.Text += ec;
        }

        private void Confirm_Checked(object sender, RoutedEventArgs e)
        {
            btn_y.IsEnabled = true;
        }

        private void Confirm_Unchecked(object sender, RoutedEventArgs e)
        {
            btn_y.IsEnabled = false;
        }


        private void BtnClick(object sender, RoutedEventArgs e)
        {
            string btnname = ((Button)sender).Name;
            switch (btnname)
            {
                case "btn_y":
                    // A null or unknown series makes flash do nothing, so nothing runs and no
                    // restart happens.
                    flash(ref _series);
                    break;
                case "btn_n":
                    Environment.Exit(Environment.ExitCode);
                    break;
            }
        }
        private void flash(ref string input)
        {
            if (input == "G")
            {
                // Quotes are stripped and the path re-wrapped so a path with spaces stays one
                // argument. A null bin passes no file.
                string binArg = bin == null ? "" : "\"" + bin.Replace("\"", "") + "\"";
                Process MaxEfiAll = Process.Start("AFUWINx64.EXE", binArg + " /P /N /B /R /Q /capsule");
                // Waiting keeps the restart from starting while flashing is still running.
                MaxEfiAll.WaitForExit();
                Process shutdown = Process.Start("shutdown", "-r -t 2");
            }
            else if (input == "Q")
            {
                // In this branch bin is a file name relative to the executable's folder.
                bin = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\" + bin;
                Process rom = Process.Start(bin);
                rom.WaitForExit();

                Process shutdown = Process.Start("shutdown", "-r -t 2");
            }
        }
    }
}
