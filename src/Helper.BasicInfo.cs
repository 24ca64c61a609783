/*
 * Reads the machine's SystemFamily and Model through a WMI query on Win32_ComputerSystem, then
 * maps a fixed set of model strings to a one-letter series code, returning all three through out
 * parameters.
 */
using System.Management;

namespace SmartFlash {
    partial class Helper {
        public static void wmi_basic_info(out string brand,out string model,out string series) {
            string _brand = null;
            string _model = null;
            string _series = null;
            var searcher = new ManagementObjectSearcher("SELECT * FROM win32_computersystem");

            var collection = searcher.Get();
            

            // Each returned instance overwrites both values, so the last one wins; with no
            // instances, brand and model stay null.
            foreach (var item in collection)
            {
                _brand = item["SystemFamily"].ToString();
                _model = item["Model"].ToString();
            }
            collection.Dispose();
            searcher.Dispose();
            // Matches are exact and case-sensitive; a model in neither list leaves series null.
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
