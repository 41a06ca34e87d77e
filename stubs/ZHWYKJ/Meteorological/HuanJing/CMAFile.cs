// Stand-in for the maker's ZHWYKJ.Meteorological.HuanJing.CMAFile, which can't be had here: writes
// the forecast product file, a header line of the column names, then one line per row of the table
// with its values in column order.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using ZHWYKJ.Tool;

namespace ZHWYKJ.Meteorological.HuanJing
{
    public class CMAFile
    {
        public static bool WriteCMAFileVerion072(string path, DataTable table)
        {
            try
            {
                StringBuilder text = new StringBuilder();
                text.AppendLine(string.Join(" ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
                foreach (DataRow row in table.Rows)
                {
                    text.AppendLine(string.Join(" ", row.ItemArray.Select(v => v.ToString())));
                }
                File.WriteAllText(path, text.ToString());
                return true;
            }
            catch (Exception ex)
            {
                LogFile.AddErrorLog(ex);
                return false;
            }
        }
    }
}
