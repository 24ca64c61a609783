/*
 * Identifies the machine through WMI and picks which firmware image entries apply from info.xml
 * beside the executable. wmi_basic_info reads Win32_ComputerSystem and Win32_BaseBoard and reports
 * family, model, a one-letter series, a VR flag and a Win10 flag. The caller is expected to store
 * the last two in VrTag and Win10 before calling xml_read. xml_read chooses among four BIOS/BIN
 * pairs from those static fields and a RAID driver scan. printLog appends one line to a text file.
 */
using System;
using System.Linq;
using System.Management;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Xml;



namespace SmartFlash
{
    partial class Helper
    {
        /// <summary>
        /// Set by the caller from wmi_basic_info. When true, xml_read takes the third BIOS/BIN pair
        /// in place of the first or second.
        /// </summary>
        public static bool VrTag = false;
 
        /// <summary>
        /// Stays true until the caller overwrites it. When false, xml_read takes the fourth pair,
        /// which overrides even the VR choice.
        /// </summary>
        public static bool Win10 = true;
        /// <summary>
        /// Resolved once, from the running executable's folder, so info.xml is found next to the
        /// program whatever the working directory is.
        /// </summary>
        private static string xmlpath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\info.xml";
   
        /// <summary>
        /// series becomes "G" for the models of the first list, "Q" for those of the second, and
        /// stays null for anything else.
        /// </summary>
        public static void wmi_basic_info(out string brand, out string model, out string series, out bool vr, out bool win10)
        {

            string _brand = null, _model = null, _series = null;
            string _chassisSku = null;
            bool _vr = false;
            bool _win10 = true;
            // TimeSpan.MaxValue sets no timeout, so the query waits as long as WMI takes. The same
            // options are reused for the later queries.
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2",
            "SELECT * FROM win32_computersystem", new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));

            ManagementObjectCollection systems = searcher.Get();
            // If several objects come back, the last one's values win. With none, model stays
            // null, matches neither list and leaves series null.
            foreach (ManagementObject queryObj in systems)
            {
                // A missing SystemFamily or Model value makes ToString throw here. Nothing in this
                // method catches it, so no out value reaches the caller.
                _brand = queryObj["SystemFamily"].ToString();          
                _model = queryObj["Model"].ToString();
                
                // The null-conditional keeps a missing chassis SKU as null instead of throwing.
                // Trim removes padding so the exact comparison below can match.
                _chassisSku = queryObj["ChassisSKUNumber"]?.ToString().Trim();
            }
            systems.Dispose();
            searcher.Dispose();

