/*
 * Loads a CSV file into the given DataTable. Lines up to col_index are skipped, line col_index + 1
 * names the columns, and every later line becomes a row. CalibrationOffset passes 4, so its fourth
 * line is the header.
 */
namespace Teldetra.Tools {
	using System;
	using System.Text;
	using System.Data;
	using System.IO;
	using System.Text.RegularExpressions;

	public class CSVhelper {

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public DataTable csv2dt(string filePath,int col_index,DataTable dt)
		{
			// A field is a quoted run with "" escapes or a run of non-commas after the start or a
			// comma. a,"b,c" gives a and "b,c", quotes kept.
			string pattern = "(?<=^|,)(\"(?:[^\"]|\"\")*\"|[^,]*)";
			// The false turns off byte order mark detection.
			using (StreamReader streamReader = new StreamReader(filePath, Encoding.Default,false)) {
			int k = 0;
			int count = 0;
			streamReader.Peek();
			while (streamReader.Peek() > 0) {
			count = count + 1;
			string input = streamReader.ReadLine();
			if (count >= col_index + 1){
				if (count == col_index + 1){
					foreach (Match match in Regex.Matches(input, pattern)){
						dt.Columns.Add(match.Value);//添加栏
					}
				}
				else{
					MatchCollection v_roll = Regex.Matches(input, @"(?<=^|,)(""(?:[^""]|"""")*""|[^,]*)");
					k = 0; 
					DataRow row = dt.NewRow();
					foreach (Match v_item in v_roll)
					{ 
						// A line with more fields than header columns throws here.
						row[k] = v_item.Value;
						k = k + 1; 
					}
					dt.Rows.Add(row);
				}
			}
			}
			}
			return dt;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public CSVhelper()
		{
		}

	}
}
