using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Teldetra.Tools;
using Utilities;

namespace Teldetra.Constants
{
    /// <summary>
    /// The CSV calibration tables of the cards whose calibration is applied by the driver: the
    /// file is &lt;folder&gt;&lt;serial&gt;.csv, one row of channel, page and value per entry, as
    /// the EEPROM calibration files. The folder is C:\SITE\bin\CalData\ unless the setting
    /// DPS8_CALDATA_DIR names another one.
    /// </summary>
    internal static class CalibrationOffset
    {
        /// <summary>
        /// The correction values by card handle, each by channel * 256 + page.
        /// </summary>
        internal static readonly Dictionary<int, Dictionary<int, int>> CorrectValues = new Dictionary<int, Dictionary<int, int>>();

        internal static string Folder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("DPS8_CALDATA_DIR");
                return string.IsNullOrEmpty(folder) ? "C:\\SITE\\bin\\CalData\\" : folder.TrimEnd('\\', '/') + "\\";
            }
        }

        internal static bool GetCalibrationDataTable(string serialNo, out DataTable table)
        {
            table = new DataTable();
            string path = Folder + serialNo + ".csv";
            if (!File.Exists(path))
            {
                return false;
            }
            new CSVhelper().csv2dt(path, 4, table);
            return true;
        }

        internal static void SaveCorrectValueToDictionary(int handle, DataTable table)
        {
            Dictionary<int, int> values = new Dictionary<int, int>();
            foreach (DataRow row in table.Rows)
            {
                values[row[0].ToString().ParseHexOrDecimal() * 256 + row[1].ToString().ParseHexOrDecimal()] = row[2].ToString().ParseHexOrDecimal();
            }
            CorrectValues[handle] = values;
        }
    }
}
