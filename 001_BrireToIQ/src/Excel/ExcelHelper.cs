/*
 * Reads one worksheet of an xls or xlsx file through ExcelDataReader into an untyped DataTable. It
 * first moves the reader to the named sheet, then copies each row from startRow on, cell by cell.
 */
using System.Data;
using System.IO;
using ExcelDataReader;

namespace Excel
{
    /// <summary>
    /// Excel 导入
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>
        /// 读取一个工作表的单元格到 DataTable，列按位置命名（Column1、Column2…），每行一条记录
        /// </summary>
        /// <param name="sheetName">工作表名，为空时读取第一个工作表</param>
        /// <param name="startRow">从第几行开始读取（0 为第一行），之前的行跳过</param>
        /// <param name="path">文件路径（xls/xlsx）</param>
        public static DataTable ImportFromExcel(string sheetName, int startRow, string path)
        {
            var dt = new DataTable();
            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                // A null sheetName keeps the first sheet; an unknown name runs past the last sheet
                // and returns an empty table with no columns.
                while (sheetName != null && reader.Name != sheetName)
                {
                    if (!reader.NextResult())
                    {
                        return dt;
                    }
                }
                for (int row = 0; reader.Read(); row++)
                {
                    // Skipped rows still advance the counter, so a startRow of 2 drops the first
                    // two rows.
                    if (row < startRow)
                    {
                        continue;
                    }
                    // Rows may have different field counts, so columns are added as wider rows
                    // appear; rows already added hold DBNull in the new columns.
                    while (dt.Columns.Count < reader.FieldCount)
                    {
                        dt.Columns.Add();
                    }
                    var dataRow = dt.NewRow();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        // Empty cells read as null are stored as DBNull.
                        dataRow[i] = reader.GetValue(i) ?? System.DBNull.Value;
                    }
                    dt.Rows.Add(dataRow);
                }
            }
            return dt;
        }
    }
}