            // Comparisons are exact and case-sensitive. A model string with different spacing or
            // casing falls through to the second list, and then to null.
            if(_model == "AERO 15-X9" ||
                _model == "AERO 15-W9" ||
                _model == "AERO 15-Y9" ||
                _model == "AERO 15 Classic-YA" ||
                _model == "AERO 15 Classic-XA" ||
                _model == "AERO 15 Classic-WA" ||
                _model == "AERO 15 Classic-SA" ||
                _model == "AERO 15-YA" ||
                _model == "AERO 15-XA" ||
                _model == "AERO 15-WA" ||
                _model == "AERO 15-SA" ||
                _model == "AERO 15-NA" ||
                _model == "AERO 15-GA" ||
                _model == "AERO 17-YA" ||
                _model == "AERO 17-XA" ||
                _model == "AERO 17-WA" ||
                _model == "AERO 17-SA" ||
                _model == "AERO 17-NA" ||
                _model == "AERO 17-GA" ||
                _model == "SELTEVIA 17 XA" ||
                _model == "SELTEVIA 17 YA" ||
                _model == "SELTEVIA 17 WA" ||
                _model == "SELTEVIA 17 SA" ||
                _model == "AERO 15-MA" ||
                _model == "AERO 15 UB" ||
                _model == "AERO 17 SB" ||
                _model == "AERO 17 KB" ||
                _model == "AERO 17 WB" ||
                _model == "AERO 17 XB" ||
                _model == "AERO 17 YB" ||
                _model == "AERO 15 SB" ||
                _model == "AERO 15 KB" ||
                _model == "AERO 15 WB" ||
                _model == "AERO 15 XB" ||
                _model == "AERO 15 YB" ||
                _model == "AERO 15 Studio XB" ||
                _model == "SELTEVIA 17 SB" ||
                _model == "SELTEVIA 17 KB" ||
                _model == "SELTEVIA 17 WB" ||
                _model == "SELTEVIA 17 XB" ||
                _model == "SELTEVIA 17 YB" ||
                _model == "SELTEVIA 17X SB" ||
                _model == "SELTEVIA 17X KB" ||
                _model == "SELTEVIA 17X WB" ||
                _model == "SELTEVIA 17X XB" ||
                _model == "SELTEVIA 17X YB" ||
                _model == "SELTEVIA 17G SB" ||
                _model == "SELTEVIA 17G KB" ||
                _model == "SELTEVIA 17G WB" ||
                _model == "SELTEVIA 17G XB" ||
                _model == "SELTEVIA 17G YB" ||
                _model == "SELTEVIA 15G SB" ||
                _model == "SELTEVIA 15G KB" ||
                _model == "SELTEVIA 15G WB" ||
                _model == "SELTEVIA 15G XB" ||
                _model == "SELTEVIA 15G YB" ||
                _model == "SELTEVIA 15G WA" ||
                _model == "SELTEVIA 15G XA" ||
                _model == "SELTEVIA 15G YA" ||
                _model == "SELTEVIA 15G SA" ||
                _model == "SELTEVIA 15G NA" ||
                _model == "SELTEVIA 15G GA" ||
                _model == "SELTEVIA 15P XB" ||
                _model == "SELTEVIA 15P WB" ||
                _model == "SELTEVIA 15P KB" ||
                _model == "SELTEVIA 15P SB" ||
                _model == "SELTEVIA 15P MB" ||
                _model == "SELTEVIA 15U" ||
                _model == "AERO 15 YC" ||
                _model == "AERO 15 XC" ||
                _model == "AERO 15 KC" ||
                _model == "AERO 15 Studio XC" ||
                _model == "AERO 15 UC" ||
                _model == "AERO 17 YC" ||
                _model == "AERO 17 XC" ||
                _model == "AERO 17 KC" ||
                _model == "AERO 17 HDR YC" ||
                _model == "AERO 17 HDR XC" ||
                _model == "AERO 17 HDR KC" ||
                _model == "SELTEVIA 17G YC" ||
                _model == "SELTEVIA 17G XC" ||
                _model == "SELTEVIA 17G KC" ||
                _model == "SELTEVIA 15G YC" ||
                _model == "SELTEVIA 15G XC" ||
                _model == "SELTEVIA 15G KC" ||
                _model == "SELTEVIA 15P XC" ||
                _model == "SELTEVIA 15P KC" ||
                _model == "AERO 17 YD" ||
                _model == "AERO 17 XD" ||
                _model == "AERO 17 HDR YD" ||
                _model == "AERO 17 HDR XD" ||
                _model == "SELTEVIA 17G YD" ||
                _model == "SELTEVIA 17G XD" ||
                _model == "SELTEVIA 17G KD" ||
                _model == "SELTEVIA 17 YD" ||
                _model == "SELTEVIA 15P YD" ||
                _model == "SELTEVIA 15P XD" ||
                _model == "SELTEVIA 15P KD" ||
                _model == "AERO 15 YD" ||
                _model == "AERO 15 XD" ||
                _model == "AERO 15 KD" ||
                _model == "SELTEVIA 15P YD R" ||
                _model == "SELTEVIA 15P XD R")
            {
                _series = "G";
            }
            else if(_model == "SELTEVIA 15-W9" ||
                _model == "SELTEVIA 15-X9" ||
                _model == "SELTEVIA 15-XA" ||
                _model == "SELTEVIA 15-WA" ||
                _model == "SELTEVIA 15-SA" ||
                _model == "SELTEVIA 5-NA" ||
                _model == "SELTEVIA 5-GA" )
            {
                _series = "Q";
                
            }
            
