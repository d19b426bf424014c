using System;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using App.Strings;
using SecurityLibrary;

namespace Records
{
    public partial class MainForm4 : Form
    {
		private void ApplyUpdate(bool succeeded, int index, string payload)
		{
			CurrentItemName = hostList[index];

			this.AppendLog(CurrentItemName + StartFlagSuffix);
			this.AppendLog(CurrentItemName + FirstSectionKey);

			if (succeeded)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(
					new System.Threading.WaitCallback(this.ConnectToServer), payload);

				LastRunTimestamp = System.DateTime.Now.ToString(StringTable.LookupString355());
				Recorder.AppendRecord(CurrentSessionId, PendingItemKeys[index], hostList[index], StringTable.LookupString356(), OperatorName, LastRunTimestamp);

				// Blocks the calling thread for half a second before the done line is logged.
				System.Threading.Thread.Sleep(500);
				this.AppendLog(CurrentItemName + DoneFlagSuffix);
			}
			else
			{
				// On failure, only the start lines are logged and no done line follows.
				LastStatus = StringTable.LookupString651();
			}
		}

		public void SelectFile(string filter)
		{
			var dialog = new System.Windows.Forms.OpenFileDialog();
			dialog.Filter = filter;

			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// OutputDirectory receives the full file path, not its folder.
				selectedFilePath = dialog.FileName;
				dL = System.IO.Path.GetFileName(selectedFilePath);
				OutputDirectory = selectedFilePath;
				fileNameBox.Text = OutputDirectory;
				IsActive = true;
			}
			else
			{
				// On cancel, the previous path fields are left as they were.
				IsActive = false;
			}

