using System.Management;
using System.Xml;

namespace SmartFlash {
    class Helper {
        /// <summary>
        /// info.xml is looked up next to the executable, not in the working directory, so launching
        /// from elsewhere still finds it.
        /// </summary>
        static string xmlpath = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName) + "\\info.xml";
        /// <summary>
        /// Elements other than model, BIOS, EC and BIN are ignored. A missing one leaves its out
        /// value null, and a repeated one keeps the last text.
        /// </summary>
        public static void xml_read(out string model, out string bios, out string ec, out string bin) {
            string _model = null;
            string _bios = null;
            string _ec = null;
            string _bin = null;
            XmlDocument doc = new XmlDocument();
            doc.Load(xmlpath);
            // The root element must be named BasicInfo. Otherwise root is null and the loop
            // throws.
            XmlNode root = doc.SelectSingleNode("BasicInfo");
            foreach (XmlNode i in root.ChildNodes)
            {
                switch (i.Name)
                {
                    case "model":
                        _model = i.InnerText;
                        break;
                    case "BIOS":
                        _bios = i.InnerText;
                        break;
                    case "EC":
                        _ec = i.InnerText;
                        break;
                    case "BIN":
                        _bin = i.InnerText;
                        break;
                }
            }
            model = _model;
            bios = _bios;
            ec = _ec;
            bin = _bin;
        }
        /// <summary>
        /// series becomes "G" for the listed AERO models, "Q" for the listed AORUS models, and
        /// stays null for anything else.
        /// </summary>
        public static void wmi_basic_info(out string brand,out string model,out string series) {
            string _brand = null;
            string _model = null;
            string _series = null;
            var searcher = new ManagementObjectSearcher("SELECT * FROM win32_computersystem");

            var collection = searcher.Get();
            

            // If WMI returns more than one instance, the last one's values win.
            foreach (var item in collection)
            {
                _brand = item["SystemFamily"].ToString();
                _model = item["Model"].ToString();
            }
            // Model matching is exact and case-sensitive, so any variation in the WMI string
            // yields a null series.
            if (_model == "AERO 15-X9" || _model == "AERO 15-W9" ||
               _model == "AERO 15-Y9" || _model == "AERO 15 Classic-YA" ||
               _model == "AERO 15 Classic-XA" || _model == "AERO 15 Classic-WA" ||
               _model == "AERO 15 Classic-SA")
            {
                _series = "G";
            }
            else if (_model == "AORUS 15-W9" || _model == "AORUS 15-X9" ||
                    _model == "AORUS 15-XA" || _model == "AORUS 15-WA" ||
                    _model == "AORUS 15-SA" || _model == "AORUS 5-NA" ||
                    _model == "AORUS 5-GA")
            {
                _series = "Q";
            }
            brand = _brand;
            model = _model;
            series = _series;
        }
    }
}