            // Only the first baseboard object is examined, because both branches of the loop break
            // after it.
            ManagementObjectSearcher search = new ManagementObjectSearcher("root\\CIMV2",
            "SELECT * FROM win32_BaseBoard", new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));


            ManagementObjectCollection boards = search.Get();
            foreach (ManagementObject o in boards)
            {
                // For example " Win11 " trims and lowercases to "win11" and clears win10. Any
                // other version, including an empty one, leaves it true. A null Version value
                // throws.
                if (
               o["Version"].ToString().Trim().ToLower()== "win11")
                {
                    _win10 = false;
                    break;
                }
                else
                {
                    break;
                }
                
            }
            boards.Dispose();
            search.Dispose();
            // The match is exact and case-sensitive after the Trim above. A null SKU also gives
            // false.
            if (_chassisSku == "VIVE")
            {
                _vr = true;
            }
            else { _vr = false; }


            // The out parameters are assigned only here, after every query has finished.
            brand = _brand;
            model = _model;
            series = _series;
            vr = _vr;
            win10 = _win10;
        }

        /// <summary>
        /// Elements other than model, EC, BIOS1-BIOS4 and BIN1-BIN4 are ignored. A missing one
        /// leaves its value null, and a repeated one keeps the last text.
        /// </summary>
        public static void xml_read(out string model , out string bios, out string ec, out string bin)
        {
            string _model = null;
            string _BIOS1 = null, _BIOS2 = null, _BIOS3 = null, _BIOS4 = null;
            string _EC = null;
            string _BIN1 = null, _BIN2 = null, _BIN3 = null, _BIN4 = null;

            XmlDocument doc = new XmlDocument();
            // With no resolver, loading does not fetch external resources such as DTDs that the
            // file references.
            doc.XmlResolver = null;
            // Load throws if info.xml is missing or malformed, and nothing here catches it.
            doc.Load(xmlpath);
            // The root element must be named BasicInfo. Otherwise SelectSingleNode gives null and
            // the loop throws.
            foreach (XmlNode node in doc.SelectSingleNode("BasicInfo").ChildNodes)
              
                switch (node.Name)
           {
                // Element names match case-sensitively, so "Model" or "bios1" would be ignored.
                case "model":
                    _model = node.InnerText;
                    break;
                case "EC":
                    _EC = node.InnerText;
                    break;
                case "BIOS1":
                    _BIOS1 = node.InnerText;
                    break;
                case "BIOS2":
                    _BIOS2 = node.InnerText;
                    break;
                case "BIOS3":
                    _BIOS3 = node.InnerText;
                    break;
                case "BIOS4":
                    _BIOS4 = node.InnerText;
                    break;
                case "BIN1":
                    _BIN1 = node.InnerText;
                    break;
                case "BIN2":
                    _BIN2 = node.InnerText;
                    break;
                case "BIN3":
                    _BIN3 = node.InnerText;
                    break;
                case "BIN4":
                    _BIN4 = node.InnerText;
                    break;
            }
            model = _model;
            ec = _EC;
            // The pairs are chosen in order: the RAID check picks pair 1 or 2, VrTag then
            // overrides with pair 3, and a false Win10 overrides with pair 4. The last true
            // condition wins. For example, a RAID machine with VrTag true and Win10 false ends
            // with BIOS4/BIN4. bios and bin always come from the same pair. IsRaid runs its WMI
            // scan even when a later override discards its result.
            if (!IsRaid())
            {
                bios = _BIOS1;
                bin = _BIN1;
            }
            else
            {
                bios = _BIOS2;
                bin = _BIN2;
            }
            if (VrTag)
            {
                bios = _BIOS3;
                bin = _BIN3;
            }
            if (!Win10)
            {
                bios = _BIOS4;
                bin = _BIN4;
            }
        }

        /// <summary>
        /// Returns true as soon as one signed PnP driver's description contains both the vendor
        /// word and one of the two controller phrases. Contains is ordinal and case-sensitive, and
        /// drivers with no Description are skipped.
        /// </summary>
        private static bool IsRaid()
        {
            bool hasRaidDriver = false;
           
            ManagementObjectSearcher srch = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_PnPSignedDriver", new EnumerationOptions(null, TimeSpan.MaxValue, 1, true, false, true, true, false, true, true));
            ManagementObjectCollection drivers = srch.Get();
            foreach (ManagementObject drv in drivers)
                if (drv["Description"] != null)
                    if (drv["Description"].ToString().Trim().Contains("Intel") && drv["Description"].ToString().Trim().Contains("Chipset SATA RAID Controller"))
                    {
                        hasRaidDriver = true;
                        break;
                    }
                    else if (drv["Description"].ToString().Trim().Contains("Intel") && drv["Description"].ToString().Trim().Contains("Chipset SATA/PCIe RST Premium Controller"))
                    {
                        hasRaidDriver = true;
                        break;
                    }
                    else
                        hasRaidDriver = false;
            drivers.Dispose();
            srch.Dispose();
            return hasRaidDriver;
        }

        /// <summary>
        /// AppendText creates the file if it is missing and appends otherwise. A relative filename
        /// resolves against the current working directory, not the executable's folder. The writer
        /// is disposed on each call, so each line is flushed straight away.
        /// </summary>
        public static void printLog(string filename,string msg ) {
            
            FileInfo fi = new FileInfo(filename);
            using (StreamWriter sw = fi.AppendText())
            {

                sw.WriteLine(msg);
            }
        }
    }
}
