/*
 * Builds an Excel (NPOI XSSF) report from JSON files under BasePath, with each device or tag entry
 * becoming a row whose cells come from several files matched by shared keys. ExportWorkbook
 * creates one workbook and sheet, then calls BuildWorkbook, WriteDeviceSection,
 * WriteScalingSection and WriteOpcUaSheet in that order, handing each the next row index and a
 * fresh header row so the sections stack downward. Most readers go through LoadDeviceObject, which
 * re-reads a whole file on every call and returns the object under one key, or an empty object.
 * Tag keys are split on '-' and their second part becomes column 2, while a numeric code is turned
 * into function text and group through converter. When the function text equals kZ or kz, extra
 * scaling, bitwise and node-id cells are added from further files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Strings;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using OpcUaAndMqttConvertInformation;

namespace Records
{
    public partial class MainForm4 : Form
    {
        /// <summary>
        /// Writes one row per tag of every device key in bc, starting at row ba, and returns the
        /// next free row index. Columns 0-7 come from the tag in file bd, 8-11 and 17-19 from the
        /// entry with the same tag key in file be, and 12-16 and 20-21 from two more files for the
        /// two special function texts.
        /// </summary>
        private int WriteTagRows(int ba, ISheet bb, JObject bc, string bd, string be)
		{
			foreach (KeyValuePair<string, JToken> obj in bc)
			{
				string key = obj.Key;
				foreach (KeyValuePair<string, JToken> keyValuePair in LoadDeviceObject(bd, key))
				{
					IRow row = bb.CreateRow(ba);
					string key2 = keyValuePair.Key;
					// For a key such as "x-12", column 2 gets "12". Parts after a second dash are
					// dropped. A key with no dash makes array[1] throw IndexOutOfRangeException.
					string[] array = key2.Split(new char[]
					{
						'-'
					});
					row.CreateCell(0).SetCellValue(obj.Value[StringTable.EM()].ToString());
					row.CreateCell(1).SetCellValue(keyValuePair.Value[StringTable.ES()].ToString());
					row.CreateCell(2).SetCellValue(array[1].ToString());
					// int.Parse throws on a missing or non-numeric value. The same number feeds
					// both the function text (column 3) and the function group (column 4).
					int num = int.Parse(keyValuePair.Value[StringTable.kV()].ToString());
					string text = converter.ModbusGroupNumberToFunction(num);
					row.CreateCell(3).SetCellValue(text);
					int num2 = converter.ModbusGroupNumberToFunctionGroup(num);
					row.CreateCell(4).SetCellValue((double)num2);
					row.CreateCell(5).SetCellValue((double)Convert.ToInt32(keyValuePair.Value[StringTable.eY()]));
					row.CreateCell(6).SetCellValue(keyValuePair.Value[StringTable.ey()].ToString());
					row.CreateCell(7).SetCellValue(keyValuePair.Value[StringTable.eZ()].ToString());
					// JObject keys are unique, so at most one entry matches the tag. With no
					// match, cells 8-11 and 17-19 stay uncreated, and file be is read again for
					// each tag.
					foreach (KeyValuePair<string, JToken> keyValuePair2 in LoadDeviceObject(be, key))
					{
						if (key2 == keyValuePair2.Key)
						{
							row.CreateCell(8).SetCellValue((double)Convert.ToInt32(keyValuePair2.Value[StringTable.Fm()]));
							row.CreateCell(9).SetCellValue((double)Convert.ToInt32(keyValuePair2.Value[StringTable.FN()]));
							row.CreateCell(10).SetCellValue(keyValuePair2.Value[StringTable.Fn()].ToString());
							row.CreateCell(11).SetCellValue(keyValuePair2.Value[StringTable.LM()].ToString());
							// A missing or empty eD value falls back to LookupString23. That value
							// is then removed as a prefix from the Fo and FP values in columns 18
							// and 19.
							string text2 = string.IsNullOrEmpty(keyValuePair2.Value[StringTable.eD()]?.ToString()) ? StringTable.LookupString23() : keyValuePair2.Value[StringTable.eD()].ToString();
							row.CreateCell(17).SetCellValue(text2);
							row.CreateCell(18).SetCellValue(StripPrefix(keyValuePair2.Value[StringTable.Fo()].ToString(), text2));
							row.CreateCell(19).SetCellValue(StripPrefix(keyValuePair2.Value[StringTable.FP()].ToString(), text2));
						}
					}
					// Only these two function texts trigger the lookups in the Le and Lp files
					// that fill columns 12-16 and 20-21.
					if (text == StringTable.kZ() || text == StringTable.kz())
					{
						string path = BasePath + StringTable.Le();
						JObject jobject = LoadDeviceObject(path, key);
						WriteScalingColumns(row, jobject, key2);
						string path2 = BasePath + StringTable.Lp();
						JObject jobject2 = LoadDeviceObject(path2, key);
						WriteNodeIdColumns(row, jobject2, key2);
					}
					ba++;
				}
			}
			return ba;
		}
		
		/// <summary>
		/// Returns ba with the leading bb removed when ba starts with it, otherwise ba unchanged.
		/// For example, ("abcdef", "abc") gives "def" and ("abcdef", "xyz") gives "abcdef". The
		/// string StartsWith overload compares culture-sensitively.
		/// </summary>
		private string StripPrefix(string ba, string bb)
		{
			if (!ba.StartsWith(bb))
			{
				return ba;
			}
			return ba.Substring(bb.Length);
		}
		
		/// <summary>
		/// Fills columns 20 and 21 from the entry keyed bc, using the same eD-default prefix
		/// stripping as columns 18-19 in WriteTagRows. If no key matches, nothing is written.
		/// </summary>
		private void WriteNodeIdColumns(IRow ba, JObject bb, string bc)
		{
			foreach (KeyValuePair<string, JToken> keyValuePair in bb)
			{
				if (bc == keyValuePair.Key)
				{
					string text = string.IsNullOrEmpty(keyValuePair.Value[StringTable.eD()]?.ToString()) ? StringTable.LookupString23() : keyValuePair.Value[StringTable.eD()].ToString();
					ba.CreateCell(20).SetCellValue(StripPrefix(keyValuePair.Value[StringTable.Fo()].ToString(), text));
					ba.CreateCell(21).SetCellValue(StripPrefix(keyValuePair.Value[StringTable.FP()].ToString(), text));
				}
			}
		}
		
		/// <summary>
		/// Fills columns 12-16 from the entry keyed bc. Columns 13 and 14 each join two
		/// integer-converted values with the LH separator, so 0 and 100 become "0", LH, "100".
		/// </summary>
		private void WriteScalingColumns(IRow ba, JObject bb, string bc)
		{
			foreach (KeyValuePair<string, JToken> keyValuePair in bb)
			{
				if (bc == keyValuePair.Key)
				{
					ba.CreateCell(12).SetCellValue(keyValuePair.Value[StringTable.Lf()].ToString());
					int num = Convert.ToInt32(keyValuePair.Value[StringTable.LG()]);
					int num2 = Convert.ToInt32(keyValuePair.Value[StringTable.Lg()]);
					string value = num.ToString() + StringTable.LH() + num2.ToString();
					ba.CreateCell(13).SetCellValue(value);
					int num3 = Convert.ToInt32(keyValuePair.Value[StringTable.Lh()]);
					int num4 = Convert.ToInt32(keyValuePair.Value[StringTable.LI()]);
					string value2 = num3.ToString() + StringTable.LH() + num4.ToString();
					ba.CreateCell(14).SetCellValue(value2);
					ba.CreateCell(15).SetCellValue((double)Convert.ToInt32(keyValuePair.Value[StringTable.Li()]));
					ba.CreateCell(16).SetCellValue(keyValuePair.Value[StringTable.eZ()].ToString());
				}
			}
		}

		/// <summary>
		/// Splits bb on commas. Any part containing LO sets the leading value to LQ. Every other
		/// part adds one running match number for each entry of ba whose Lq text occurs in it. The
		/// numbers count matches, not entry positions.
		/// </summary>
		private string BuildBitNameList(JObject ba, string bb)
		{
			string text = StringTable.LookupString23();
			int num = 0;
			string value = StringTable.LookupString23();
			string value2 = StringTable.LookupString23();
			string[] array = bb.Split(new char[]
			{
				','
			});
			if (array.Length != 0)
			{
				for (int i = 0; i < array.Length; i++)
				{
					// Example: with parts "p,q", where "p" matches two entries and "q" one, value2
					// becomes 1, 2, 3 joined by LookupString95, and the result is the leading
					// value, the separator, then that list.
					if (array[i].IndexOf(StringTable.LO()) >= 0)
					{
						value = StringTable.LQ();
					}
					else
					{
						foreach (KeyValuePair<string, JToken> keyValuePair in ba)
						{
							string value3 = ((JObject)keyValuePair.Value)[StringTable.Lq()].ToString();
							if (array[i].IndexOf(value3) >= 0)
							{
								num++;
								if (value2 == StringTable.LookupString23())
								{
									value2 = num.ToString();
								}
								else
								{
									value2 = value2 + StringTable.LookupString95() + num.ToString();
								}
							}
						}
					}
				}
			}
			// If no entry matched, only the leading value is returned: LookupString23 by default,
			// or LQ if some part contained LO.
			if (value2 != StringTable.LookupString23())
			{
				text = value + StringTable.LookupString95() + value2;
			}
			else
			{
				text = value;
			}
			return text;
		}

		/// <summary>
		/// Reads file ba. Content equal to the LR sentinel yields LQ. Anything else must parse as a
		/// JSON object, whose entries are matched against the comma list bb by BuildBitNameList.
		/// </summary>
		private string ReadRegisterRange(string ba, string bb)
		{
			string result = StringTable.LookupString23();
			string text = File.ReadAllText(ba);
			if (text != StringTable.LR())
			{
				JObject jobject = JObject.Parse(text);
				result = BuildBitNameList(jobject, bb);
			}
			else
			{
				result = StringTable.LQ();
			}
			return result;
		}
		
		/// <summary>
		/// Writes one row per device in bc, starting at row ba. Columns 0-5 come from the device
		/// object in file bd, and 6-8 come from the entry with the same key in file be. Any
		/// exception is logged and ends the section, returning the row index reached, and rows
		/// already created stay in the sheet.
		/// </summary>
		private int WriteDeviceRows(int ba, ISheet bb, JObject bc, string bd, string be)
		{
			try
			{
				string path = BasePath + StringTable.LookupString1170();
				using (IEnumerator<KeyValuePair<string, JToken>> enumerator = bc.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						KeyValuePair<string, JToken> keyValuePair = enumerator.Current;
						IRow row = bb.CreateRow(ba);
						string key = keyValuePair.Key;
						row.CreateCell(0).SetCellValue(keyValuePair.Value[StringTable.EM()].ToString());
						JObject jobject = LoadDeviceObject(bd, key);
						row.CreateCell(1).SetCellValue(jobject[StringTable.Em()].ToString());
						row.CreateCell(2).SetCellValue((double)Convert.ToInt32(jobject[StringTable.EN()]));
						row.CreateCell(3).SetCellValue((double)Convert.ToInt32(jobject[StringTable.kX()]));
						row.CreateCell(4).SetCellValue((double)Convert.ToInt32(jobject[StringTable.EO()]));
						row.CreateCell(5).SetCellValue((double)Convert.ToInt32(jobject[StringTable.Eo()]));
						// File be is parsed for each device with no LR sentinel check, so its
						// content must be a JSON object or the catch ends the section.
						JObject jobject2 = JObject.Parse(File.ReadAllText(be));
						if (jobject2.Count > 0)
						{
							foreach (KeyValuePair<string, JToken> keyValuePair2 in jobject2)
							{
								if (keyValuePair2.Key != key)
								{
									continue;
								}
								JObject jobject3 = (JObject)keyValuePair2.Value;
								// Only the entry whose key matches the device writes cells 6 to 8
								// of its row.
								row.CreateCell(6).SetCellValue((double)Convert.ToInt16(jobject3[StringTable.EP()]));
								row.CreateCell(7).SetCellValue((double)Convert.ToInt16(jobject3[StringTable.Ep()]));
								string ba2 = jobject3[StringTable.Ln()].ToString();
								string ba3 = ReadRegisterRange(path, ba2);
								// A result holding the separator is a list and, like the empty
								// default, is written as text.
								// Anything else is parsed as Int16, which throws on non-numeric
								// text or values above 32767, and the catch then ends the whole
								// section.
								if (ba3.IndexOf(StringTable.LookupString95()) >= 0 || ba3 == StringTable.LookupString23())
								{
									row.CreateCell(8).SetCellValue(ba3);
								}
								else
								{
									row.CreateCell(8).SetCellValue((double)Convert.ToInt16(ba3));
								}
							}
						}
						else
						{
							// An empty object in be gives every device the fixed values 1000 and 0
							// plus the LO register list. A non-empty be with no matching key
							// leaves cells 6-8 blank.
							row.CreateCell(6).SetCellValue((double)Convert.ToInt16(1000));
							row.CreateCell(7).SetCellValue((double)Convert.ToInt16(0));
							string ba4 = ReadRegisterRange(path, StringTable.LO());
							row.CreateCell(8).SetCellValue(ba4);
						}
						ba++;
					}
				}
				// This extra increment leaves one empty row after the last device. It is skipped
				// when an exception is thrown.
				ba++;
			}
			catch (Exception ex)
			{
				LogError(ex.Message);
			}
			return ba;
		}
		
		/// <summary>
		/// Each header goes into column i of row ba. Every cell gets its own font and style from
		/// WriteStyledHeaderCell.
		/// </summary>
		private void WriteHeaderCells(IRow ba, IWorkbook bb, List<string> bc)
		{
			for (int i = 0; i < bc.Count<string>(); i++)
			{
				WriteStyledHeaderCell(ba, i, bc[i], bb);
			}
		}
		
		/// <summary>
		/// Returns the object stored under key bb in file ba. Content equal to the LR sentinel, or
		/// a missing key, gives a new empty JObject, so callers that iterate it write no rows. A
		/// missing file throws from File.ReadAllText, and a non-object value under bb throws
		/// InvalidCastException.
		/// </summary>
		private JObject LoadDeviceObject(string ba, string bb)
		{
			string text = File.ReadAllText(ba);
			JObject jobject = new JObject();
			if (text != StringTable.LR())
			{
				JObject jobject2 = JObject.Parse(text);
				if (jobject2.ContainsKey(bb))
				{
					jobject = (JObject)jobject2[bb];
				}
			}
			return jobject;
		}
		
		/// <summary>
		/// Adds a sheet named Lr with four header cells, then a fixed row (0, LO, Ls, 1883)
		/// followed by one row per entry in the LookupString1170 file. flag makes sure the fixed
		/// row is written once in each path: before the first entry, after an empty object, or
		/// alone when the content is the LR sentinel.
		/// </summary>
		private IWorkbook FillRegisterSheet(IWorkbook ba)
		{
			bool flag = true;
			int num = 1;
			try
			{
				ISheet sheet = ba.CreateSheet(StringTable.Lr());
				IRow ba2 = sheet.CreateRow(0);
				WriteStyledHeaderCell(ba2, 0, StringTable.EQ(), ba);
				WriteStyledHeaderCell(ba2, 1, StringTable.LS(), ba);
				WriteStyledHeaderCell(ba2, 2, StringTable.Em(), ba);
				WriteStyledHeaderCell(ba2, 3, StringTable.EN(), ba);
				string text = File.ReadAllText(BasePath + StringTable.LookupString1170());
				if (text != StringTable.LR())
				{
					foreach (KeyValuePair<string, JToken> keyValuePair in JObject.Parse(text))
					{
						string key = keyValuePair.Key;
						JObject jobject = (JObject)keyValuePair.Value;
						IRow row = sheet.CreateRow(num);

						// Example: with two entries, row 1 is the fixed row and rows 2 and 3 hold
						// the entries.
						if (flag)
						{
							row.CreateCell(0).SetCellValue(0);
							row.CreateCell(1).SetCellValue(StringTable.LO());
							row.CreateCell(2).SetCellValue(StringTable.Ls());
							row.CreateCell(3).SetCellValue(1883);
							flag = false;
							num++;
							// The entry itself then goes on the next row, not over the fixed row.
							row = sheet.CreateRow(num);
						}
						// Each entry key must convert to Int32. Otherwise the exception is logged
						// and the rest of the sheet is skipped, but the workbook is still
						// returned.
						row.CreateCell(0).SetCellValue((double)Convert.ToInt32(key));
						row.CreateCell(1).SetCellValue(jobject[StringTable.Lq()].ToString());
						row.CreateCell(2).SetCellValue(jobject[StringTable.Em()].ToString());
						row.CreateCell(3).SetCellValue((double)Convert.ToInt32(jobject[StringTable.EN()]));
						num++;
					}
					if (flag)
					{
						IRow row = sheet.CreateRow(num);
						row.CreateCell(0).SetCellValue(0);
						row.CreateCell(1).SetCellValue(StringTable.LO());
						row.CreateCell(2).SetCellValue(StringTable.Ls());
						row.CreateCell(3).SetCellValue(1883);
						num++;
					}
				}
				else
				{
					IRow row = sheet.CreateRow(num);
					row.CreateCell(0).SetCellValue(0);
					row.CreateCell(1).SetCellValue(StringTable.LO());
					row.CreateCell(2).SetCellValue(StringTable.Ls());
					row.CreateCell(3).SetCellValue(1883);
					num++;
				}
			}
			catch (Exception ex)
			{
				LogError(ex.Message);
			}
			return ba;
		}
		
		/// <summary>
		/// Writes text bc into column bb of row ba. A new bold, 11-point font named LookupString21
		/// and a new solid Grey25Percent cell style are created on every call.
		/// </summary>
		private static void WriteStyledHeaderCell(IRow ba, int bb, string bc, IWorkbook bd)
		{
			ICell cell = ba.CreateCell(bb);
			cell.SetCellValue(bc);
			IFont font = bd.CreateFont();
			font.Boldweight = (short)FontBoldWeight.Bold;
			font.FontHeightInPoints = 11.0;
			font.FontName = StringTable.LookupString21();
			ICellStyle cellStyle = bd.CreateCellStyle();
			cellStyle.FillForegroundColor = IndexedColors.Grey25Percent.Index;
			cellStyle.FillPattern = FillPattern.SolidForeground;
			cellStyle.SetFont(font);
			cell.CellStyle = cellStyle;
		}
		
		/// <summary>
		/// Names the file LT + mapped value + kN + ba + GE inside OutputDirectory, and names the
		/// sheet with the mapped value plus Lt. Each section gets the current row index, and
		/// between sections the index is advanced and a new row is created for the next header. The
		/// file is written last, so any exception before that logs and shows a message without
		/// creating a file. FileMode.Create overwrites an existing file.
		/// </summary>
		private void ExportWorkbook(string ba)
		{
			try
			{
				int num = 0;
				string ba2 = this.FindMappedValue(ba);
				string fileName = StringTable.LT() + ba2 + StringTable.kN() + ba + StringTable.GE();
				string text = Path.Combine(this.OutputDirectory, fileName);
				IWorkbook workbook = new XSSFWorkbook();
				ISheet sheet = workbook.CreateSheet(ba2 + StringTable.Lt());
				IRow row = sheet.CreateRow(num);
				num++;
				// BuildWorkbook returns both the workbook and the next row index, and both are
				// taken back.
				var flag = this.BuildWorkbook(workbook, sheet, row, num);
				num = flag.Item2;
				workbook = flag.Item1;
				num++;
				row = sheet.CreateRow(num);
				num = this.WriteDeviceSection(workbook, sheet, row, num);
				num++;
				row = sheet.CreateRow(num);
				var item = this.WriteScalingSection(workbook, sheet, row, num);
				num = item.Item2;
				workbook = item.Item1;
				num++;
				row = sheet.CreateRow(num);
				// The tuple returned here is not used. Its rows go into the same sheet as the
				// earlier sections.
				this.WriteOpcUaSheet(workbook, sheet, row, num);
				using(FileStream fileStream = new FileStream(text, FileMode.Create, FileAccess.Write))
				{
					workbook.Write(fileStream, false);
				}
			}
			catch (Exception ex)
			{
				LogError(ex.Message);
				this.ShowMessage(ex.Message, StringTable.LookupString23());
			}
		}
		
		/// <summary>
		/// Walks a three-level JSON object and, for each innermost object, counts the properties
		/// whose names start with LU, returning the largest count. Inner objects with 2 and 3 such
		/// properties give 3. LR sentinel content gives 0, and a non-object value at any level
		/// throws InvalidCastException.
		/// </summary>
		private int CountMaxProperties(string ba)
		{
			string value = File.ReadAllText(ba);
			int num = 0;
			if (value != StringTable.LR())
			{
				foreach (JProperty jproperty in JObject.Parse(value).Properties())
				{
					foreach (JProperty jproperty2 in ((JObject)jproperty.Value).Properties())
					{
						int num2 = 0;
						foreach (JProperty jproperty3 in ((JObject)jproperty2.Value).Properties())
						{
							if (jproperty3.Name.StartsWith(StringTable.LU()))
							{
								num2++;
								if (num2 > num)
								{
									num = num2;
								}
							}
						}
					}
				}
			}
			return num;
		}

		/// <summary>
		/// Returns the larger of the two values, or ba when they are equal.
		/// </summary>
		private int Maximum(int ba, int bb)
		{
			int result = 0;
			if (ba > bb)
			{
				result = ba;
			}
			else if (ba < bb)
			{
				result = bb;
			}
			else
			{
				result = ba;
			}
			return result;
		}
		
		/// <summary>
		/// Builds 15 fixed headers, then repeats the 4-header group once per bit slot. The slot
		/// count is the larger LU-property count of the Ly and LZ files, so 2 slots give 15 + 8 =
		/// 23 headers. The slot count is returned with the list.
		/// </summary>
		private ValueTuple<List<string>, int> BuildColumnHeaders()
		{
			List<string> list = new List<string>
			{
				StringTable.ES(),
				StringTable.EM(),
				StringTable.ew(),
				StringTable.eX(),
				StringTable.eY(),
				StringTable.ex(),
				StringTable.Lu(),
				StringTable.eZ(),
				StringTable.LV(),
				StringTable.Lv(),
				StringTable.jK(),
				StringTable.LW(),
				StringTable.Li(),
				StringTable.eZ(),
				StringTable.Lw()
			};
			List<string> list2 = new List<string>
			{
				StringTable.LX(),
				StringTable.Lx(),
				StringTable.eZ(),
				StringTable.LY()
			};
			string path = BasePath + StringTable.Ly();
			int num = CountMaxProperties(path);
			string path2 = BasePath + StringTable.LZ();
			int num2 = CountMaxProperties(path2);
			int num3 = Maximum(num, num2);
			List<string> list3 = new List<string>();
			list3.AddRange(list);
			for (int i = 0; i < num3; i++)
			{
				foreach (string item in list2)
				{
					list3.Add(item);
				}
			}
			return new ValueTuple<List<string>, int>(list3, num3);
		}

		/// <summary>
		/// Writes the headers into row bc, moves past that row, then appends the WriteNodeSection
		/// rows followed by the WriteNodeRows rows, passing the slot count on.
		/// </summary>
		private ValueTuple<IWorkbook, int> WriteOpcUaSheet(IWorkbook ba, ISheet bb, IRow bc, int bd)
		{
			ValueTuple<List<string>, int> tuple = BuildColumnHeaders();
			List<string> item = tuple.Item1;
			int item2 = tuple.Item2;
			WriteHeaderCells(bc, ba, item);
			bd++;
			bd = WriteNodeSection(ba, bb, bc, bd, item2);
			bd = WriteNodeRows(ba, bb, bc, bd, item2);
			return new ValueTuple<IWorkbook, int>(ba, bd);
		}
		
		/// <summary>
		/// Walks three files: top keys from kT, per key the objects in ky, and per object key the
		/// tags in kx. It writes one row per tag, with a node id built with prefix EK in column 8.
		/// The two special function texts add bit cells 9-14 from the LA file and scaling cells
		/// from 15 on from the La file.
		/// </summary>
		private int WriteNodeRows(IWorkbook ba, ISheet bb, IRow bc, int bd, int be)
		{
			string text = StringTable.EK();
			string path = BasePath + StringTable.kT();
			string path2 = BasePath + StringTable.ky();
			string path3 = BasePath + StringTable.kx();
			foreach (KeyValuePair<string, JToken> keyValuePair in JObject.Parse(File.ReadAllText(path)))
			{
				string key = keyValuePair.Key;
				foreach (KeyValuePair<string, JToken> keyValuePair2 in LoadDeviceObject(path2, key))
				{
					string key2 = keyValuePair2.Key;
					foreach (KeyValuePair<string, JToken> keyValuePair3 in LoadDeviceObject(path3, key2))
					{
						IRow row = bb.CreateRow(bd);
						_ = keyValuePair2.Key;
						row.CreateCell(0).SetCellValue(keyValuePair3.Value[StringTable.ES()].ToString());
						row.CreateCell(1).SetCellValue(keyValuePair2.Value[StringTable.EM()].ToString());
						string[] array = keyValuePair3.Key.Split(new char[]
						{
							'-'
						});
						row.CreateCell(2).SetCellValue(array[1]);
						int ba2 = Convert.ToInt32(keyValuePair3.Value[StringTable.kV()]);
						string text2 = converter.ModbusGroupNumberToFunction(ba2);
						row.CreateCell(3).SetCellValue(text2);
						int num = converter.ModbusGroupNumberToFunctionGroup(ba2);
						row.CreateCell(4).SetCellValue((double)num);
						row.CreateCell(5).SetCellValue((double)Convert.ToInt32(keyValuePair3.Value[StringTable.eY()]));
						row.CreateCell(6).SetCellValue(keyValuePair3.Value[StringTable.ey()].ToString());
						row.CreateCell(7).SetCellValue(keyValuePair3.Value[StringTable.eZ()].ToString());
						string text3 = converter.FunctionToTextNarrative(text2);
						string value = converter.OpcUaNodeId(text, key2, keyValuePair2.Value[StringTable.EM()].ToString(), text3, keyValuePair3.Value[StringTable.ES()].ToString());
						row.CreateCell(8).SetCellValue(value);
						if (text2 == StringTable.kZ() || text2 == StringTable.kz())
						{
							string path4 = BasePath + StringTable.LA();
							row = WriteBitCells(row, text, bd, path4, key2, keyValuePair3.Key, keyValuePair2.Value[StringTable.EM()].ToString(), text3);
							string path5 = BasePath + StringTable.La();
							row = WriteScalingCells(row, text, bd, path5, key2, keyValuePair3.Key, keyValuePair2.Value[StringTable.EM()].ToString(), text3, be);
						}
						bd++;
					}
				}
			}
			return bd;
		}
		
		/// <summary>
		/// Same row layout as WriteNodeRows, but devices come from the LD object of the LC file and
		/// tags from the Ld file. Node ids use prefix Ei, and the extra cells come from the Le and
		/// LF files.
		/// </summary>
		private int WriteNodeSection(IWorkbook ba, ISheet bb, IRow bc, int bd, int be)
		{
			string text = StringTable.Ei();
			JObject jobject = (JObject)JObject.Parse(File.ReadAllText(BasePath + StringTable.LC()))[StringTable.LD()];
			string path = BasePath + StringTable.Ld();
			foreach (KeyValuePair<string, JToken> keyValuePair in jobject)
			{
				string key = keyValuePair.Key;
				foreach (KeyValuePair<string, JToken> keyValuePair2 in LoadDeviceObject(path, key))
				{
					IRow row = bb.CreateRow(bd);
					row.CreateCell(0).SetCellValue(keyValuePair2.Value[StringTable.ES()].ToString());
					row.CreateCell(1).SetCellValue(keyValuePair.Value[StringTable.EM()].ToString());
					string[] array = keyValuePair2.Key.Split(new char[]
					{
						'-'
					});
					row.CreateCell(2).SetCellValue(array[1]);
					int ba2 = Convert.ToInt32(keyValuePair2.Value[StringTable.kV()]);
					string text2 = converter.ModbusGroupNumberToFunction(ba2);
					row.CreateCell(3).SetCellValue(text2);
					int num = converter.ModbusGroupNumberToFunctionGroup(ba2);
					row.CreateCell(4).SetCellValue((double)num);
					row.CreateCell(5).SetCellValue((double)Convert.ToInt32(keyValuePair2.Value[StringTable.eY()]));
					row.CreateCell(6).SetCellValue(keyValuePair2.Value[StringTable.ey()].ToString());
					row.CreateCell(7).SetCellValue(keyValuePair2.Value[StringTable.eZ()].ToString());
					string text3 = converter.FunctionToTextNarrative(text2);
					string value = converter.OpcUaNodeId(text, key, keyValuePair.Value[StringTable.EM()].ToString(), text3, keyValuePair2.Value[StringTable.ES()].ToString());
					row.CreateCell(8).SetCellValue(value);
					if (text2 == StringTable.kZ() || text2 == StringTable.kz())
					{
						string path2 = BasePath + StringTable.Le();
						row = WriteBitCells(row, text, bd, path2, key, keyValuePair2.Key, keyValuePair.Value[StringTable.EM()].ToString(), text3);
						string path3 = BasePath + StringTable.LF();
						row = WriteScalingCells(row, text, bd, path3, key, keyValuePair2.Key, keyValuePair.Value[StringTable.EM()].ToString(), text3, be);
					}
					bd++;
				}
			}
			return bd;
		}
		
		/// <summary>
		/// Finds the entry keyed bf in sub-object be of file bd. FindBitNames collects the
		/// LU-prefixed property names shared by entries with the same ES value. For each such name
		/// present on this entry, four values are appended: the property value, the number after
		/// its dash, the eZ value, and a node id.
		/// </summary>
		private IRow WriteScalingCells(IRow ba, string bb, int bc, string bd, string be, string bf, string bg, string bh, int bi)
		{
			string text = StringTable.LookupString23();
			JObject jobject = LoadDeviceObject(bd, be);
			List<string> list = new List<string>();
			foreach (KeyValuePair<string, JToken> keyValuePair in jobject)
			{
				if (bf == keyValuePair.Key)
				{
					string text2 = keyValuePair.Value[StringTable.ES()].ToString();
					List<string> list2 = FindBitNames(jobject, text2);
					for (int i = 0; i < list2.Count<string>(); i++)
					{
						string text3 = list2[i];
						if (keyValuePair.Value[text3] != null)
						{
							text = keyValuePair.Value[text3].ToString();
							list.Add(text);
							// A name such as "x-07" adds "7". A name with no dash, or with
							// non-numeric text after it, throws.
							int num = int.Parse(text3.Split(new char[]
							{
								'-'
							})[1]);
							list.Add(num.ToString());
							string text4 = keyValuePair.Value[StringTable.eZ()].ToString();
							list.Add(text4);
							string item = converter.ScalingAndBitwiseOpcUaNodeId(bb, be, bg, bh, text, StringTable.Lx());
							list.Add(item);
						}
					}
				}
				// Only the matching entry fills the list, so cells are written once. Group j lands
				// in cells 15+4j to 18+4j, which lines up with the repeated 4-header group from
				// BuildColumnHeaders. For example, two names fill cells 15-22.
				if (list.Count<string>() > 0)
				{
					for (int j = 0; j < list.Count<string>(); j++)
					{
						int num2 = 14 + j + 1;
						ba.CreateCell(num2).SetCellValue(list[j]);
					}
					list.Clear();
				}
			}
			return ba;
		}

		/// <summary>
		/// Returns the LU-prefixed property names of every entry whose ES value equals bb, in
		/// property order. Several entries sharing that ES value can repeat a name.
		/// </summary>
		private List<string> FindBitNames(JObject ba, string bb)
		{
			List<string> list = new List<string>();
			foreach (JProperty jproperty in ba.Properties())
			{
				JObject jobject = (JObject)jproperty.Value;
				if (jproperty.Value[StringTable.ES()].ToString() == bb)
				{
					foreach (JProperty jproperty2 in jobject.Properties())
					{
						string name = jproperty2.Name;
						if (name.StartsWith(StringTable.LU()))
						{
							list.Add(name);
						}
					}
				}
			}
			return list;
		}
		
		/// <summary>
		/// Fills cells 9-14 from the entry keyed bf in sub-object be of file bd. Unlike
		/// WriteScalingColumns, cells 10 and 11 join the raw text of the values with LH without
		/// integer conversion. Cell 14 holds a node id built with lA.
		/// </summary>
		private IRow WriteBitCells(IRow ba, string bb, int bc, string bd, string be, string bf, string bg, string bh)
		{
			foreach (KeyValuePair<string, JToken> keyValuePair in LoadDeviceObject(bd, be))
			{
				if (bf == keyValuePair.Key)
				{
					ba.CreateCell(9).SetCellValue(keyValuePair.Value[StringTable.Lz()].ToString());
					string value = keyValuePair.Value[StringTable.LG()].ToString();
					string value2 = keyValuePair.Value[StringTable.Lg()].ToString();
					string value3 = value + StringTable.LH() + value2;
					ba.CreateCell(10).SetCellValue(value3);
					string value4 = keyValuePair.Value[StringTable.Lh()].ToString();
					string value5 = keyValuePair.Value[StringTable.LI()].ToString();
					string value7 = string.Concat(value4, StringTable.LH(), value5);
					ba.CreateCell(11).SetCellValue(value7);
					ba.CreateCell(12).SetCellValue((double)Convert.ToInt32(keyValuePair.Value[StringTable.Li()]));
					ba.CreateCell(13).SetCellValue(keyValuePair.Value[StringTable.eZ()].ToString());
					string value6 = converter.ScalingAndBitwiseOpcUaNodeId(bb, be, bg, bh, keyValuePair.Value[StringTable.Lz()].ToString(), StringTable.lA());
					ba.CreateCell(14).SetCellValue(value6);
				}
			}
			return ba;
		}

		/// <summary>
		/// Writes the PrimaryHeaderRows headers into row bc, appends the AppendSimpleRows output
		/// from the kT file starting on the next row, then advances one more row before returning.
		/// </summary>
		private int WriteDeviceSection(IWorkbook ba, ISheet bb, IRow bc, int bd)
		{
			string path = BasePath + StringTable.kT();
			JObject.Parse(File.ReadAllText(path));
			WriteHeaderCells(bc, ba, PrimaryHeaderRows);
			bd++;
			bd = AppendSimpleRows(bd, bb, path);
			bd++;
			return bd;
		}
		
		/// <summary>
		/// Writes five headers into row bc, then appends the rows built by WriteRowsFromJson from
		/// the kT, ky and LB files starting on the next row. It returns the same workbook and the
		/// next free row index.
		/// </summary>
		private ValueTuple<IWorkbook, int> WriteScalingSection(IWorkbook ba, ISheet bb, IRow bc, int bd)
		{
			List<string> list = new List<string>
			{
				StringTable.EM(),
				StringTable.la(),
				StringTable.lB(),
				StringTable.En(),
				StringTable.EO()
			};
			string path = BasePath + StringTable.ky();
			string path2 = BasePath + StringTable.LB();
			string path3 = BasePath + StringTable.kT();
			WriteHeaderCells(bc, ba, list);
			bd++;
			bd = WriteRowsFromJson(bd, bb, path3, path, path2);
			return new ValueTuple<IWorkbook, int>(ba, bd);
		}
    }
}
