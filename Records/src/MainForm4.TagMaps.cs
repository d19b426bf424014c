/*
 * Turns a list of text lines into section lists, then writes JSON tag-map files built from
 * '$'-delimited rows. The three parse methods scan for marker lines and collect an endpoint or
 * column section, then a row section matched against those headers. They copy what they find into
 * form-level lists and stop after the row section. Each Is*ConfigValid pair receives those lists:
 * when both header and row lists are non-empty it runs every exporter for one section key and ANDs
 * the results, otherwise it falls back to a smaller export. Each Save* method groups entries under
 * field 0 of a row, keyed by the converter's function/address/length combination, and overwrites
 * its file with indented JSON. On any exception it shows and logs the message and returns false.
 */
using System.Runtime.InteropServices;
namespace Records
{
	public partial class MainForm4:System.Windows.Forms.Form
	{
		/// <summary>
		/// Returns the endpoint, header and item lists found in lines, in that order. Sections are
		/// located by marker substrings: Fv opens the endpoint section (ended by ne), ne opens the
		/// header section (ended by nf), and nf opens the item section, which is the last one read.
		/// </summary>
		public (System.Collections.Generic.List<string>,System.Collections.Generic.List<string>,System.Collections.Generic.List<string>) ParseOpcUaSections(System.Collections.Generic.List<string> lines)
		{
			System.Collections.Generic.List<string> endpoints=new System.Collections.Generic.List<string>();
			System.Collections.Generic.List<string> headers=new System.Collections.Generic.List<string>();
			System.Collections.Generic.List<string> items=new System.Collections.Generic.List<string>();
			try
			{
				// Count is taken again on every pass because the branches move index forward by
				// whole sections.
				if (System.Linq.Enumerable.Count(lines)>0)
				{
					// The loop's own index++ runs after a section jump, so scanning resumes one
					// line past the index that CollectNumberedLines returned.
					for (int index=0;index<System.Linq.Enumerable.Count(lines);index++)
					{
						// The Fv test comes first, so a line containing several markers is handled
						// as the endpoint marker.
						if (lines[index].IndexOf(App.Strings.StringTable.Fv())>=0)
						{
							// Steps over the marker line so that the collection starts at the
							// first line of the section.
							index++;
							(System.Collections.Generic.List<string>,int) endpointSection=CollectNumberedLines(index,lines,App.Strings.StringTable.ne());
							index=endpointSection.Item2;
							endpoints.AddRange(endpointSection.Item1);
						}
						else if (lines[index].IndexOf(App.Strings.StringTable.ne())>=0)
						{
							index++;
							(System.Collections.Generic.List<string>,int) headerSection=CollectNumberedLines(index,lines,App.Strings.StringTable.nf());
							index=headerSection.Item2;
							headers.AddRange(headerSection.Item1);
							// Appends the whole headers list gathered so far to the form-level
							// FunctionItemHeaders, not only this section's lines.
							FunctionItemHeaders.AddRange(headers);
						}
						else if (lines[index].IndexOf(App.Strings.StringTable.nf())>=0)
						{
							index++;
							// Items are matched against the headers collected up to this point, so
							// a header section appearing after the item marker has no effect on
							// them.
							items.AddRange(CollectMatchedEntries(index,lines,headers,App.Strings.StringTable.Ek()));
							FunctionItemNames.AddRange(items);
							// Stops scanning: any line after the item section is ignored,
							// including further markers.
							break;
						}
					}
				}
				else
				{
					// Empty input leaves all three returned lists empty and only shows a message.
					ShowMessage(emptyInputText,App.Strings.StringTable.LookupString23());
				}
			}
			catch (System.Exception ex)
			{
				// On failure the lists returned hold whatever was gathered before the exception,
				// and form-level lists may already have been extended.
				ShowMessage(ex.Message,App.Strings.StringTable.LookupString23());
				LogError(ex.Message);
			}
			return (endpoints,headers,items);
		}
		/// <summary>
		/// Uses the same scan as ParseOpcUaSections with different markers: Fv, then nF for details
		/// ended by ng, then ng for rows matched under key EK. Details go to BitwiseDetails and
		/// rows to NameIdRows.
		/// </summary>
		public (System.Collections.Generic.List<string>,System.Collections.Generic.List<string>,System.Collections.Generic.List<string>) ParseMqttSections(System.Collections.Generic.List<string> lines)
		{
			System.Collections.Generic.List<string> endpoints=new System.Collections.Generic.List<string>();
			System.Collections.Generic.List<string> details=new System.Collections.Generic.List<string>();
			System.Collections.Generic.List<string> rows=new System.Collections.Generic.List<string>();
			try
			{
				if (System.Linq.Enumerable.Count(lines)>0)
				{
					for (int index=0;index<System.Linq.Enumerable.Count(lines);index++)
					{
						if (lines[index].IndexOf(App.Strings.StringTable.Fv())>=0)
						{
							index++;
							(System.Collections.Generic.List<string>,int) endpointSection=CollectNumberedLines(index,lines,App.Strings.StringTable.nF());
							index=endpointSection.Item2;
							endpoints.AddRange(endpointSection.Item1);
						}
						else if (lines[index].IndexOf(App.Strings.StringTable.nF())>=0)
						{
							index++;
							(System.Collections.Generic.List<string>,int) detailSection=CollectNumberedLines(index,lines,App.Strings.StringTable.ng());
							index=detailSection.Item2;
							details.AddRange(detailSection.Item1);
							// Like the header branch above, this appends the full accumulated
							// details list.
							BitwiseDetails.AddRange(details);
						}
						else if (lines[index].IndexOf(App.Strings.StringTable.ng())>=0)
						{
							index++;
							// Rows are matched against the details collected before the ng marker
							// was reached.
							rows.AddRange(CollectMatchedEntries(index,lines,details,App.Strings.StringTable.EK()));
							NameIdRows.AddRange(rows);
							// Nothing after the row section is read.
							break;
						}
					}
				}
				else
				{
					ShowMessage(emptyInputText,App.Strings.StringTable.LookupString23());
				}
			}
			catch (System.Exception ex)
			{
				ShowMessage(ex.Message,App.Strings.StringTable.LookupString23());
				LogError(ex.Message);
			}
			return (endpoints,details,rows);
		}
		/// <summary>
		/// Reads only two sections, with no endpoint section: an nQ section ended by ng gives the
		/// columns, and the ng section gives rows matched under key Ei. It fills BitwiseColumns and
		/// BitwiseRows as side effects.
		/// </summary>
		public (System.Collections.Generic.List<string>,System.Collections.Generic.List<string>) ParseSectionPairs(System.Collections.Generic.List<string> lines)
		{
			System.Collections.Generic.List<string> columns=new System.Collections.Generic.List<string>();
			System.Collections.Generic.List<string> rows=new System.Collections.Generic.List<string>();
			try
			{
				if (System.Linq.Enumerable.Count(lines)>0)
				{
					for (int index=0;index<System.Linq.Enumerable.Count(lines);index++)
					{
						if (lines[index].IndexOf(App.Strings.StringTable.nQ())>=0)
						{
							index++;
							(System.Collections.Generic.List<string>,int) columnSection=CollectNumberedLines(index,lines,App.Strings.StringTable.ng());
							index=columnSection.Item2;
							columns.AddRange(columnSection.Item1);
							BitwiseColumns.AddRange(columns);
						}
						else if (lines[index].IndexOf(App.Strings.StringTable.ng())>=0)
						{
							index++;
							// Rows are matched against columns gathered so far, so an nQ block
							// must precede the ng marker to have any effect.
							rows.AddRange(CollectMatchedEntries(index,lines,columns,App.Strings.StringTable.Ei()));
							BitwiseRows.AddRange(rows);
							break;
						}
					}
				}
				else
				{
					ShowMessage(emptyInputText,App.Strings.StringTable.LookupString23());
				}
			}
			catch (System.Exception ex)
			{
				ShowMessage(ex.Message,App.Strings.StringTable.LookupString23());
				LogError(ex.Message);
			}
			return (columns,rows);
		}
		/// <summary>
		/// Chooses the export path. Only when both headers and items are non-empty does the full
		/// OPC UA export run; otherwise only ExportBaseFiles is called with the endpoints.
		/// </summary>
		private bool IsFullConfigValid(string path,System.Collections.Generic.List<string> endpoints,System.Collections.Generic.List<string> headers,System.Collections.Generic.List<string> items)
		{
			bool result=false;
			if (System.Linq.Enumerable.Count(headers)>0&&System.Linq.Enumerable.Count(items)>0)
			{
				result=IsOpcUaConfigValid(path,endpoints,headers,items);
			}
			else
			{
				result=ExportBaseFiles(path,endpoints);
			}
			return result;
		}
		/// <summary>
		/// Writes the complete file set for key Ek and returns true only if every write reported
		/// success.
		/// </summary>
		private bool IsOpcUaConfigValid(string path,System.Collections.Generic.List<string> endpoints,System.Collections.Generic.List<string> headers,System.Collections.Generic.List<string> items)
		{
			bool result=false;
			string sectionKey=App.Strings.StringTable.Ek();
			string filePath=App.Strings.StringTable.LookupString23();
			// Every exporter is called before any result is checked, so a failed write does not
			// stop the later ones; partial output can remain on disk.
			bool markerCreated=CreateMarkerFile(path);
			bool groupedSaved=ExportGroupedJson(path,endpoints,headers);
			bool basicSaved=ExportBasicJson(path,headers);
			// Each output file name is the path prefix with a fixed suffix appended, so path must
			// already end in whatever separator the suffixes expect.
			filePath=(path+App.Strings.StringTable.NN());
			bool subscriptionSaved=ExportSubscriptionJson(filePath,items);
			filePath=(path+App.Strings.StringTable.Nn());
			bool flagsSaved=SaveBooleanFlagsByFunction(filePath,items);
			// These default to true, so that when HasExtendedColumns skips the topic files the
			// overall result is not forced to false.
			bool topicsSaved=true;
			bool topicGroupChecked=true;
			if (!HasExtendedColumns)
			{
				filePath=(path+App.Strings.StringTable.NP());
				topicsSaved=SaveMqttTopics(filePath,sectionKey,items);
				// With key Ek, CheckMqttTopicGroup writes only its flag file and its checked file.
				topicGroupChecked=CheckMqttTopicGroup(path,sectionKey,items);
			}
			// The nested ifs form a plain AND of all seven results; reordering them changes
			// nothing.
			if (markerCreated)
			{
				if (groupedSaved)
				{
					if (flagsSaved)
					{
						if (basicSaved)
						{
							if (subscriptionSaved)
							{
								if (topicsSaved)
								{
									if (topicGroupChecked)
									{
										result=true;
									}
								}
							}
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Chooses the export path for the MQTT parse output: the full export runs only when both
		/// details and rows are non-empty, otherwise ExportNamedFiles runs with the endpoints.
		/// </summary>
		private bool IsReadConfigValid(string path,System.Collections.Generic.List<string> endpoints,System.Collections.Generic.List<string> details,System.Collections.Generic.List<string> rows)
		{
			bool result=false;
			if (System.Linq.Enumerable.Count(details)>0&&System.Linq.Enumerable.Count(rows)>0)
			{
				result=IsWriteConfigValid(path,endpoints,details,rows);
			}
			else
			{
				result=ExportNamedFiles(path,endpoints);
			}
			return result;
		}
		/// <summary>
		/// Writes the file set for key EK: nested and boolean JSON from the details, then six
		/// row-based files, plus topic files unless HasExtendedColumns is set. As above, every
		/// write runs and the result is their AND.
		/// </summary>
		private bool IsWriteConfigValid(string path,System.Collections.Generic.List<string> endpoints,System.Collections.Generic.List<string> details,System.Collections.Generic.List<string> rows)
		{
			bool result=false;
			string sectionKey=App.Strings.StringTable.EK();
			string filePath=App.Strings.StringTable.LookupString23();
			bool nestedSaved=ExportNestedJson(path,endpoints,details);
			bool flagJsonSaved=ExportBooleanJson(path,details);
			filePath=(path+App.Strings.StringTable.Nf());
			bool subscriptionSaved=ExportSubscriptionJson(filePath,rows);
			filePath=(path+App.Strings.StringTable.NI());
			bool functionFlagsSaved=SaveBooleanFlagsByFunction(filePath,rows);
			filePath=(path+App.Strings.StringTable.NL());
			bool flagsSaved=SaveBooleanFlags(filePath,rows);
			filePath=(path+App.Strings.StringTable.NG());
			bool fullMapSaved=SaveFullTagMap(filePath,rows);
			filePath=(path+App.Strings.StringTable.Nl());
			bool mapSaved=SaveTagMap(filePath,rows);
			filePath=(path+App.Strings.StringTable.NM());
			bool extrasSaved=SaveTagMapWithExtras(filePath,rows);
			bool topicsSaved=true;
			bool topicGroupChecked=true;
			if (!HasExtendedColumns)
			{
				filePath=(path+App.Strings.StringTable.Nj());
				topicsSaved=SaveMqttTopics(filePath,sectionKey,rows);
				// With key EK, CheckMqttTopicGroup also writes the nested, simple and both status
				// files.
				topicGroupChecked=CheckMqttTopicGroup(path,sectionKey,rows);
			}
			if (nestedSaved)
			{
				if (flagJsonSaved)
				{
					if (subscriptionSaved)
					{
						if (topicsSaved)
						{
							if (topicGroupChecked)
							{
								if (functionFlagsSaved)
								{
									if (flagsSaved)
									{
										if (fullMapSaved)
										{
											if (mapSaved)
											{
												if (extrasSaved)
												{
													result=true;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Falls back to CreateConfigFiles unless both the column and row lists are non-empty.
		/// </summary>
		private bool IsDeviceConfigValid(string path,System.Collections.Generic.List<string> columns,System.Collections.Generic.List<string> rows)
		{
			bool result=false;
			if (System.Linq.Enumerable.Count(columns)>0&&System.Linq.Enumerable.Count(rows)>0)
			{
				result=IsMqttConfigValid(path,columns,rows);
			}
			else
			{
				result=CreateConfigFiles(path);
			}
			return result;
		}
		/// <summary>
		/// Writes the file set for key Ei, beginning with device and node JSON from the columns.
		/// The rest follows IsWriteConfigValid with different file suffixes, and it returns true
		/// only if all writes succeed.
		/// </summary>
		private bool IsMqttConfigValid(string path,System.Collections.Generic.List<string> columns,System.Collections.Generic.List<string> rows)
		{
			bool result=false;
			string sectionKey=App.Strings.StringTable.Ei();
			string filePath=App.Strings.StringTable.LookupString23();
			bool deviceSaved=WriteDeviceJson(path,columns);
			bool nodeSaved=WriteNodeJson(path,columns);
			filePath=(path+App.Strings.StringTable.mX());
			bool subscriptionSaved=ExportSubscriptionJson(filePath,rows);
			filePath=(path+App.Strings.StringTable.mz());
			bool functionFlagsSaved=SaveBooleanFlagsByFunction(filePath,rows);
			filePath=(path+App.Strings.StringTable.Nc());
			bool flagsSaved=SaveBooleanFlags(filePath,rows);
			filePath=(path+App.Strings.StringTable.mx());
			bool fullMapSaved=SaveFullTagMap(filePath,rows);
			filePath=(path+App.Strings.StringTable.NE());
			bool mapSaved=SaveTagMap(filePath,rows);
			filePath=(path+App.Strings.StringTable.ND());
			bool extrasSaved=SaveTagMapWithExtras(filePath,rows);
			bool topicsSaved=true;
			bool topicGroupChecked=true;
			if (!HasExtendedColumns)
			{
				filePath=(path+App.Strings.StringTable.NB());
				topicsSaved=SaveMqttTopics(filePath,sectionKey,rows);
				topicGroupChecked=CheckMqttTopicGroup(path,sectionKey,rows);
			}
			if (deviceSaved)
			{
				if (nodeSaved)
				{
					if (subscriptionSaved)
					{
						if (topicsSaved)
						{
							if (topicGroupChecked)
							{
								if (functionFlagsSaved)
								{
									if (flagsSaved)
									{
										if (fullMapSaved)
										{
											if (mapSaved)
											{
												if (extrasSaved)
												{
													result=true;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Builds a device→key→entry map from rows whose function word is MW or Mw and whose row
		/// has more than nine fields. Each entry holds the length, name, address and the
		/// LookupString23 comment, plus a true flag for each set bit column.
		/// </summary>
		private bool SaveTagMapWithExtras(string path,System.Collections.Generic.List<string> rows)
		{
			bool saved=false;
			try
			{
				Newtonsoft.Json.Linq.JObject tree=new Newtonsoft.Json.Linq.JObject();
				string json;
				foreach (string row in rows)
				{
					// Row layout used throughout: 0 device, 1 group, 2 name, 3 address, 4
					// function, 6 length, 9–14 settings, 15 onward bit columns; a short row throws
					// and the whole file is not written.
					string[] fields=row.Split('$');
					string device=fields[0];
					string name=fields[2];
					string address=fields[3];
					string function=fields[4];
					string functionWord=converter.FunctionToWord(function);
					if (functionWord==App.Strings.StringTable.MW()||functionWord==App.Strings.StringTable.Mw())
					{
						// A non-numeric length field throws FormatException here, which also
						// aborts the whole file.
						int length=int.Parse(fields[6]);
						string key=converter.FunctionCodeDataTypeAddressCombination(functionWord,address,length);
						if (fields.Length>9)
						{
							string comment=App.Strings.StringTable.LookupString23();
							Newtonsoft.Json.Linq.JObject created=new Newtonsoft.Json.Linq.JObject();
							created.Add(App.Strings.StringTable.eY(),length);
							created.Add(App.Strings.StringTable.ES(),name);
							created.Add(App.Strings.StringTable.ew(),address);
							created.Add(App.Strings.StringTable.eZ(),comment);
							Newtonsoft.Json.Linq.JObject entry=created;
							// Bit columns start at field 15, so field 15 becomes bit 0 and field
							// 17 bit 2. Rows with 10 to 15 fields get an entry with no bit keys.
							for (int bitIndex=15;bitIndex<fields.Length;bitIndex++)
							{
								// Only columns whose text differs from the LookupString23 value
								// produce a key, and the value stored is always true rather than
								// the column text.
								if (fields[bitIndex]!=App.Strings.StringTable.LookupString23())
								{
									string bitKey=string.Format(App.Strings.StringTable.Mx(),bitIndex-15);
									bool bitSet=true;
									entry.Add(bitKey,bitSet);
								}
							}
							// The first row for a device creates its object. A second row with the
							// same key under one device makes JObject.Add throw, so the save fails
							// and no file is written.
							if (tree.ContainsKey(device))
							{
								((Newtonsoft.Json.Linq.JObject)tree[device]).Add(new Newtonsoft.Json.Linq.JProperty(key,entry));
							}
							else
							{
								tree.Add(new Newtonsoft.Json.Linq.JProperty(device,new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty(key,entry))));
							}
						}
					}
				}
				// The file is written only after every row is processed, so a failure leaves any
				// existing file untouched.
				json=Newtonsoft.Json.JsonConvert.SerializeObject(tree,Newtonsoft.Json.Formatting.Indented);
				System.IO.File.WriteAllText(path,json);
				saved=true;
			}
			catch (System.Exception ex)
			{
				saved=false;
				ShowMessage(ex.Message,App.Strings.StringTable.LookupString23());
				LogError(ex.Message);
			}
			return saved;
		}
		/// <summary>
		/// Same map as SaveTagMapWithExtras, but it takes every MW/Mw row regardless of field count
		/// and stores each bit column's text instead of true.
		/// </summary>
		private bool SaveTagMap(string path,System.Collections.Generic.List<string> rows)
		{
			bool saved=false;
			try
			{
				Newtonsoft.Json.Linq.JObject tree=new Newtonsoft.Json.Linq.JObject();
				string json;
				foreach (string row in rows)
				{
					string[] fields=row.Split('$');
					string device=fields[0];
					string name=fields[2];
					string address=fields[3];
					string function=fields[4];
					string functionWord=converter.FunctionToWord(function);
					if (functionWord==App.Strings.StringTable.MW()||functionWord==App.Strings.StringTable.Mw())
					{
						int length=int.Parse(fields[6]);
						string key=converter.FunctionCodeDataTypeAddressCombination(functionWord,address,length);
						string comment=App.Strings.StringTable.LookupString23();
						Newtonsoft.Json.Linq.JObject created=new Newtonsoft.Json.Linq.JObject();
						created.Add(App.Strings.StringTable.eY(),length);
						created.Add(App.Strings.StringTable.ES(),name);
						created.Add(App.Strings.StringTable.ew(),address);
						created.Add(App.Strings.StringTable.eZ(),comment);
						Newtonsoft.Json.Linq.JObject entry=created;
						// The for condition already skips rows shorter than 16 fields, so this
						// test changes nothing for them.
						if (fields.Length>=15)
						{
							for (int bitIndex=15;bitIndex<fields.Length;bitIndex++)
							{
								if (fields[bitIndex]!=App.Strings.StringTable.LookupString23())
								{
									string bitKey=string.Format(App.Strings.StringTable.Mx(),bitIndex-15);
									entry.Add(bitKey,fields[bitIndex]);
								}
							}
						}
						if (tree.ContainsKey(device))
						{
							((Newtonsoft.Json.Linq.JObject)tree[device]).Add(new Newtonsoft.Json.Linq.JProperty(key,entry));
						}
						else
						{
							tree.Add(new Newtonsoft.Json.Linq.JProperty(device,new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty(key,entry))));
						}
					}
				}
				json=Newtonsoft.Json.JsonConvert.SerializeObject(tree,Newtonsoft.Json.Formatting.Indented);
				System.IO.File.WriteAllText(path,json);
				saved=true;
			}
			catch (System.Exception ex)
			{
				saved=false;
				ShowMessage(ex.Message,App.Strings.StringTable.LookupString23());
				LogError(ex.Message);
			}
			return saved;
		}
		/// <summary>
		/// Builds the full per-tag entry: length, name, range, label (MX prefix plus name), limits,
		/// option, enabled flag, comment and address. Fields 11–14 override the defaults only when
		/// field 10 reads as enabled and the row is long enough.
		/// </summary>
		private bool SaveFullTagMap(string path,System.Collections.Generic.List<string> rows)
		{
			bool saved=false;
			try
			{
				Newtonsoft.Json.Linq.JObject tree=new Newtonsoft.Json.Linq.JObject();
				string json;
				foreach (string row in rows)
				{
					string[] fields=row.Split('$');
					string device=fields[0];
					string name=fields[2];
					string address=fields[3];
					string function=fields[4];
					string functionWord=converter.FunctionToWord(function);
					string rangeStart=App.Strings.StringTable.LQ();
					string rangeEnd=App.Strings.StringTable.mM();
					string limitStart=App.Strings.StringTable.mm();
					string limitEnd=App.Strings.StringTable.mN();
					string option=App.Strings.StringTable.LQ();
					string comment=App.Strings.StringTable.LookupString23();
					string label=App.Strings.StringTable.MX()+name;
					if (functionWord==App.Strings.StringTable.MW()||functionWord==App.Strings.StringTable.Mw())
					{
						int length=int.Parse(fields[6]);
						string key=converter.FunctionCodeDataTypeAddressCombination(functionWord,address,length);
						// Field 10 is lowercased before conversion and is read for every MW/Mw
						// row, so such rows need at least 11 fields.
						bool enabled=converter.TextToBollinger(fields[10].ToLower());
						Newtonsoft.Json.Linq.JObject entry;
						// fields.Length-1>12 means at least 14 fields; the comment below reads
						// field 14.
						if (enabled&&fields.Length-1>12)
						{
							if (fields[11]!=App.Strings.StringTable.LookupString23())
							{
								// "a~b" sets the range start to a and the end to b. A single value
								// such as "100" keeps the LQ default start and sets the end to
								// 100.
								string[] rangeParts=fields[11].Split('~');
								if (rangeParts.Length>1)
								{
									rangeStart=rangeParts[0];
									rangeEnd=rangeParts[1];
								}
								else
								{
									rangeStart=App.Strings.StringTable.LQ();
									rangeEnd=rangeParts[0];
								}
							}
							if (fields[12]!=App.Strings.StringTable.LookupString23())
							{
								// A paired value splits like the range. A single value is parsed
								// as an integer: "5" (below 20) becomes the start with the mN
								// default end, while "50" becomes the end with the mm default
								// start. A non-integer single value throws and fails the save.
								string[] limitParts=fields[12].Split('~');
								if (limitParts.Length>1)
								{
									limitStart=limitParts[0];
									limitEnd=limitParts[1];
								}
								else if (int.Parse(limitParts[0])<20)
								{
									limitStart=limitParts[0];
									limitEnd=App.Strings.StringTable.mN();
								}
								else
								{
									limitStart=App.Strings.StringTable.mm();
									limitEnd=limitParts[0];
								}
							}
							if (fields[13]!=App.Strings.StringTable.LookupString23())
							{
								// A blank option field keeps the LQ default.
								option=fields[13];
							}
							// The comment is taken as-is, even when it matches the LookupString23
							// value.
							comment=fields[14];
						}
						Newtonsoft.Json.Linq.JObject created=new Newtonsoft.Json.Linq.JObject();
						created.Add(App.Strings.StringTable.eY(),length);
						created.Add(App.Strings.StringTable.ES(),name);
						created.Add(App.Strings.StringTable.LG(),rangeStart);
						created.Add(App.Strings.StringTable.Lg(),rangeEnd);
						created.Add(App.Strings.StringTable.Lz(),label);
						created.Add(App.Strings.StringTable.Lh(),limitStart);
						created.Add(App.Strings.StringTable.LI(),limitEnd);
						created.Add(App.Strings.StringTable.Li(),option);
						created.Add(App.Strings.StringTable.Lf(),enabled);
						created.Add(App.Strings.StringTable.eZ(),comment);
						created.Add(App.Strings.StringTable.ew(),address);
						entry=created;
						if (tree.ContainsKey(device))
						{
							((Newtonsoft.Json.Linq.JObject)tree[device]).Add(new Newtonsoft.Json.Linq.JProperty(key,entry));
						}
						else
						{
							tree.Add(new Newtonsoft.Json.Linq.JProperty(device,new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty(key,entry))));
						}
					}
				}
				json=Newtonsoft.Json.JsonConvert.SerializeObject(tree,Newtonsoft.Json.Formatting.Indented);
				System.IO.File.WriteAllText(path,json);
				saved=true;
			}
			catch (System.Exception ex)
			{
				saved=false;
				ShowMessage(ex.Message,App.Strings.StringTable.LookupString23());
				LogError(ex.Message);
			}
			return saved;
		}
		/// <summary>
		/// Writes one enabled flag per MW/Mw row, read from field 10, under the kv key; rows of
		/// other functions are left out.
		/// </summary>
		private bool SaveBooleanFlags(string path,System.Collections.Generic.List<string> rows)
		{
			bool saved=false;
			try
			{
				Newtonsoft.Json.Linq.JObject tree=new Newtonsoft.Json.Linq.JObject();
				string json;
				foreach (string row in rows)
				{
					string[] fields=row.Split('$');
					string device=fields[0];
					string address=fields[3];
					string function=fields[4];
					string functionWord=converter.FunctionToWord(function);
					if (functionWord==App.Strings.StringTable.MW()||functionWord==App.Strings.StringTable.Mw())
					{
						int length=int.Parse(fields[6]);
						string key=converter.FunctionCodeDataTypeAddressCombination(functionWord,address,length);
						bool enabled=converter.TextToBollinger(fields[10].ToLower());
						Newtonsoft.Json.Linq.JObject created=new Newtonsoft.Json.Linq.JObject();
						created.Add(App.Strings.StringTable.kv(),enabled);
						Newtonsoft.Json.Linq.JObject entry=created;
						if (tree.ContainsKey(device))
						{
							((Newtonsoft.Json.Linq.JObject)tree[device]).Add(new Newtonsoft.Json.Linq.JProperty(key,entry));
						}
						else
						{
							tree.Add(new Newtonsoft.Json.Linq.JProperty(device,new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty(key,entry))));
						}
					}
				}
				json=Newtonsoft.Json.JsonConvert.SerializeObject(tree,Newtonsoft.Json.Formatting.Indented);
				System.IO.File.WriteAllText(path,json);
				saved=true;
			}
			catch (System.Exception ex)
			{
				saved=false;
				ShowMessage(ex.Message,App.Strings.StringTable.LookupString23());
				LogError(ex.Message);
			}
			return saved;
		}
		/// <summary>
		/// Writes one kv flag per row under device and key, for all rows.
		/// </summary>
		private bool SaveBooleanFlagsByFunction(string path,System.Collections.Generic.List<string> rows)
		{
			bool saved=false;
			try
			{
				Newtonsoft.Json.Linq.JObject tree=new Newtonsoft.Json.Linq.JObject();
				string json;
				// Every row is written, whatever its function. Field 9 supplies the flag here, not
				// field 10 as in SaveBooleanFlags.
				foreach (string row in rows)
				{
					string[] fields=row.Split('$');
					string device=fields[0];
					string address=fields[3];
					string function=fields[4];
					string functionWord=converter.FunctionToWord(function);
					converter.FunctionToNumber(function);
					int length=int.Parse(fields[6]);
					string key=converter.FunctionCodeDataTypeAddressCombination(functionWord,address,length);
					// Rows need at least 10 fields here, because field 9 is read for every row.
					bool enabled=converter.TextToBollinger(fields[9].ToLower());
					Newtonsoft.Json.Linq.JObject created=new Newtonsoft.Json.Linq.JObject();
					created.Add(App.Strings.StringTable.kv(),enabled);
					Newtonsoft.Json.Linq.JObject entry=created;
					if (tree.ContainsKey(device))
					{
						((Newtonsoft.Json.Linq.JObject)tree[device]).Add(new Newtonsoft.Json.Linq.JProperty(key,entry));
					}
					else
					{
						tree.Add(new Newtonsoft.Json.Linq.JProperty(device,new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty(key,entry))));
					}
				}
				json=Newtonsoft.Json.JsonConvert.SerializeObject(tree,Newtonsoft.Json.Formatting.Indented);
				System.IO.File.WriteAllText(path,json);
				saved=true;
			}
			catch (System.Exception ex)
			{
				saved=false;
				ShowMessage(ex.Message,App.Strings.StringTable.LookupString23());
				LogError(ex.Message);
			}
			return saved;
		}
		/// <summary>
		/// Writes subscribe and publish topic entries for every row. The topic text comes from the
		/// converter using sectionKey, group, name, address, device and function, with both levels
		/// set to 2 and both flags false.
		/// </summary>
		private bool SaveMqttTopics(string path,string sectionKey,System.Collections.Generic.List<string> rows)
		{
			bool saved=false;
			try
			{
				Newtonsoft.Json.Linq.JObject tree=new Newtonsoft.Json.Linq.JObject();
				string json;
				foreach (string row in rows)
				{
					string[] fields=row.Split('$');
					string device=fields[0];
					string group=fields[1];
					string name=fields[2];
					string address=fields[3];
					string function=fields[4];
					string functionWord=converter.FunctionToWord(function);
					int length=int.Parse(fields[6]);
					string key=converter.FunctionCodeDataTypeAddressCombination(functionWord,address,length);
					string subscribeTopic=converter.Mqtt_SubscribeTopicTextCombination(sectionKey,group,name,address,device,function);
					string publishTopic=converter.Mqtt_PublishTopicTextCombination(sectionKey,group,name,address,device,function);
					int subscribeLevel=2;
					int publishLevel=2;
					bool subscribeFlag=false;
					bool publishFlag=false;
					Newtonsoft.Json.Linq.JObject created=new Newtonsoft.Json.Linq.JObject();
					created.Add(App.Strings.StringTable.FP(),subscribeTopic);
					created.Add(App.Strings.StringTable.Fo(),publishTopic);
					created.Add(App.Strings.StringTable.Fm(),subscribeLevel);
					created.Add(App.Strings.StringTable.FN(),publishLevel);
					created.Add(App.Strings.StringTable.Fn(),subscribeFlag);
					created.Add(App.Strings.StringTable.LM(),publishFlag);
					Newtonsoft.Json.Linq.JObject entry=created;
					if (tree.ContainsKey(device))
					{
						((Newtonsoft.Json.Linq.JObject)tree[device]).Add(new Newtonsoft.Json.Linq.JProperty(key,entry));
					}
					else
					{
						tree.Add(new Newtonsoft.Json.Linq.JProperty(device,new Newtonsoft.Json.Linq.JObject(new Newtonsoft.Json.Linq.JProperty(key,entry))));
					}
				}
				json=Newtonsoft.Json.JsonConvert.SerializeObject(tree,Newtonsoft.Json.Formatting.Indented);
				System.IO.File.WriteAllText(path,json);
				saved=true;
			}
			catch (System.Exception ex)
			{
				saved=false;
				ShowMessage(ex.Message,App.Strings.StringTable.LookupString23());
				LogError(ex.Message);
			}
			return saved;
		}
		/// <summary>
		/// Picks a file set by sectionKey. For Ei and EK it writes nested, simple, two status,
		/// checked and flag files. For Ek it writes only the flag and checked files. Any other key
		/// leaves both paths at their initial LookupString23 values.
		/// </summary>
		private bool CheckMqttTopicGroup(string path,string sectionKey,System.Collections.Generic.List<string> rows)
		{
			bool result=false;
			string simpleFile=App.Strings.StringTable.LookupString23();
			string flagFile=App.Strings.StringTable.LookupString23();
			string statusFile=App.Strings.StringTable.LookupString23();
			string secondStatusFile=App.Strings.StringTable.LookupString23();
			string nestedFile=App.Strings.StringTable.LookupString23();
			string checkedFile=App.Strings.StringTable.LookupString23();
			bool isFirstSection=false;
			bool isDeviceSection=false;
			bool nestedSaved=false;
			bool simpleSaved=false;
			bool statusSaved=false;
			bool secondStatusSaved=false;
			bool flagSaved=false;
			bool pathValid=false;
			if (sectionKey==App.Strings.StringTable.Ei())
			{
				simpleFile=(path+App.Strings.StringTable.NC());
				flagFile=(path+App.Strings.StringTable.Na());
				statusFile=(path+App.Strings.StringTable.my());
				secondStatusFile=(path+App.Strings.StringTable.mZ());
				nestedFile=(path+App.Strings.StringTable.mY());
				// The nested file is written inside the branch, before the simple and status files
				// that are written below.
				nestedSaved=SaveNestedJsonFile(sectionKey,nestedFile,rows);
				isFirstSection=true;
				checkedFile=(path+App.Strings.StringTable.NA());
			}
			else if (sectionKey==App.Strings.StringTable.EK())
			{
				simpleFile=(path+App.Strings.StringTable.Nk());
				flagFile=(path+App.Strings.StringTable.NJ());
				statusFile=(path+App.Strings.StringTable.NH());
				secondStatusFile=(path+App.Strings.StringTable.Nh());
				nestedFile=(path+App.Strings.StringTable.Ng());
				nestedSaved=SaveNestedJsonFile(sectionKey,nestedFile,rows);
				isDeviceSection=true;
				checkedFile=(path+App.Strings.StringTable.Ni());
			}
			else if (sectionKey==App.Strings.StringTable.Ek())
			{
				flagFile=(path+App.Strings.StringTable.No());
				checkedFile=(path+App.Strings.StringTable.NO());
			}
			if (isDeviceSection||isFirstSection)
			{
				simpleSaved=SaveSimpleJsonFile(simpleFile,rows);
				statusSaved=SaveStatusJsonFile(statusFile,rows);
				// Both status files get the same rows; only their suffixes differ.
				secondStatusSaved=SaveStatusJsonFile(secondStatusFile,rows);
			}
			// The checked file is written before the flag file, and both run whatever the earlier
			// results were.
			pathValid=IsFilePathValid(checkedFile);
			flagSaved=SaveFlagJsonFile(flagFile,rows);
			// For Ek, or any unknown key, only the flag and checked-file results count; the Ei/EK
			// branch also requires the four other writes to succeed.
			if (!isDeviceSection&&!isFirstSection)
			{
				if (flagSaved)
				{
					if (pathValid)
					{
						result=true;
					}
				}
			}
			else if (simpleSaved)
			{
				if (nestedSaved)
				{
					if (statusSaved)
					{
						if (secondStatusSaved)
						{
							if (flagSaved)
							{
								if (pathValid)
								{
									result=true;
								}
							}
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Its result is WriteBlankFile's: writing a blank file at path, not a pure check.
		/// </summary>
		private bool IsFilePathValid(string path)
		{
			return WriteBlankFile(path);
		}
		/// <summary>
		/// Counts the tags found as a case-insensitive substring of some candidate, after
		/// LookupString71 is replaced in both. Each tag counts at most once because of the break.
		/// Example: tags A, B, C with candidates matching A and C gives 2, so an expectedCount of 3
		/// returns false. Duplicate tags are each counted, and the result is true only on an exact
		/// match.
		/// </summary>
		private bool CountMatchingTags(System.Collections.Generic.List<string> candidates,System.Collections.Generic.List<string> tags,int expectedCount)
		{
			bool allFound=false;
			int foundCount=0;
			foreach (string tag in tags)
			{
				string cleanTag=tag.Replace(App.Strings.StringTable.LookupString71(),App.Strings.StringTable.LookupString23());
				foreach (string candidate in candidates)
				{
					if (candidate.Replace(App.Strings.StringTable.LookupString71(),App.Strings.StringTable.LookupString23()).IndexOf(cleanTag,System.StringComparison.OrdinalIgnoreCase)>=0)
					{
						foundCount++;
						break;
					}
				}
			}
			if (foundCount==expectedCount)
			{
				allFound=true;
			}
			return allFound;
		}
		/// <summary>
		/// Returns true when the file can be opened for exclusive read/write, and false when
		/// opening throws an IOException. That covers a file held by another process and also a
		/// missing file or folder, since those exceptions derive from IOException. Other
		/// exceptions, such as UnauthorizedAccessException, propagate to the caller.
		/// </summary>
		public bool IsFileInUse(string path)
		{
			System.IO.FileStream stream=null;
			try
			{
				stream=System.IO.File.Open(path,System.IO.FileMode.Open,System.IO.FileAccess.ReadWrite,System.IO.FileShare.None);
			}
			catch (System.IO.IOException)
			{
				return false;
			}
			finally
			{
				// The finally block closes the stream after a successful open, so the check does
				// not keep the file locked.
				if (stream!=null)
				{
					stream.Close();
				}
			}
			return true;
		}
	}
}
