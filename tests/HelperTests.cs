/*
 * Tests Helper by writing its two inputs to files in the program's base directory: info.test.xml,
 * whose path is forced into Helper's private static xmlpath by reflection, and wmi.xml, which the
 * WMI searcher reads on each query. The constructor rewrites the info file before every test,
 * giving each BIOS variant its own BIOS and BIN name, so an expected value shows which variant
 * Helper picked. Start calls wmi_basic_info before xml_read, so the VrTag and Win10 flags are
 * already set when the BIOS and BIN are read.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace SmartFlash
{
    // Helper's state is static: the tests stay in this one class, so they run one at a time.
    public class HelperTests
    {
        private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        public HelperTests()
        {
            WriteInfo(new XElement("BasicInfo",
                new XElement("model", "AERO 15-XA"), new XElement("EC", "E01"),
                new XElement("BIOS1", "F01"), new XElement("BIOS2", "F01R"), new XElement("BIOS3", "F01V"), new XElement("BIOS4", "F01W"),
                new XElement("BIN1", "F01.bin"), new XElement("BIN2", "F01R.bin"), new XElement("BIN3", "F01V.bin"), new XElement("BIN4", "F01W.bin")));
        }

        private static void WriteInfo(XElement root)
        {
            string path = Path.Combine(Dir, "info.test.xml");
            root.Save(path);
            // SetValue gets a null target because the field is static; if its name or binding
            // flags stop matching, GetField returns null and this line throws.
            typeof(Helper).GetField("xmlpath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, path);
        }

        // Writes wmi.xml for this machine (a null sku leaves ChassisSKUNumber out), then reads as
        // MainWindow's constructor does: returns the WMI model, the series, and the BIOS, BIN and
        // EC that the window shows and flashes.
        private static string[] Start(string wmiModel, string sku = "", string boardVersion = "Win10", params string[] drivers)
        {
            // The bare Win32_PnPSignedDriver element is one instance with no Description, so every
            // run also gives Helper a driver whose Description reads as null; a null sku adds no
            // attribute, since XElement skips null content.
            new XElement("WMI",
                new XElement("Win32_ComputerSystem", new XAttribute("SystemFamily", "Notebook"), new XAttribute("Model", wmiModel), sku == null ? null : new XAttribute("ChassisSKUNumber", sku)),
                new XElement("Win32_BaseBoard", new XAttribute("Version", boardVersion)),
                new XElement("Win32_PnPSignedDriver"),
                drivers.Select(d => new XElement("Win32_PnPSignedDriver", new XAttribute("Description", d))))
                .Save(Path.Combine(Dir, "wmi.xml"));

            string _brand, _model, _series;
            string model, bios, ec, bin;
            // VrTag and Win10 are passed as out arguments, so Helper's own static fields are
            // written directly.
            Helper.wmi_basic_info(out _brand, out _model, out _series, out Helper.VrTag, out Helper.Win10);
            Helper.xml_read(out model, out bios, out ec, out bin);
            return new[] { _model, _series, bios, bin, ec };
        }

        [Fact]
        public void StartShowsTheWmiModelAndFlashesBios1OnAPlainGMachine()
        {
            Assert.Equal(new[] { "AERO 15 Classic-SA", "G", "F01", "F01.bin", "E01" },
                Start("AERO 15 Classic-SA", drivers: "Intel(R) Chipset SATA AHCI Controller"));
            Assert.True(Helper.Win10);
            Assert.False(Helper.VrTag);
            // A machine with no ChassisSKUNumber still gets BIOS1.
            Assert.Equal("F01", Start("AERO 15-XA", sku: null)[2]);
        }

        [Fact]
        public void SeriesIsQForTheSecondListAndNullOutsideBoth()
        {
            Assert.Equal("Q", Start("SELTEVIA 5-GA")[1]);
            // A lower-case model gives a null series, so the model is expected to match
            // case-sensitively.
            Assert.Null(Start("aero 15-xa")[1]);
        }

        [Fact]
        public void RaidThenViveThenWin11PickTheBiosAndBin()
        {
            // A RAID driver or an RST Premium driver selects variant 2.
            Assert.Equal(new[] { "F01R", "F01R.bin" }, Start("AERO 15-XA", drivers: "Intel(R) Chipset SATA RAID Controller").Skip(2).Take(2));
            Assert.Equal(new[] { "F01R", "F01R.bin" }, Start("AERO 15-XA", drivers: "Intel(R) Chipset SATA/PCIe RST Premium Controller").Skip(2).Take(2));
            // A VIVE sku padded with spaces still selects variant 3 and sets VrTag, so the sku is
            // expected to be trimmed.
            Assert.Equal(new[] { "F01V", "F01V.bin" }, Start("AERO 15-XA", " VIVE ", "Win10", "Intel(R) Chipset SATA RAID Controller").Skip(2).Take(2));
            Assert.True(Helper.VrTag);
            // A board Version of "wIN11" clears Win10 and selects variant 4, so it is expected to
            // be matched regardless of case.
            Assert.Equal(new[] { "F01W", "F01W.bin" }, Start("AERO 15-XA", "VIVE", "wIN11", "Intel(R) Chipset SATA RAID Controller").Skip(2).Take(2));
            Assert.False(Helper.Win10);
        }

        [Fact]
        public void XmlReadThrowsWhenTheRootIsNotBasicInfo()
        {
            WriteInfo(new XElement("Info", new XElement("BIOS1", "F01")));
            string model, bios, ec, bin;
            Assert.Throws<NullReferenceException>(() => Helper.xml_read(out model, out bios, out ec, out bin));
        }

        [Fact]
        public void PrintLogAppendsOneLinePerCall()
        {
            string log = Path.Combine(Dir, "log.test.txt");
            // The log file is deleted first so that only these two appended lines are read back.
            File.Delete(log);
            Helper.printLog(log, "G|gen1|F01.bin");
            Helper.printLog(log, "Q|gen1|F01.bin");
            Assert.Equal(new[] { "G|gen1|F01.bin", "Q|gen1|F01.bin" }, File.ReadAllLines(log));
        }
    }
}
