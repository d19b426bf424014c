/*
 * Writes export files into a target folder from lists of '$'-separated text rows: some are JSON
 * documents built with Newtonsoft JObjects, and some are blank placeholder files. ExportCombined
 * picks between the full conditional set (ExportConditional) and the blank base set
 * (ExportBaseFiles). ExportAllFormats writes a parallel set under other file names. Each JSON
 * writer reads fields by position, groups them under a key field, and writes the whole file at
 * once. On any exception a writer shows the message, logs it and returns false. The composite
 * methods call every writer and return the AND of their results. MergeItemLists and
 * BuildConversionLines merge two row lists by their first field, ignoring case.
 */
using App.Strings;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.Formula.Functions;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using OpcUaAndMqttConvertInformation;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using SecurityLibrary;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using static Records.MainForm4;
using static OpcUaAndMqttConvertInformation.OpcUaAndMqttFunction;

namespace Records
{
	public partial class MainForm4 : Form
	{
		/// <summary>
		/// Creates fifteen blank files, one per name in the list, so the folder holds the full set
		/// of names before anything is filled in. Names are appended to folder by plain
		/// concatenation, so any separator has to come from folder or from the name.
		/// </summary>
		private bool ExportNamedFiles(string folder, List<string> items)
		{
			bool result = false;
			bool written = false;
			bool valid = true;
			try
			{
				var list = new List<string>
				{
					StringTable.nD(), StringTable.NF(), StringTable.Nf(), StringTable.Nj(), StringTable.Ni(), StringTable.NM(), StringTable.Nl(), StringTable.NL(), StringTable.NG(), StringTable.Nk(),
					StringTable.NJ(), StringTable.NH(), StringTable.Nh(), StringTable.NI(), StringTable.Ng()
				};
				foreach (string item in list)
				{
					string path = folder + item;
					WriteBlankFile(path);
				}
				// Set only after every file is written; an exception part way leaves the earlier
				// files in place and the rest unwritten.
				written = true;
			}
			catch (Exception ex)
			{
				result = false;
				ShowMessage(ex.Message, StringTable.LookupString23());
				LogError(ex.Message);
			}
			// valid is never changed, so the result depends only on whether the loop finished.
			if (written && valid)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Runs every JSON writer in turn, and a failure does not stop the later ones. Returns true
		/// only when all of them reported success.
		/// </summary>
		private bool ExportAllFormats(string folder, List<string> sections, List<string> points, List<string> tags, List<string> options)
		{
			bool result = false;
			string text = StringTable.EK();
			string text2 = StringTable.LookupString23();
			int num = 1;
			// The first two writers take the folder and add their own file name; the others get a
			// full path built just before each call.
			bool flag = ExportNestedJson(folder, sections, points);
			bool flag2 = ExportBooleanJson(folder, points);
			text2 = folder + StringTable.Nf();
			bool flag3 = ExportSubscriptionJson(text2, tags);
			text2 = folder + StringTable.Nj();
			bool flag4 = ExportDeviceJson(text2, text, tags);
			text2 = folder + StringTable.Ni();
			bool flag5 = ExportArrayJson(text2, points, options);
			text2 = folder + StringTable.NG();
			bool flag6 = SaveFullTagMap(text2, tags);
			text2 = folder + StringTable.NK();
			bool flag7 = SaveMqttTopics(text2, text, tags);
			// When HasExtendedColumns is set, the tag group file is skipped and counts as a
			// success.
			bool flag8 = true;
			if (!HasExtendedColumns)
			{
				flag8 = ExportTagGroup(folder, text, tags);
			}
			// num is fixed at 1, so this check reduces to the AND of the writer flags.
			if (num != 0 && flag && flag2 && flag3 && flag4 && flag5 && flag8 && flag6 && flag7)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Keeps the first row seen for each first field, ignoring case, taking first before
		/// second. Rows that are null, blank or have no '$' are dropped. For example, first
		/// ["a$1","b$2"] and second ["A$9","c"] give ["a$1","b$2"]: "A$9" loses to "a$1" and "c"
		/// has no second field.
		/// </summary>
		public static List<string> MergeItemLists(List<string> first, List<string> second)
		{
			// Each tuple keeps the trimmed key, the untouched original row and the trimmed second
			// field; only the original row is returned.
			List<(string Key, string Full, string Value)> list = new List<(string, string, string)>();
			if (first != null)
			{
				foreach (string item in first)
				{
					if (!string.IsNullOrWhiteSpace(item))
					{
						string[] array = item.Split('$');
						if (array.Length >= 2)
						{
							list.Add((array[0].Trim(), item, array[1].Trim()));
						}
					}
				}
			}
			if (second != null)
			{
				foreach (string item2 in second)
				{
					if (!string.IsNullOrWhiteSpace(item2))
					{
						string[] array2 = item2.Split('$');
						if (array2.Length >= 2)
						{
							list.Add((array2[0].Trim(), item2, array2[1].Trim()));
						}
					}
				}
			}
			// GroupBy keeps groups in order of first appearance, so output order follows the first
			// occurrence of each key.
			return list.GroupBy(x => x.Key, StringComparer.OrdinalIgnoreCase).Select(g => g.First().Full).ToList();
		}

		/// <summary>
		/// Parses both lists into ConvertRecord objects, merges records that share a first field
		/// (ignoring case), and turns each merged record back into one line. The six values are
		/// joined with StringTable.LookupString71() as separator.
		/// </summary>
		public static List<string> BuildConversionLines(List<string> first, List<string> second)
		{
			List<string> list = new List<string>();
			List<ConvertRecord> list2 = new List<ConvertRecord>();
			if (first != null)
			{
				foreach (string item in first)
				{
					ConvertRecord record = ParseConversionItem(item);
					if (record != null)
					{
						list2.Add(record);
					}
				}
			}
			if (second != null)
			{
				foreach (string item2 in second)
				{
					ConvertRecord record2 = ParseConversionItem(item2);
					if (record2 != null)
					{
						list2.Add(record2);
					}
				}
			}
			// Every record with the same key, from either list, lands in one group.
			// BuildGroupedItem collapses the group into a single record.
			foreach (ConvertRecord item3 in from g in list2.GroupBy((ConvertRecord x) => x.A(), StringComparer.OrdinalIgnoreCase)
				select BuildGroupedItem(g))
			{
				list.Add(item3.A() + StringTable.LookupString71() + item3.a() + StringTable.LookupString71() + item3.B() + StringTable.LookupString71() + item3.b() + StringTable.LookupString71() + item3.C() + StringTable.LookupString71() + item3.c());
			}
			return list;
		}

		/// <summary>
		/// Returns null for blank lines and for lines with fewer than five '$' fields. Callers skip
		/// those, so bad rows vanish silently instead of failing the export.
		/// </summary>
		private static ConvertRecord ParseConversionItem(string line)
		{
			if (string.IsNullOrWhiteSpace(line))
			{
				return null;
			}
			string[] array = line.Split('$');
			if (array.Length < 5)
			{
				return null;
			}
			ConvertRecord record = new ConvertRecord();
			record.A(array[0].Trim());
			record.a(array[1].Trim());
			record.B(array[2].Trim());
			record.b(array[3].Trim());
			record.C(array[4].Trim());
			// The sixth field is optional. When it is missing, StringTable.nA() is stored instead;
			// any fields past the sixth are ignored.
			record.c((array.Length > 5) ? array[5].Trim() : StringTable.nA());
			return record;
		}

		/// <summary>
		/// Builds one record per key. For each of the middle four values it takes the first
		/// non-blank one in group order, and falls back to the first record's value when all are
		/// blank. For example, first-list "X$$5$..." and second-list "x$7$5$..." merge to a second
		/// field of "7". The key keeps the casing of the first record.
		/// </summary>
		private static ConvertRecord BuildGroupedItem(IGrouping<string, ConvertRecord> group)
		{
			List<ConvertRecord> list = group.ToList();
			ConvertRecord record = new ConvertRecord();
			record.A(group.Key);
			record.a(list.FirstOrDefault((ConvertRecord x) => !string.IsNullOrWhiteSpace(x.a()))?.a() ?? list.First().a());
			record.B(list.FirstOrDefault((ConvertRecord x) => !string.IsNullOrWhiteSpace(x.B()))?.B() ?? list.First().B());
			record.b(list.FirstOrDefault((ConvertRecord x) => !string.IsNullOrWhiteSpace(x.b()))?.b() ?? list.First().b());
			record.C(list.FirstOrDefault((ConvertRecord x) => !string.IsNullOrWhiteSpace(x.C()))?.C() ?? list.First().C());
			// The last value is always copied from the first record, even when it is blank and a
			// later record has one.
			record.c(list.First().c());
			return record;
		}

		/// <summary>
		/// Needs every merged row to have at least seven '$' fields, and fields 2, 3, 5 and 6 must
		/// parse as integers. A shorter or non-numeric row throws, the handler reports it, and no
		/// file is written.
		/// </summary>
		private bool ExportConversionJson(List<string> first, List<string> second)
		{
			// Merging first drops repeated first fields, so a duplicate key from the second list
			// never reaches the JSON.
			List<string> list = MergeItemLists(first, second);
			bool result = false;
			try
			{
				JObject jObject = new JObject();
				foreach (string item in list)
				{
					string empty = StringTable.LookupString23();
					string[] array = item.Split('$');
					string text;
					// When SchemaName contains StringTable.jN(), the written value uses the fixed
					// StringTable.na() in place of the row's second field. The object key is
					// always the second field.
					if (SchemaName.ToString().IndexOf(StringTable.jN()) >= 0)
					{
						text = StringTable.na();
					}
					else
					{
						text = array[1];
					}
					empty = array[1];
					string value = StringTable.nB() + text;
					int value2 = int.Parse(array[2]);
					int value3 = int.Parse(array[3]);
					string value4 = array[4];
					int value5 = int.Parse(array[5]);
					int value6 = int.Parse(array[6]);
					JObject jObject2 = new JObject(new JProperty(StringTable.nb(), value), new JProperty(StringTable.Fk(), value2), new JProperty(StringTable.FL(), value3), new JProperty(StringTable.Fl(), value4), new JProperty(StringTable.FM(), value5), new JProperty(StringTable.Eo(), value6));
					// Rows sharing field 1 are merged into one object, and a later row overwrites
					// the earlier row's properties of the same name.
					if (jObject.ContainsKey(empty))
					{
						((JObject)jObject[empty]).Merge(jObject2);
					}
					else
					{
						jObject.Add(new JProperty(empty, jObject2));
					}
				}
				// The output path comes from StringTable.nC() alone, not from a folder argument.
				string path = StringTable.nC();
				string contents = JsonConvert.SerializeObject(jObject, Newtonsoft.Json.Formatting.Indented);
				File.WriteAllText(path, contents);
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
				ShowMessage(ex.Message, StringTable.LookupString23());
				LogError(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Builds a two-level object: each item's field 1 is a top-level key, and under it each
		/// matching entry row adds a child named by its field 0. That child holds the row's field 2
		/// under StringTable.EM(). An item with no matching rows still gets an empty object, so
		/// every key appears in the file.
		/// </summary>
		private bool ExportNestedJson(string folder, List<string> items, List<string> entries)
		{
			bool result = false;
			try
			{
				JObject jObject = new JObject();
				JObject jObject2 = new JObject();
				foreach (string item in items)
				{
					string[] array = item.Split('$');
					string text = StringTable.LookupString23();
					string text2 = StringTable.LookupString23();
					string text3 = array[1];
					// Which entry rows belong to the key depends on FilterRowsContaining; they are
					// read as '$' rows with at least three fields.
					List<string> list = FilterRowsContaining(entries, text3);
					if (list.Count() != 0)
					{
						foreach (string item2 in list)
						{
							string[] array2 = item2.Split('$');
							text = array2[0];
							text2 = array2[2];
							jObject2 = new JObject(new JProperty(StringTable.EM(), text2));
							// JObject.Add throws when the child name already exists under the key.
							// Two matching rows with the same field 0, or a repeated item key,
							// therefore fail the whole file.
							if (jObject.ContainsKey(text3))
							{
								((JObject)jObject[text3]).Add(new JProperty(text, jObject2));
							}
							else
							{
								jObject.Add(new JProperty(text3, new JObject(new JProperty(text, jObject2))));
							}
						}
						continue;
					}
					// Merging an empty object changes nothing, so a repeated key with no matches
					// keeps whatever children it already has.
					jObject2 = new JObject();
					if (jObject.ContainsKey(text3))
					{
						((JObject)jObject[text3]).Merge(jObject2);
					}
					else
					{
						jObject.Add(new JProperty(text3, jObject2));
					}
				}
				string path = folder + StringTable.nD();
				string contents = JsonConvert.SerializeObject(jObject, Newtonsoft.Json.Formatting.Indented);
				File.WriteAllText(path, contents);
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
				ShowMessage(ex.Message, StringTable.LookupString23());
				LogError(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Keyed by field 0, with integers from fields 3, 4 and 6 and a boolean from field 5. A row
		/// needs at least seven fields unless every field is "N/A".
		/// </summary>
		private bool ExportBooleanJson(string folder, List<string> items)
		{
			bool result = false;
			try
			{
				JObject jObject = new JObject();
				foreach (string item in items)
				{
					string[] array = item.Split('$');
					// A row made only of "N/A" fields is a placeholder and is skipped before any
					// parsing; a row with even one other value is parsed in full.
					if (array.All((string part) => part == "N/A"))
					{
						continue;
					}
					string text = array[0];
					int value = int.Parse(array[3]);
					int value2 = int.Parse(array[4]);
					// Field 5 is lower-cased before converter.TextToBollinger turns it into the
					// boolean.
					bool value3 = converter.TextToBollinger(array[5].ToLower());
					int value4 = int.Parse(array[6]);
					JObject jObject2 = new JObject(new JProperty(StringTable.kX(), value), new JProperty(StringTable.EO(), value2), new JProperty(StringTable.ER(), value3), new JProperty(StringTable.Lb(), value4));
					// A repeated field 0 merges into the existing object, so the last row's values
					// win.
					if (jObject.ContainsKey(text))
					{
						((JObject)jObject[text]).Merge(jObject2);
					}
					else
					{
						jObject.Add(new JProperty(text, jObject2));
					}
				}
				string path = folder + StringTable.NF();
				string contents = JsonConvert.SerializeObject(jObject, Newtonsoft.Json.Formatting.Indented);
				File.WriteAllText(path, contents);
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
				ShowMessage(ex.Message, StringTable.LookupString23());
				LogError(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Points and tags must both be non-empty for the JSON set; otherwise only blank base files
		/// are written. Null lists throw here, outside any handler.
		/// </summary>
		private bool ExportCombined(string folder, List<string> options, List<string> sections, List<string> points, List<string> tags)
		{
			bool result = false;
			if (points.Count() > 0 && tags.Count() > 0)
			{
				result = ExportConditional(folder, sections, points, tags, options);
			}
			else
			{
				result = ExportBaseFiles(folder, sections);
			}
			return result;
		}

		/// <summary>
		/// Writes seven blank files and then the marker file. Returns true only when both steps
		/// finish.
		/// </summary>
		private bool ExportBaseFiles(string folder, List<string> items)
		{
			bool result = false;
			bool flag = false;
			bool flag2 = true;
			bool flag3 = false;
			try
			{
				var list = new List<string>
				{
					StringTable.nD(), StringTable.Nm(), StringTable.NN(), StringTable.NP(), StringTable.NO(), StringTable.Nn(), StringTable.No()
				};
				foreach (string item in list)
				{
					string path = folder + item;
					WriteBlankFile(path);
				}
				flag = true;
				// The marker is written after the blanks, so a failed blank file leaves no marker.
				flag3 = CreateMarkerFile(folder);
			}
			catch (Exception ex)
			{
				ShowMessage(ex.Message, StringTable.LookupString23());
				LogError(ex.Message);
			}
			// flag2 is never changed, so the result rests on the blank files and the marker.
			if (flag2 && flag && flag3)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Writes the marker first and then the JSON set, under the same names that ExportBaseFiles
		/// leaves blank for nD, Nm, NN, NO and NP. Every step runs even after a failure, and the
		/// result is their AND.
		/// </summary>
		private bool ExportConditional(string folder, List<string> sections, List<string> points, List<string> tags, List<string> options)
		{
			bool result = false;
			string text = StringTable.Ek();
			string text2 = StringTable.LookupString23();
			int num = 1;
			// The marker is created before any JSON, so it exists even when a later writer fails.
			bool flag = CreateMarkerFile(folder);
			bool flag2 = ExportGroupedJson(folder, sections, points);
			bool flag3 = ExportBooleanBasic(folder, points);
			text2 = folder + StringTable.NN();
			bool flag4 = ExportSubscriptionJson(text2, tags);
			text2 = folder + StringTable.NO();
			bool flag5 = ExportMergedArrayJson(text2, points, options);
			text2 = folder + StringTable.NP();
			bool flag6 = ExportDeviceJson(text2, text, tags);
			// The tag group is written only without extended columns; otherwise that step counts
			// as done.
			bool flag7 = true;
			if (!HasExtendedColumns)
			{
				flag7 = ExportTagGroup(folder, text, tags);
			}
			if (num != 0 && flag && flag2 && flag3 && flag4 && flag5 && flag7 && flag6)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Builds one object per kept row, keyed by field 0, with integers from fields 5 and 6 and
		/// an array from field 7. Fields 5 and 6 are parsed for every row, skipped or not, so any
		/// non-numeric value aborts the whole file.
		/// </summary>
		private bool ExportMergedArrayJson(string path, List<string> items, List<string> options)
		{
			bool result = false;
			try
			{
				JObject jObject = new JObject();
				JArray jArray = new JArray();
				string text = StringTable.LookupString23();
				string text2 = StringTable.LookupString23();
				foreach (string item in items)
				{
					string[] array = item.Split('$');
					string text3 = array[0];
					int value = int.Parse(array[5]);
					int value2 = int.Parse(array[6]);
					string empty = StringTable.LookupString23();
					string empty2 = StringTable.LookupString23();
					// A row is kept only when both field 0 and field 1 differ from the last kept
					// row. For rows (A,x), (A,y), (B,x), (C,z), the first is kept, (A,y) is
					// skipped for the same key, (B,x) for the same second field, and (C,z) is
					// kept.
					if (text != text3 && text2 != array[1])
					{
						// BuildSelectionText turns field 7 and the options into comma-separated
						// text. Each comma-separated piece becomes one array element, unchanged.
						string[] array2 = BuildSelectionText(array[7], options).Split(',');
						jArray = new JArray(array2);
						text = text3;
						text2 = array[1];
						JObject content = new JObject(new JProperty(StringTable.EP(), value), new JProperty(StringTable.Ep(), value2), new JProperty(StringTable.mG(), empty), new JProperty(StringTable.mg(), empty2), new JProperty(StringTable.Ln(), jArray));
						if (jObject.ContainsKey(text3))
						{
							((JObject)jObject[text3]).Merge(content);
						}
						else
						{
							jObject.Add(new JProperty(text3, content));
						}
					}
				}
				string contents = JsonConvert.SerializeObject(jObject, Newtonsoft.Json.Formatting.Indented);
				File.WriteAllText(path, contents);
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
				ShowMessage(ex.Message, StringTable.LookupString23());
				LogError(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Has the same structure and duplicate rules as ExportNestedJson, but each child also
		/// carries the constant 1 under StringTable.Ek(). It writes to the same nD() name.
		/// </summary>
		private bool ExportGroupedJson(string folder, List<string> items, List<string> entries)
		{
			bool result = false;
			try
			{
				JObject jObject = new JObject();
				JObject jObject2 = new JObject();
				foreach (string item in items)
				{
					string[] array = item.Split('$');
					string text = StringTable.LookupString23();
					string text2 = StringTable.LookupString23();
					int num = 1;
					string text3 = array[1];
					List<string> list = FilterRowsContaining(entries, text3);
					if (list.Count() != 0)
					{
						foreach (string item2 in list)
						{
							string[] array2 = item2.Split('$');
							text = array2[0];
							text2 = array2[2];
							jObject2 = new JObject(new JProperty(StringTable.EM(), text2), new JProperty(StringTable.Ek(), num));
							if (jObject.ContainsKey(text3))
							{
								((JObject)jObject[text3]).Add(new JProperty(text, jObject2));
							}
							else
							{
								jObject.Add(new JProperty(text3, new JObject(new JProperty(text, jObject2))));
							}
						}
						continue;
					}
					jObject2 = new JObject();
					if (jObject.ContainsKey(text3))
					{
						((JObject)jObject[text3]).Merge(jObject2);
					}
					else
					{
						jObject.Add(new JProperty(text3, jObject2));
					}
				}
				string path = folder + StringTable.nD();
				string contents = JsonConvert.SerializeObject(jObject, Newtonsoft.Json.Formatting.Indented);
				File.WriteAllText(path, contents);
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
				ShowMessage(ex.Message, StringTable.LookupString23());
				LogError(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Writes the same Nm() file name as ExportBooleanBasic, with the same two properties per
		/// key.
		/// </summary>
		private bool ExportBasicJson(string folder, List<string> items)
		{
			bool result = false;
			try
			{
				JObject jObject = new JObject();
				foreach (string item in items)
				{
					string[] array = item.Split('$');
					// Same all-"N/A" rule as ExportBooleanJson; only fields 3 and 4 are written
					// here.
					if (array.All((string part) => part == "N/A"))
					{
						continue;
					}
					string text = array[0];
					int value = int.Parse(array[3]);
					int value2 = int.Parse(array[4]);
					JObject jObject2 = new JObject(new JProperty(StringTable.kX(), value), new JProperty(StringTable.EO(), value2));
					if (jObject.ContainsKey(text))
					{
						((JObject)jObject[text]).Merge(jObject2);
					}
					else
					{
						jObject.Add(new JProperty(text, jObject2));
					}
				}
				// Concatenated with folder, the same as the other writers in this class.
				string path = folder + StringTable.Nm();
				string contents = JsonConvert.SerializeObject(jObject, Newtonsoft.Json.Formatting.Indented);
				File.WriteAllText(path, contents);
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
				ShowMessage(ex.Message, StringTable.LookupString23());
				LogError(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Writes only fields 3 and 4 per key, yet still converts field 5 and parses field 6. A row
		/// therefore needs seven valid fields even though the last two never reach the file.
		/// </summary>
		private bool ExportBooleanBasic(string folder, List<string> items)
		{
			bool result = false;
			try
			{
				JObject jObject = new JObject();
				foreach (string item in items)
				{
					string[] array = item.Split('$');
					if (array.All((string part) => part == "N/A"))
					{
						continue;
					}
					string text = array[0];
					int value = int.Parse(array[3]);
					int value2 = int.Parse(array[4]);
					// The converted boolean and field 6 are computed but not added to the object;
					// a parse failure on them still fails the export.
					bool value3 = converter.TextToBollinger(array[5].ToLower());
					int value4 = int.Parse(array[6]);
					JObject jObject2 = new JObject(new JProperty(StringTable.kX(), value), new JProperty(StringTable.EO(), value2));
					if (jObject.ContainsKey(text))
					{
						((JObject)jObject[text]).Merge(jObject2);
					}
					else
					{
						jObject.Add(new JProperty(text, jObject2));
					}
				}
				string path = folder + StringTable.Nm();
				string contents = JsonConvert.SerializeObject(jObject, Newtonsoft.Json.Formatting.Indented);
				File.WriteAllText(path, contents);
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
				ShowMessage(ex.Message, StringTable.LookupString23());
				LogError(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Writes one blank file named by StringTable.Np() into folder. It is reused by both
		/// ExportBaseFiles and ExportConditional.
		/// </summary>
		private bool CreateMarkerFile(string folder)
		{
			bool result = false;
			try
			{
				string path = folder + StringTable.Np();
				WriteBlankFile(path);
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
				ShowMessage(ex.Message, StringTable.LookupString23());
				LogError(ex.Message);
			}
			return result;
		}

		/// <summary>
		/// Uses the same keep rule and output shape as ExportMergedArrayJson, but reads the
		/// integers from fields 7 and 8 and the selection from field 9. Rows therefore need at
		/// least ten fields.
		/// </summary>
		private bool ExportArrayJson(string path, List<string> items, List<string> options)
		{
			bool result = false;
			try
			{
				JObject jObject = new JObject();
				JArray jArray = new JArray();
				string text = StringTable.LookupString23();
				string text2 = StringTable.LookupString23();
				foreach (string item in items)
				{
					string[] array = item.Split('$');
					string text3 = array[0];
					// Parsed before the keep check, so skipped rows must also carry valid integers
					// here.
					int value = int.Parse(array[7]);
					int value2 = int.Parse(array[8]);
					string empty = StringTable.LookupString23();
					string empty2 = StringTable.LookupString23();
					// The first row is kept unless its fields 0 or 1 equal the starting values
					// taken from StringTable.LookupString23().
					if (text != text3 && text2 != array[1])
					{
						string[] array2 = BuildSelectionText(array[9], options).Split(',');
						jArray = new JArray(array2);
						text = text3;
						text2 = array[1];
						JObject content = new JObject(new JProperty(StringTable.EP(), value), new JProperty(StringTable.Ep(), value2), new JProperty(StringTable.mG(), empty), new JProperty(StringTable.mg(), empty2), new JProperty(StringTable.Ln(), jArray));
						if (jObject.ContainsKey(text3))
						{
							((JObject)jObject[text3]).Merge(content);
						}
						else
						{
							jObject.Add(new JProperty(text3, content));
						}
					}
				}
				string contents = JsonConvert.SerializeObject(jObject, Newtonsoft.Json.Formatting.Indented);
				File.WriteAllText(path, contents);
				result = true;
			}
			catch (Exception ex)
			{
				result = false;
				ShowMessage(ex.Message, StringTable.LookupString23());
				LogError(ex.Message);
			}
			return result;
		}
	}
}