			dialog.Dispose();
		}

		private void ApplyUpdateWithCheck(bool succeeded, int index, string payload)
		{
			CurrentItemName = hostList[index];

			this.AppendLog(CurrentItemName + StartFlagSuffix);
			this.AppendLog(CurrentItemName + FirstSectionKey);

			this.RefreshModeState(true, true);

			RetryUntilSuccess(StringTable.LookupString1582());

			FileCopier.A(OutputDirectory, PendingItemKeys[index]);

			string folder = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory,
				StringTable.LookupString1517(), StringTable.LookupString1583());
			this.LoadFolder(folder, StringTable.LookupString1584());

			var certificateFiles = DetectFiles();

			// The passed-in flag is replaced here, so its incoming value has no effect.
			succeeded = this.ValidateCertificates(certificateFiles.Item1, certificateFiles.Item2);

			if (succeeded)
			{
				succeeded = this.RunConversion(PendingItemKeys[index], certificateFiles.Item1, certificateFiles.Item2);
			}

			if (succeeded)
			{
				System.Threading.ThreadPool.QueueUserWorkItem(
					new System.Threading.WaitCallback(this.ConnectToServer), payload);

				LastRunTimestamp = System.DateTime.Now.ToString(StringTable.LookupString355());
				Recorder.AppendRecord(CurrentSessionId, PendingItemKeys[index], hostList[index], StringTable.LookupString356(), OperatorName, LastRunTimestamp);

				System.Threading.Thread.Sleep(500);
				this.AppendLog(CurrentItemName + DoneFlagSuffix);
			}
			else
			{
				LastStatus = StringTable.LookupString651();
			}
		}

		private bool SaveMappingXml(string sourcePath, string targetPath)
		{
			bool saved = false;

			int entryCount = 0;

			try
			{
				var document = new System.Xml.XmlDocument();

				var declaration = document.CreateXmlDeclaration(StringTable.LookupString1272(), StringTable.LookupString1273(), null);
				document.AppendChild(declaration);

				var root = document.CreateElement(StringTable.LookupString1301());
				List<Note> notes;

				notes = CheckRowsByKey.TryGetValue(StringTable.LookupString1179(), out var found)
					? found
					: null;

				for (int i = 0; i < notes.Count(); i++)
				{
					// One new id per note. Every item written for that note shares it.
					string entryId = GenerateRandomString(16);

					var element = document.CreateElement(StringTable.LookupString1585());

					entryCount = this.AppendLocalizedEntries(document, element, StringTable.LookupString433(), entryCount,
						notes[i].a(), notes[i].B(), notes[i].b(),
						notes[i].C(), entryId);

					root.AppendChild(element);
				}

				document.AppendChild(root);
				// OuterXml gives the document on a single line without indentation.
				string xml = document.OuterXml;
				// Without an encoding argument, WriteAllText writes UTF-8 without a BOM.
				System.IO.File.WriteAllText(targetPath, xml);

				saved = true;
			}
			catch (System.Exception ex)
			{
				this.ShowMessage(ex.Message, StringTable.LookupString23());
				this.LogError(ex.Message);
			}

			// True only after the file has been written.
			return (saved);
		}

		/// <summary>
		/// Both files are read again on every call, that is, once for each note.
		/// </summary>
		private int AppendLocalizedEntries(System.Xml.XmlDocument document, System.Xml.XmlElement parent, string section, int counter, string firstValue, string secondValue, string thirdValue, string fourthValue, string entryId)
		{
			string mapPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory,
				StringTable.LookupString1586());

			string modelPath = StringTable.LookupString1587();

			try
			{
				var nodesBySuffix = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase);

				// The model file is checked before the map file. Either one missing returns the
				// counter unchanged and adds nothing to the parent.
				if (!System.IO.File.Exists(modelPath))
				{
					this.LogError(StringTable.LookupString1588() + modelPath);
					return (counter);
				}

				var modelDocument = new System.Xml.XmlDocument();
				modelDocument.Load(modelPath);

				foreach (System.Xml.XmlNode node in modelDocument.GetElementsByTagName(StringTable.LookupString1337()))
				{
					string fullName = node[StringTable.LookupString1328()]?.InnerText;

					if (string.IsNullOrEmpty(fullName))
						continue;

					// Names without a dot have no suffix to match and are skipped.
					int dotIndex = fullName.LastIndexOf('.');

					if (dotIndex < 0)
						continue;

					string suffix = fullName.Substring(dotIndex + 1);

					// The first full name wins for a repeated suffix. The comparer ignores case,
					// so "Speed" and "speed" count as one suffix.
					if (!nodesBySuffix.ContainsKey(suffix))
						nodesBySuffix[suffix] = fullName;
				}

				if (!System.IO.File.Exists(mapPath))
				{
					this.LogError(StringTable.LookupString1589() + mapPath);
					return (counter);
				}

				string json = System.IO.File.ReadAllText(mapPath);

				var mapObject = Newtonsoft.Json.Linq.JObject.Parse(json);

				foreach (var property in mapObject.Properties())
				{
					string propertyName = property.Name;
					var levels = property.Value as Newtonsoft.Json.Linq.JObject;

					if (levels is null)
						continue;

					var matches = new List<(string Level, string FullPath)>();

					foreach (var level in levels.Properties())
					{
						if (nodesBySuffix.TryGetValue(level.Name, out var matchedPath))
						{
							matches.Add((level.Name, matchedPath));
						}
					}

					// Properties with no matching level write nothing and do not advance the
					// counter, so the numbers count only groups actually written.
					if (!matches.Any())
						continue;

					// The counter carries on across calls through the return value. Two notes that
					// each yield three groups are numbered 1 to 6.
					counter++;

					parent.AppendChild(this.CreateTextElement(document, StringTable.LookupString1311(), counter.ToString()));
					parent.AppendChild(this.CreateTextElement(document, StringTable.LookupString446(), StringTable.LookupString1590()));
					parent.AppendChild(this.CreateTextElement(document, StringTable.LookupString447(), StringTable.LookupString1176()));
					parent.AppendChild(this.CreateTextElement(document, StringTable.LookupString1312(), StringTable.LookupString23()));
					parent.AppendChild(this.CreateTextElement(document, StringTable.LookupString1313(), StringTable.LookupString23()));

					System.Xml.XmlElement item = document.CreateElement(StringTable.LookupString1179());
					item.AppendChild(this.CreateTextElement(document, StringTable.LookupString441(), thirdValue));
					item.AppendChild(this.CreateTextElement(document, StringTable.LookupString442(), fourthValue));
					item.AppendChild(this.CreateTextElement(document, StringTable.LookupString1307(), entryId));
					item.AppendChild(this.CreateTextElement(document, StringTable.LookupString1303(), StringTable.LookupString1304()));
					item.AppendChild(document.CreateElement(StringTable.LookupString1305()));
					item.AppendChild(document.CreateElement(StringTable.LookupString139()));
					item.AppendChild(this.CreateTextElement(document, StringTable.LookupString1306(), StringTable.LookupString1176()));
					item.AppendChild(this.CreateTextElement(document, StringTable.LookupString1308(), StringTable.LookupString23()));
					item.AppendChild(this.CreateTextElement(document, StringTable.LookupString1309(), StringTable.LookupString23()));
					item.AppendChild(this.CreateTextElement(document, StringTable.LookupString1310(), StringTable.LookupString23()));
					parent.AppendChild(item);

					parent.AppendChild(this.CreateTextElement(document, StringTable.LookupString1315(), propertyName));
					parent.AppendChild(this.CreateTextElement(document, StringTable.LookupString1317(), StringTable.LookupString175()));
					parent.AppendChild(this.CreateTextElement(document, StringTable.LookupString547(), StringTable.LookupString1176()));

					var entries = new List<string>();

					foreach (var (level, path) in matches)
					{
						string levelName = level;
						string fullPath = path;

						string category = GetCategory(fullPath);

						// For the two listed categories, the last dot is replaced by the joining
						// string. All other categories quote the full path unchanged. Every name
						// reaching here came from nodesBySuffix, so it always contains a dot.
						string quoted = (category == StringTable.LookupString1293() || category == StringTable.LookupString1292())
							? (StringTable.LookupString71() + fullPath.Substring(0, fullPath.LastIndexOf('.'))
								+ StringTable.LookupString1434() + fullPath.Substring(fullPath.LastIndexOf('.') + 1) +
								StringTable.LookupString71())
							: (StringTable.LookupString71() + fullPath + StringTable.LookupString71());

						entries.Add(StringTable.LookupString1591() + levelName + StringTable.LookupString1592() + quoted + StringTable.LookupString1593());
					}

					string text = StringTable.LookupString1594() + string.Join(StringTable.LookupString1595(), entries) + StringTable.LookupString1596();

					var textElement = document.CreateElement(StringTable.LookupString1597());
					textElement.InnerText = text;
					parent.AppendChild(textElement);
				}
			}
			catch (System.Exception ex)
			{
				// The error is shown and logged, not rethrown. Groups appended before the failure
				// stay in the parent, and SaveMappingXml still writes the file and returns true.
				this.ShowMessage(ex.Message, StringTable.LookupString23());
				this.LogError(ex.Message);
			}

			return (counter);
		}

		/// <summary>
		/// Returns the text between the last '_' and the last '.', upper-cased. For example,
		/// "Line_Motor_ai.Speed" gives "AI".
		/// </summary>
		private string GetCategory(string fullName)
		{
			if (string.IsNullOrEmpty(fullName))
				return StringTable.LookupString23();

			int dotIndex = fullName.LastIndexOf('.');

			// A name with no dot, or with a dot as its first character, gets the default category.
			if (dotIndex < 1)
				return StringTable.LookupString23();

			string prefix = fullName.Substring(0, dotIndex);
			int underscoreIndex = prefix.LastIndexOf('_');

			if (underscoreIndex < 0)
				return StringTable.LookupString23();

			return prefix.Substring(underscoreIndex + 1).ToUpper();
		}

		private void OnStartClick3(object sender, System.EventArgs e)
		{
			isBusy = false;

			try
			{
				BrowseFiles(StringTable.LookupString1598());
				FQ = StringTable.LookupString1599();

				string code = StringTable.LookupString1004();
				this.ApplyProfileByCode(code);

				CurrentMessage = StringTable.LookupString23();

				CurrentMessage = StringTable.LookupString23();

				if (IsActive)
				{
					string target = StringTable.LookupString1019();

					string result = this.ResolveUploadTarget(target);

					if (result == StringTable.LookupString365())
					{
						var syncThread = new System.Threading.Thread(this.SyncSelectedRows);
						syncThread.Start();

						if (LicenseChecker.B(StringTable.LookupString140(), ActivationCode)
							&& LicenseChecker.a(StringTable.LookupString140(), DeviceId))
						{
							ConversionResult = LicenseChecker.A(StringTable.LookupString139(), StringTable.LookupString140(),
								StringTable.LookupString348());

							// A result other than the three listed strings counts as success.
							// LookupString349 is the failure that shows no message, and the same
							// pattern repeats in the handlers below.
							if ((ConversionResult != StringTable.LookupString12()) &&
								(ConversionResult != StringTable.LookupString23()) &&
								(ConversionResult != StringTable.LookupString349()))
							{
								InstallFromPath(code);
							}
							else if(ConversionResult != StringTable.LookupString349())
							{
								this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
							}
						}
					}
					else if (result == StringTable.LookupString369())
					{
						this.ShowMessage(ReadFailedMessage, StringTable.LookupString23());
						IsActive = false;
					}
					else if (result == StringTable.LookupString1010())
					{
						this.ShowMessage(WriteFailedMessage, StringTable.LookupString23());
						IsActive = false;
					}
				}

				// Started only when no exception was raised above.
				var finishThread = new System.Threading.Thread(this.FinishProcessing);
				finishThread.Start();
			}
			catch (System.IO.IOException ioException)
			{
				this.LogError(string.Format(StringTable.LookupString1600(), ioException));
				this.ShowMessage(missingFileError + StringTable.LookupString38() + ioException.Message, StringTable.LookupString23());
			}
			catch (System.IO.InvalidDataException dataException)
			{
				this.LogError(string.Format(StringTable.LookupString1601(), dataException));
				this.ShowMessage(SheetErrorMessage, StringTable.LookupString23());
			}
			catch (System.UnauthorizedAccessException accessException)
			{
				this.LogError(string.Format(StringTable.LookupString1602(), accessException));
				this.ShowMessage(LogPrefix + StringTable.LookupString38() + accessException.Message, StringTable.LookupString23());
			}
			catch (System.Exception ex)
			{
				this.LogError(string.Format(StringTable.LookupString1603(), ex));
				this.ShowMessage(StringTable.LookupString1234() + ex.Message, StringTable.LookupString23());
			}
			finally
			{
				// This runs after every path, including a completed install, so the form always
				// returns to its idle state.
				IsActive = false;
				this.EnableTransferControls();
				LastStatus = StringTable.LookupString651();
			}
		}

		private void InstallFromPath(string code)
		{
			bool succeeded = false;

			try
			{
				this.RunOnUiThread(code);
				this.DisableTransferControls();

				IsDataLoaded = false;

				string payload = code + StringTable.LookupString71() + ConversionResult;
				CurrentSessionId = Recorder.ResolveCategory(code);

				string workFolder = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory,
					StringTable.LookupString1517(), StringTable.LookupString1583());

				// The work folder is emptied before the certificate files are searched, so files
				// found below come from this run.
				DeleteDirectory(workFolder);
				RetryUntilSuccess(workFolder);

				this.RefreshModeState(true, true);

				string sheetKey = StringTable.LookupString1218();

				// Only the first pending key is checked and converted. The single result is then
				// applied to every host.
				if (!FileVerifier.B(OutputDirectory, sheetKey, PendingItemKeys[0]))
				{
					this.LogError(StringTable.LookupString1604());
					this.ShowMessage(SheetErrorMessage, StringTable.LookupString23());
					LastStatus = StringTable.LookupString651();
					return;
				}

				string certificateFolder = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory,
					StringTable.LookupString1517(), StringTable.LookupString1583());

				this.LoadFolder(certificateFolder, StringTable.LookupString1605());
				var certificateFiles = DetectFiles();

				if (certificateFiles.Item1 && certificateFiles.Item2)
				{
					succeeded = this.TryLoadMappings(succeeded);
				}

				if (succeeded)
				{
					if (PendingItemKeys == null || PendingItemKeys.Count == 0)
					{
						this.LogError(StringTable.LookupString1606());
						this.ShowMessage(WriteFailedMessage, StringTable.LookupString23());
						LastStatus = StringTable.LookupString651();
						return;
					}

					succeeded = this.RunConversion(PendingItemKeys[0], certificateFiles.Item1, certificateFiles.Item2);
				}

				// Each host gets the same succeeded value.
				for (int i = 0; i < hostList.Count; i++)
				{
					this.ApplyUpdate(succeeded, i, payload);
				}
			}
			catch (System.Exception ex)
			{
				this.LogError(string.Format(StringTable.LookupString1607(), ex));
				this.ShowMessage(StringTable.LookupString1608() + ex.Message, StringTable.LookupString23());
				LastStatus = StringTable.LookupString651();
			}
			finally
			{
				this.EnableTransferControls();
			}
		}

		/// <summary>
		/// The incoming flag is returned unchanged unless both files pass, so a false from the
		/// caller stays false.
		/// </summary>
		private bool TryLoadMappings(bool loaded)
		{
			var (mappingValid, _) = modelParser.b(mappingFilePath);
			var (configValid, _) = modelParser.b(configFilePath);

			if (mappingValid && configValid)
			{
				var (_, _, _, processNames, requiredProcessNames,
					tags) = modelParser.a(configFilePath, mappingFilePath);

				ProcessNames = processNames;
				RequiredProcessNames = requiredProcessNames;
				tagNames = tags;
				loaded = true;
			}

			return (loaded);
		}

		private void OnCheckClick(object sender, System.EventArgs e)
		{
			FQ = StringTable.LookupString23();

			string code = StringTable.LookupString1048();

			isBusy = false;
			this.RefreshFromStore();

			if (IsActive)
			{
				this.ApplyProfileByCode(code);
				EG.Clear();
				Ef.Clear();

				string transferMode = this.DetermineTransferMode();

				if (transferMode == StringTable.LookupString365())
				{
					string uploadMode = this.GetUploadMode();

					if (uploadMode == StringTable.LookupString662())
					{
						ProcessSelection(code);
					}
					else if (uploadMode == StringTable.LookupString1008())
					{
						ProcessDownloads(code);
					}
					else if (uploadMode == StringTable.LookupString1009())
					{
						this.ShowMessage(failureMessage, StringTable.LookupString23());
						return;
					}
				}
				else if (transferMode == StringTable.LookupString369())
				{
					this.ShowMessage(caption10, StringTable.LookupString23());
					this.EnableTransferControls();
					IsActive = false;
				}
				else
				{
					this.ShowMessage(caption28, StringTable.LookupString23());
					this.EnableTransferControls();
					IsActive = false;
				}

				var finishThread = new System.Threading.Thread(this.FinishProcessing);
				finishThread.Start();
			}
		}

		private void ProcessSelection(string code)
		{
			var syncThread = new System.Threading.Thread(this.SyncSelectedRows);
			syncThread.Start();

			ConversionResult = LicenseChecker.A(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348(), out string certificate);

			if ((ConversionResult != StringTable.LookupString12()) && (ConversionResult != StringTable.LookupString23()) &&
				(ConversionResult != StringTable.LookupString349()))
			{
				// The certificate text is stored before the loop and is required to start it.
				if(!string.IsNullOrEmpty(certificate))
				{
					certificatePem = certificate;
					RunInstallLoop(code);
				}
				else
				{
					this.ShowMessage(noTitleMessageKey, StringTable.LookupString23());
				}
			}
			else if(ConversionResult != StringTable.LookupString349())
			{
				this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
				LastStatus = StringTable.LookupString651();
			}
		}

		private void ProcessDownloads(string code)
		{
			var syncThread = new System.Threading.Thread(this.SyncSelectedRows);
			syncThread.Start();

			ConversionResult = LicenseChecker.A(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348());

			if ((ConversionResult != StringTable.LookupString12()) && (ConversionResult != StringTable.LookupString23()) &&
				(ConversionResult != StringTable.LookupString349()))
			{
				RunInstallLoop(code);
			}
			else if(ConversionResult != StringTable.LookupString349())
			{
				this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
			}
		}

		private void RunInstallLoop(string code)
		{
			// The payload is built from the result fetched before the loop, not from the one
			// fetched inside it.
			string payload = code + StringTable.LookupString71() + ConversionResult;

			bool done = false;

			// The loop repeats the call at once until IsValidName accepts the result. Nothing else
			// ends it.
			while (!done)
			{
				ConversionResult = LicenseChecker.A(StringTable.LookupString1494(), StringTable.LookupString1495(), StringTable.LookupString23());

				if (IsValidName(ConversionResult))
				{
					done = true;

					if ((ConversionResult != StringTable.LookupString12()) && (ConversionResult != StringTable.LookupString23()) &&
						(ConversionResult != StringTable.LookupString349()))
					{
						this.RunOnUiThread(code);
						this.DisableTransferControls();

						isListening = false;

						for (int i = 0; i < hostList.Count; i++)
						{
							CurrentItemName = hostList[i];

							this.AppendLog(CurrentItemName + StartFlagSuffix);

							// ConnectToServer runs on the thread pool and is not awaited. The done
							// line is logged whether or not it has finished.
							System.Threading.ThreadPool.QueueUserWorkItem(
								new System.Threading.WaitCallback(this.ConnectToServer), payload);

							// A new session id is taken for each host. InstallFromPath takes a
							// single one for the whole run.
							CurrentSessionId = Recorder.ResolveCategory(code);
							LastRunTimestamp = System.DateTime.Now.ToString(StringTable.LookupString355());
							Recorder.AppendRecord(CurrentSessionId, PendingItemKeys[i], hostList[i], StringTable.LookupString356(), OperatorName, LastRunTimestamp);

							// PendingItemKeys and hostPaths are indexed in step with hostList, so
							// both need at least as many entries as there are hosts.
							string entry = PendingItemKeys[i] + StringTable.LookupString71() + hostList[i] +
								StringTable.LookupString71() + hostPaths[i] + StringTable.LookupString71() + LastRunTimestamp;

							EG.Add(entry);

							this.AppendLog(CurrentItemName + DoneFlagSuffix);

							System.Threading.Thread.Sleep(50);
						}
					}
					else if(ConversionResult != StringTable.LookupString349())
					{
						this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
					}
					else if(ConversionResult == StringTable.LookupString349())
					{
						break;
					}
				}
			}
		}

		private string GetGameFilePath(string fileName)
		{
			string baseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
			string usersRoot = System.IO.Directory.GetParent(
				System.Environment.GetFolderPath(
				System.Environment.SpecialFolder.UserProfile)).FullName;

			// Takes the first path segment of the base directory below the users root as the user
			// folder. With usersRoot "C:\Users" and base "C:\Users\op\Tools\App\", the result is
			// "C:\Users\op\<fileName>". This assumes the base directory lies under the users root.
			string userFolder = baseDirectory.Substring(usersRoot.Length).TrimStart('\\').Split('\\')[0];
			return System.IO.Path.Combine(usersRoot, userFolder, fileName);
		}

		private void OnLaunchClick(object sender, System.EventArgs e)
		{
			isBusy = false;

			string baseDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
			string executableName = StringTable.LookupString1609();

			string executablePath = System.IO.Path.Combine(baseDirectory, executableName);

			var syncThread = new System.Threading.Thread(this.SyncSelectedRows);
			syncThread.Start();

			string action = DetectRequiredAction();
			string gamePath = StringTable.LookupString23();

			if (action == StringTable.LookupString365())
			{
				string profileKey = PendingItemKeys[0] + StringTable.LookupString1118() + hostList[0];

				if (ProfilePaths.TryFindProfile(profileKey, out _, null))
				{
					gamePath = ProfilePaths.GetIndexPath(profileKey, null);
					this.ProcessDownloadedFile(baseDirectory, executablePath, gamePath);
				}
				else
				{
					gamePath = GetGameFilePath(StringTable.LookupString1610());
					this.ProcessDownloadedFile(baseDirectory, executablePath, gamePath);
				}
			}
			else if (action == StringTable.LookupString369())
			{
				this.ShowMessage(PendingFilePath, StringTable.LookupString23());
				this.EnableTransferControls();
			}
			else
			{
				this.ShowMessage(Dr, StringTable.LookupString23());
				this.EnableTransferControls();
				IsActive = false;
			}
		}

		private void CheckAndPatch(string baseDirectory, string executablePath, string gamePath)
		{
			this.DisableTransferControls();

			ResetForVersion(StringTable.LookupString1611());

			if (Fr)
			{
				this.RunOnUiThread(StringTable.LookupString1080());
				var valueSets = dv.Select(DelimitedValueSet.Parse).ToList();

				// ToDictionary throws on a repeated label.
				var setsByLabel = valueSets.ToDictionary(DelegateCache.Instance.ReadSelectableLabel, DelegateCache.Instance.PassSelectableItem);

				// With no entry for the first host, nothing is written and no helper starts.
				if (!setsByLabel.TryGetValue(hostList[0], out var valueSet))
					return;

				bool firstFlag = valueSet.B(StringTable.LookupString1612());
				bool secondFlag = valueSet.B(StringTable.LookupString1613());
				bool thirdFlag = valueSet.B(StringTable.LookupString1614());

				// Settings are written and the helper is launched only when at least one flag is
				// set.
				if (firstFlag || secondFlag || thirdFlag)
				{
					CompletedCount = 0;
					this.WriteInstallInfo(baseDirectory, executablePath, firstFlag.ToString(), secondFlag.ToString(),
						thirdFlag.ToString(), gamePath);
				}
			}
			else
			{
				this.ShowMessage(dB, StringTable.LookupString23());
				LastStatus = StringTable.LookupString651();

				var finishThread = new System.Threading.Thread(this.FinishProcessing);
				finishThread.Start();
			}
		}

		private void CheckDownloadStatus(string baseDirectory, string executablePath)
		{
			ConversionResult = LicenseChecker.A(StringTable.LookupString139(), StringTable.LookupString140(),
				StringTable.LookupString348(), out string status, out string certificate);

			FR = status;

			if ((ConversionResult != StringTable.LookupString12()) && (ConversionResult != StringTable.LookupString23()) &&
				(ConversionResult != StringTable.LookupString349()))
			{
				if ((FR != StringTable.LookupString12()) && (FR != StringTable.LookupString23()))
				{
					if (string.IsNullOrEmpty(certificate))
					{
						this.ShowMessage(noTitleMessageKey, StringTable.LookupString23());
						return;
					}
				}
				else
				{
					this.ShowMessage(PendingTag, StringTable.LookupString23());
					return;
				}
			}
			else if(ConversionResult != StringTable.LookupString349())
			{
				this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
			}
		}

		private void ProcessDownloadedFile(string baseDirectory, string executablePath, string gamePath)
		{
			ConversionResult = LicenseChecker.a(StringTable.LookupString139(), StringTable.LookupString140(),
				StringTable.LookupString348(), out string status);

			FR = status;

			if ((ConversionResult != StringTable.LookupString12()) && (ConversionResult != StringTable.LookupString23()) &&
				(ConversionResult != StringTable.LookupString349()))
			{
				if ((FR != StringTable.LookupString12()) && (FR != StringTable.LookupString23()))
				{
					this.CheckAndPatch(baseDirectory, executablePath, gamePath);
				}
				else
				{
					this.ShowMessage(PendingTag, StringTable.LookupString23());
				}
			}
			else if(ConversionResult != StringTable.LookupString349())
			{
				this.ShowMessage(ProcessErrorText, StringTable.LookupString23());
			}
		}

		private void StartTimer()
		{
			// Any earlier timer is stopped first, so at most one tick handler runs. FW and the
			// count are reset so that state left from a previous run cannot end this watch early.
			StopTimer();
			FW = false;
			retryCount2 = 0;
			RefreshTimer = new System.Windows.Forms.Timer
			{
				Interval = 1000
			};

			RefreshTimer.Tick += OnProcessTimerTick;
			RefreshTimer.Start();
		}

		private void StopTimer()
		{
			// A null timer means none is running, so StopTimer can be called any number of times.
			if (RefreshTimer is null)
				return;

			RefreshTimer.Stop();
			RefreshTimer.Dispose();
			RefreshTimer = null;
		}

		private void OnProcessTimerTick(object sender, System.EventArgs e)
		{
			var processIds = GetSessionProcessIds();

			// With no matching process in this session, the tick changes nothing: FW and
			// retryCount2 keep their values and the timer keeps running.
			if (processIds.Count == 0)
				return;

			// This is true when the filter reports a match. It arms the close check and restarts
			// the count, so one missed tick between two matching ticks never ends the watch.
			if (this.CheckProcessesClosed(processIds))
			{
				FW = true;
				retryCount2 = 0;
				return;
			}

			// The watch ends only after FW has been set by an earlier tick that found the helper's
			// windows. After that, each tick that finds the helper processes but gets false from
			// CheckProcessesClosed adds one to retryCount2, and the second such tick stops the
			// timer. At the 1000 ms interval this is roughly two seconds.
			if (!FW || ++retryCount2 < 2)
				return;

			StopTimer();

			this.AppendLog(StringTable.LookupString1615());

			if (LicenseChecker.A(StringTable.LookupString140(),
					LanguageManager.TranslateWithFallbacks(StringTable.LookupString1616(), StringTable.LookupString1617(), StringTable.LookupString1618(),
						StringTable.LookupString1619()),
					LanguageManager.TranslateWithFallbacks(StringTable.LookupString1620(), StringTable.LookupString1621(), StringTable.LookupString1622(),
						StringTable.LookupString1623()),
					LanguageManager.TranslateWithFallbacks(StringTable.LookupString1624(), StringTable.LookupString1625(), StringTable.LookupString1626(),
						StringTable.LookupString1627())))
		    {
		        ExitApplication();
		    }
		    else
		    {
		        EnableClose();
		    }
		}

		private void EnableClose()
		{
			// FX lets this body run once per launch. WriteInstallInfo clears FX again before the
			// next helper starts.
			if (FX)
				return;

			FX = true;
			ControlBox = true;

			LastStatus = StringTable.LookupString651();

			var finishThread = new System.Threading.Thread(this.FinishProcessing);
			finishThread.Start();
		}

		private System.Collections.Generic.HashSet<uint> GetSessionProcessIds()
		{
			var processIds = new System.Collections.Generic.HashSet<uint>();

			// Only processes in this Windows session count, so instances started by other users
			// signed in to the same machine do not hold the watch open.
			int sessionId = System.Diagnostics.Process.GetCurrentProcess().SessionId;

			foreach (var process in System.Diagnostics.Process.GetProcessesByName(
				StringTable.LookupString1628()))
			{
				// Reading SessionId can throw for a process that has exited or cannot be opened.
				// Such a process is left out of the set.
				try
				{
					if (process.SessionId == sessionId)
						processIds.Add((uint)process.Id);
				}
				catch
				{
				}
				finally
				{
					// Each Process from GetProcessesByName holds a handle. It is released here,
					// including for processes left out of the set.
					process.Dispose();
				}
			}

			return processIds;
		}

		private bool CheckProcessesClosed(System.Collections.Generic.HashSet<uint> processIds)
		{
			var filter = new ProcessFilter { WindowHandles = processIds, Found = false };

			EnumWindows(new WindowEnumProc(filter.EnumWindowCallback), System.IntPtr.Zero);

			return filter.Found;
		}

		private void WriteInstallInfo(string baseDirectory, string executablePath, string firstFlag, string secondFlag, string thirdFlag, string gamePath)
		{
			string settingsFolderName = StringTable.LookupString1629();

			string settingsFolder = System.IO.Path.Combine(baseDirectory, settingsFolderName);

			// Only the part before the first ':' of the first host is used. For example,
			// "device01:502" gives "device01".
			string host = hostList[0].Split(':')[0];
			string endpoint = StringTable.LookupString1630() + host + StringTable.LookupString1631();

			string firstValue = firstFlag;
			string secondValue = secondFlag;
			string thirdValue = thirdFlag;
			string enabledValue = StringTable.LookupString365();

			// Plain concatenation, not Path.Combine, so any separator has to come from the
			// appended string.
			string settingsFile = settingsFolder + StringTable.LookupString1632();

			SetJsonValue(settingsFile, StringTable.LookupString1633(), endpoint);
			SetJsonValue(settingsFile, StringTable.LookupString1634(), firstValue);
			SetJsonValue(settingsFile, StringTable.LookupString1635(), secondValue);
			SetJsonValue(settingsFile, StringTable.LookupString1636(), thirdValue);
			SetJsonValue(settingsFile, StringTable.LookupString1637(), enabledValue);
			SetJsonValue(settingsFile, StringTable.LookupString1638(), executablePath);
			SetJsonValue(settingsFile, StringTable.LookupString1639(), gamePath);

			this.RunOnUiThread(StringTable.LookupString1080());
			this.ApplyProfileByCode(StringTable.LookupString1080());

			this.AppendLog(StartFlagSuffix);

			// The close box is hidden and FX cleared before the timer and helper start. Until the
			// watch ends, the form can only be left through EnableClose or ExitApplication.
			ControlBox = false;
			FX = false;

			StartTimer();
			this.StartProcessAndNotify(baseDirectory, executablePath, ExitOnUiThread);
		}

		/// <summary>
		/// Reads the whole file, replaces one token found by JSONPath, and writes it back indented
		/// as UTF-8 without a BOM. Each call is a full read and rewrite.
		/// </summary>
		public static void SetJsonValue(string filePath, string tokenPath, object value)
		{
			var root = Newtonsoft.Json.Linq.JObject.Parse(
				System.IO.File.ReadAllText(filePath, System.Text.Encoding.UTF8));

			var token = root.SelectToken(tokenPath);

			// A missing path throws before anything is written. In WriteInstallInfo, values set by
			// earlier calls stay in the file.
			if (token is null)
				throw new System.Collections.Generic.KeyNotFoundException(StringTable.LookupString1640() + tokenPath);

			// FromObject keeps the CLR type. The flags arrive as bool.ToString(), so they are
			// stored as the JSON strings "True" or "False", not as JSON booleans.
			token.Replace(Newtonsoft.Json.Linq.JToken.FromObject(value));

			System.IO.File.WriteAllText(filePath, root.ToString(Newtonsoft.Json.Formatting.Indented),
				new System.Text.UTF8Encoding(false));
		}

		private void ExitApplication()
		{
			// Invoke waits for the UI thread. Called from the timer tick, the call is already on
			// the UI thread.
			if (InvokeRequired)
			{
				Invoke(new Action(ExitApplication));
				return;
			}

			LastStatus = StringTable.LookupString651();

			Ft?.Dispose();

			Application.Exit();
		}

		private void ExitOnUiThread()
		{
			if (InvokeRequired)
			{
				Invoke(new Action(ExitOnUiThread));
				return;
			}

			Application.Exit();
		}

		private bool IsRunningAsAdmin()
		{
			using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
			{
				var principal = new System.Security.Principal.WindowsPrincipal(identity);

				return principal.IsInRole(
					System.Security.Principal.WindowsBuiltInRole.Administrator);
			}
		}

		public void StartElevatedProcess(string workingDirectory, string fileName, System.Action onClosed)
		{
			var launch = new ElevatedLaunchState
			{
				OnClosed = onClosed
			};

			// Shell execute is used only when elevation is needed, because Verb applies only with
			// shell execute. An elevated caller starts the child directly with its own token.
			bool needsElevation = !IsRunningAsAdmin();

			var startInfo = new System.Diagnostics.ProcessStartInfo
			{
				FileName = fileName,
				WorkingDirectory = workingDirectory,
				Arguments = StringTable.LookupString1557(),
				UseShellExecute = needsElevation,
				CreateNoWindow = false
			};

			if (needsElevation)
			{
				startInfo.Verb = StringTable.LookupString1537();
			}

			try
			{
				launch.Process = new System.Diagnostics.Process();
				launch.Process.StartInfo = startInfo;
				// Must be set before Start, or Exited is never raised and onClosed never runs.
				launch.Process.EnableRaisingEvents = true;
				launch.Process.Exited += launch.HandleClose;

				bool started = launch.Process.Start();

				if (started)
				{
					System.Console.WriteLine(StringTable.LookupString1558());
				}
			}
			catch (System.Exception ex)
			{
				// A failed start, including a declined elevation prompt, is only written to the
				// console, and the callback never runs.
				System.Console.WriteLine(StringTable.LookupString1559() + ex.Message);
			}
		}

		public void StartRunAsProcess(string workingDirectory, string fileName, System.Action onCompleted)
		{
			var launch = new LaunchState
			{
				OnCompleted = onCompleted
			};

			// Always started through the shell with the verb, even when this process already runs
			// elevated.
			var startInfo = new System.Diagnostics.ProcessStartInfo
			{
				FileName = fileName,
				WorkingDirectory = workingDirectory,
				Arguments = StringTable.LookupString1557(),
				UseShellExecute = true,
				Verb = StringTable.LookupString1537(),
				CreateNoWindow = false
			};

			try
			{
				launch.Process = new System.Diagnostics.Process();
				launch.Process.StartInfo = startInfo;
				launch.Process.EnableRaisingEvents = true;
				launch.Process.Exited += launch.HandleDone;

				bool started = launch.Process.Start();

				if (started)
				{
					System.Console.WriteLine(StringTable.LookupString1558());
				}
			}
			catch (System.Exception ex)
			{
				System.Console.WriteLine(StringTable.LookupString1559() + ex.Message);
			}
		}

		private void OnVerifyClick(object sender, System.EventArgs e)
		{
			isBusy = false;
			string code = StringTable.LookupString1053();

			this.ApplyProfileByCode(code);

			this.ClearQueues();

			// Nothing is started unless at least one row is checked.
			if (this.CollectCheckedRows() > 0)
			{
				Fx = LicenseChecker.A(StringTable.LookupString140(), DZ, StringTable.LookupString1642(), StringTable.LookupString506());

				if (Fx)
				{
					if (LicenseChecker.B(StringTable.LookupString140(), certSettingKey)
						&& LicenseChecker.a(StringTable.LookupString140(), DeviceId))
					{
						this.StartIfChecked(code, StringTable.LookupString77());
					}
				}
				else
				{
					this.StartAndWait(code, StringTable.LookupString77());
				}
			}
			else
			{
				this.ShowMessage(ReadFailedMessage, StringTable.LookupString23());
				this.EnableTransferControls();
			}
		}

		private void StartIfChecked(string code, string mode)
		{
			// The stored issuing certificate is made first when it is missing.
			if (CheckStorageFiles(false) && TryValidateCertificate())
			{
				ReplayDelay = -1;
				ReplayDelay = this.ShowOptionsDialog(false);

				// A zero from the dialog means nothing is started.
				if(ReplayDelay != 0)
				{
					this.StartAndWait(code, mode);
				}
			}
		}

		private void StartAndWait(string code, string mode)
		{
			var syncThread = new System.Threading.Thread(this.SyncSelectedRows);
			syncThread.Start();

			var batchCode = code;
			var batchMode = mode;

			InitializeValidity();

			var batchThread = new System.Threading.Thread(this.RunDistribution);

			// The batch thread is created either way but started only when the certificate is
			// current.
			if (IsCertificateCurrent())
			{
				this.DisableTransferControls();

				// Reached from a click handler, this sleep holds the UI thread for half a second.
				System.Threading.Thread.Sleep(500);

				this.ResetSessionState();

				batchThread.Start(batchCode + StringTable.LookupString71() + batchMode);
			}
		}
    }
}
