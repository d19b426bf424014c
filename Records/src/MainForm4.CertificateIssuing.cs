using Records;
using App.Strings;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.Util;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.Streaming;
using NPOI.XSSF.UserModel;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using static NPOI.HSSF.Util.HSSFColor;


namespace Records
{
    public partial class MainForm4 : Form
	{
        /// <summary>
        /// Emits one child element per row that FilterRowsContaining selects for index. Each row
        /// needs at least four '$' fields. Field 2 is also the key for LookupRowValue.
        /// </summary>
        private XmlElement AppendHostNodes(XmlDocument document, XmlElement parent, int index, System.Collections.Generic.List<string> rows)
		{
            foreach (string row in FilterRowsContaining(rows, index.ToString()))
            {
				string[] array = row.Split(new char[]
				{
					'$'
				});
				XmlElement xmlElement = document.CreateElement(StringTable.LookupString1179());
				XmlElement xmlElement2 = this.CreateTextElement(document, StringTable.LookupString441(), array[2]);
				xmlElement.AppendChild(xmlElement2);
				XmlElement xmlElement3 = this.CreateTextElement(document, StringTable.LookupString442(), array[3]);
				xmlElement.AppendChild(xmlElement3);
				XmlElement xmlElement4 = this.CreateTextElement(document, StringTable.LookupString1307(), this.LookupRowValue(array[2]));
				xmlElement.AppendChild(xmlElement4);
				XmlElement xmlElement5 = this.CreateTextElement(document, StringTable.LookupString1303(), StringTable.LookupString1304());
				xmlElement.AppendChild(xmlElement5);
				XmlElement xmlElement6 = this.CreateTextElement(document, StringTable.LookupString1305(), StringTable.LookupString23());
				xmlElement.AppendChild(xmlElement6);
				XmlElement xmlElement7 = this.CreateTextElement(document, StringTable.LookupString139(), StringTable.LookupString23());
				xmlElement.AppendChild(xmlElement7);
				XmlElement xmlElement8 = this.CreateTextElement(document, StringTable.LookupString1306(), StringTable.LookupString1176());
				xmlElement.AppendChild(xmlElement8);
				parent.AppendChild(xmlElement);
			}
			return parent;
		}

		/// <summary>
		/// Returns field 2 of the first bitwiseLines entry whose field 0 equals key. If none match,
		/// it returns the default string. A matching line must have at least three fields.
		/// </summary>
		private string LookupRowValue(string key)
		{
			string text = StringTable.LookupString23();
            foreach (string line in bitwiseLines)
            {
				string[] array = line.Split(new char[]
				{
					'$'
				});
				if (array[0] == key)
				{
					text = array[2];
					break;
				}
			}
			return text;
		}

		/// <summary>
		/// When the last field equals the marker, fields 5 and 6 are taken. Otherwise fields 7 and
		/// 8 are taken, so such rows need at least nine fields.
		/// </summary>
		private ValueTuple<string, string> SelectEndpointPair(string[] parts)
		{
			string item;
			string item2;
			if (parts[parts.Length - 1] == StringTable.LookupString437())
			{
				item = parts[5];
				item2 = parts[6];
			}
			else
			{
				item = parts[7];
				item2 = parts[8];
			}
			return new ValueTuple<string, string>(item, item2);
		}

        /// <summary>
        /// The first kind filters BitwiseRows on field 1, and the other two filter their lists on
        /// field 2. An unknown kind filters an empty list with the default text, so it yields no
        /// rows.
        /// </summary>
        private System.Collections.Generic.List<string> GetRowsByKind(string[] array, string str)
		{
			System.Collections.Generic.List<string> source = new System.Collections.Generic.List<string>();
			string text = StringTable.LookupString23();
			if (!(str == StringTable.LookupString433()))
			{
				if (!(str == StringTable.LookupString436()))
				{
					if (str == StringTable.LookupString437())
					{
						text = array[2];
						source = this.FunctionItemNames;
					}
				}
				else
				{
					text = array[2];
					source = this.NameIdRows;
				}
			}
			else
			{
				text = array[1];
				source = this.BitwiseRows;
			}
			return this.FilterRowsContaining(source, text);
		}

        private XmlElement AppendEndpointNode(XmlDocument document, XmlElement parent, int index, string[] parts)
		{
			ValueTuple<string, string> valueTuple = this.SelectEndpointPair(parts);
			string item = valueTuple.Item1;
			string item2 = valueTuple.Item2;
			XmlElement xmlElement = this.CreateTextElement(document, StringTable.LookupString1311(), index.ToString());
			parent.AppendChild(xmlElement);
			XmlElement xmlElement2 = this.CreateTextElement(document, StringTable.LookupString446(), item);
			parent.AppendChild(xmlElement2);
			XmlElement xmlElement3 = this.CreateTextElement(document, StringTable.LookupString447(), item2);
			parent.AppendChild(xmlElement3);
			XmlElement xmlElement4 = this.CreateTextElement(document, StringTable.LookupString1312(), StringTable.LookupString23());
			parent.AppendChild(xmlElement4);
			XmlElement xmlElement5 = this.CreateTextElement(document, StringTable.LookupString1313(), StringTable.LookupString23());
			parent.AppendChild(xmlElement5);
			return parent;
		}

		/// <summary>
		/// The three Collect*Entries methods differ only in column pairing. This one passes
		/// candidate columns 7 and 8 with the source's columns 7 and 8. A candidate matching
		/// several sources is added once per source.
		/// </summary>
		private System.Collections.Generic.List<string> CollectServerEntries(System.Collections.Generic.List<string> sources, System.Collections.Generic.List<string> candidates)
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			foreach (string source in sources)
			{
				string[] array = source.Split(new char[]
				{
					'$'
				});
				list.AddRange(this.FilterByProperties(candidates, 7, 8, array[7], array[8]));
			}
			return list;
		}

		/// <summary>
		/// Pairs candidate columns 5 and 6 with the source's columns 7 and 8.
		/// </summary>
		private System.Collections.Generic.List<string> CollectClientEntries(System.Collections.Generic.List<string> sources, System.Collections.Generic.List<string> candidates)
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			foreach (string source in sources)
			{
				string[] array = source.Split(new char[]
				{
					'$'
				});
				list.AddRange(this.FilterByProperties(candidates, 5, 6, array[7], array[8]));
			}
			return list;
		}

		/// <summary>
		/// Pairs candidate columns 7 and 8 with the source's columns 5 and 6.
		/// </summary>
		private System.Collections.Generic.List<string> CollectAlternateEntries(System.Collections.Generic.List<string> sources, System.Collections.Generic.List<string> candidates)
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			foreach (string source in sources)
			{
				string[] array = source.Split(new char[]
				{
					'$'
				});
				list.AddRange(this.FilterByProperties(candidates, 7, 8, array[5], array[6]));
			}
			return list;
		}

		/// <summary>
		/// Empty '$' fields are dropped, so the last non-empty field must be a comma list of
		/// integers. For example, with the row "a$b$3,7$" and number 7, the list is "3,7" and the
		/// row is added with the separator and suffix. A blank or non-numeric entry makes int.Parse
		/// throw. A row with no non-empty field throws on list2[-1]. A number listed twice adds the
		/// row twice.
		/// </summary>
		private System.Collections.Generic.List<string> FindMatchingRows(int number, string suffix, System.Collections.Generic.List<string> rows)
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			foreach (string row in rows)
			{
				string[] array = row.Split(new char[]
				{
					'$'
				});
				System.Collections.Generic.List<string> list2 = new System.Collections.Generic.List<string>();
				for (int i = 0; i < array.Length; i++)
				{
					if (!string.IsNullOrEmpty(array[i]))
					{
						list2.Add(array[i]);
					}
				}
				string[] array2 = list2[list2.Count - 1].Split(new char[]
				{
					','
				});
				foreach (string part in array2)
				{
					int num = int.Parse(part);
					if (number == num)
					{
						list.Add(row + StringTable.LookupString71() + suffix);
					}
				}
			}
			return list;
		}

		/// <summary>
		/// The busy flag, the profile and the queues are reset before the checked rows are counted.
		/// The third upload mode falls through to the failure message at the end. Any unrecognised
		/// mode returns with no message.
		/// </summary>
		private void OnRunRequested(object sender, EventArgs e)
		{
			this.isBusy = false;
			string firstKey = StringTable.LookupString997();
			string secondKey = StringTable.LookupString72();
			this.ApplyProfileByCode(firstKey);
			this.ClearQueues();
			int count = this.CollectCheckedRows();
			string text = this.GetUploadMode();
			if (!(text == StringTable.LookupString662()))
			{
				if (!(text == StringTable.LookupString1008()))
				{
					if (!(text == StringTable.LookupString1009()))
					{
						return;
					}
				}
				else
				{
					this.ProcessSingleTarget(count, firstKey, secondKey);
					return;
				}
			}
			else
			{
				this.ProcessConnectedTarget(count, firstKey, secondKey);
				return;
			}
			this.ShowMessage(failureMessage, StringTable.LookupString23());
		}

		/// <summary>
		/// Starts the server only if both checks pass and a non-empty stored certificate is read.
		/// With rows present but a failed check, nothing is shown here.
		/// </summary>
		private void ProcessConnectedTarget(int count, string firstKey, string secondKey)
		{
			if (count > 0)
			{
				if (Evaluator.CheckKey(StringTable.LookupString140(), certSettingKey) && Evaluator.CheckDevice(StringTable.LookupString140(), DeviceId))
				{
					certificatePem = Evaluator.ReadValue(StringTable.LookupString662(), StringTable.LookupString140());
					if (!string.IsNullOrEmpty(certificatePem))
					{
						this.StartServer(firstKey, secondKey);
						return;
					}
					this.ShowMessage(noTitleMessageKey, StringTable.LookupString23());
					return;
				}
			}
			else
			{
				this.ShowMessage(ReadFailedMessage, StringTable.LookupString23());
				this.EnableTransferControls();
			}
		}

		/// <summary>
		/// Same as ProcessConnectedTarget, but without reading a stored certificate.
		/// </summary>
		private void ProcessSingleTarget(int count, string firstKey, string secondKey)
		{
			if (count > 0)
			{
				if (Evaluator.CheckKey(StringTable.LookupString140(), certSettingKey) && Evaluator.CheckDevice(StringTable.LookupString140(), DeviceId))
				{
					this.StartServer(firstKey, secondKey);
					return;
				}
			}
			else
			{
				this.ShowMessage(ReadFailedMessage, StringTable.LookupString23());
				this.EnableTransferControls();
			}
		}

        /// <summary>
        /// Writes a self-signed server certificate and its fresh 2048-bit RSA key. Subject and
        /// issuer are the same name and it is signed with its own key. folder is concatenated, not
        /// combined, so it must end with a path separator. The certificate file is written first.
        /// If the key write then fails, the certificate file stays on disk and false is returned.
        /// </summary>
        private bool WritePemCertificatePair(string name, string unused, string address, string folder, string certificateFile, string keyFile)
		{
			bool result = false;
			try
			{
                string a_ = this.validFrom.ToString(StringTable.LookupString1125());
				// The subject also embeds validFrom in the configured format, so two runs with
				// different start times give different subjects.
				string subject = StringTable.LookupString1459() + name + StringTable.LookupString1118() + address + StringTable.LookupString1118() + a_;
				RsaKeyPairGenerator rsaKeyPairGenerator = new RsaKeyPairGenerator();
				rsaKeyPairGenerator.Init(new KeyGenerationParameters(new global::Org.BouncyCastle.Security.SecureRandom(), 2048));
				AsymmetricCipherKeyPair keyPair = rsaKeyPairGenerator.GenerateKeyPair();
				X509V3CertificateGenerator x509V3CertificateGenerator = new X509V3CertificateGenerator();
				// The serial is a 68-bit probable prime, so it is always positive and never zero.
				x509V3CertificateGenerator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ProbablePrime(68, new Org.BouncyCastle.Security.SecureRandom()));
				x509V3CertificateGenerator.SetSubjectDN(new Org.BouncyCastle.Asn1.X509.X509Name(subject));
				x509V3CertificateGenerator.SetIssuerDN(new Org.BouncyCastle.Asn1.X509.X509Name(subject));
				x509V3CertificateGenerator.SetNotBefore(this.validFrom);
				x509V3CertificateGenerator.SetNotAfter(this.validTo);
				x509V3CertificateGenerator.SetPublicKey(keyPair.Public);
				Org.BouncyCastle.Asn1.X509.GeneralNames subjectAlternativeNames = new Org.BouncyCastle.Asn1.X509.GeneralNames(new Org.BouncyCastle.Asn1.X509.GeneralName[]
				{
					new Org.BouncyCastle.Asn1.X509.GeneralName(7, address),
					new Org.BouncyCastle.Asn1.X509.GeneralName(2, address)
				});
				x509V3CertificateGenerator.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.SubjectAlternativeName, false, subjectAlternativeNames);
				x509V3CertificateGenerator.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.ExtendedKeyUsage, false, new Org.BouncyCastle.Asn1.X509.ExtendedKeyUsage(new Org.BouncyCastle.Asn1.X509.KeyPurposeID[]
				{
					Org.BouncyCastle.Asn1.X509.KeyPurposeID.IdKPServerAuth
				}));
				Org.BouncyCastle.Crypto.ISignatureFactory signatureFactory = new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory(StringTable.LookupString1460(), keyPair.Private, new Org.BouncyCastle.Security.SecureRandom());
				Org.BouncyCastle.X509.X509Certificate x509Certificate = x509V3CertificateGenerator.Generate(signatureFactory);
				using (TextWriter writer = new StreamWriter(folder + certificateFile))
				{
					PemWriter pemWriter = new PemWriter(writer);
					pemWriter.WriteObject(x509Certificate);
					pemWriter.Writer.Flush();
				}
				using (TextWriter writer2 = new StreamWriter(folder + keyFile))
				{
					PemWriter pemWriter2 = new PemWriter(writer2);
					pemWriter2.WriteObject(keyPair.Private);
					pemWriter2.Writer.Flush();
				}
				result = true;
            } catch (Exception ex)
            {
				this.ShowMessage(ex.Message, StringTable.LookupString23());
			}
			return result;
		}

        /// <summary>
        /// Only the entry equal to str is inspected, and the substring tests run in order, so the
        /// first group that matches picks the profile. If no group matches, no profile is applied.
        /// </summary>
        private void ReportDetectedProduct(string str)
		{
            foreach (string str2 in this.PendingItemKeys)
            {
				if (str2 == str)
				{
					if (str2.IndexOf(StringTable.LookupString1012()) >= 0 || str2.IndexOf(StringTable.LookupString1013()) >= 0 || str2.IndexOf(StringTable.LookupString1014()) >= 0)
					{
						this.ApplyConnectionProfile(StringTable.LookupString388());
						return;
					}
					if (str2.IndexOf(StringTable.LookupString1015()) >= 0)
					{
						this.ApplyConnectionProfile(StringTable.LookupString392());
						return;
					}
					if (str2.IndexOf(StringTable.LookupString396()) >= 0 || str2.IndexOf(StringTable.LookupString400()) >= 0)
					{
						this.ApplyConnectionProfile(StringTable.LookupString396());
						return;
					}
					if (str2.IndexOf(StringTable.LookupString403()) >= 0)
					{
						this.ApplyConnectionProfile(StringTable.LookupString403());
						return;
					}
				}
			}
		}

        private void HideDirectory(string str)
		{
			if (Directory.Exists(str))
			{
				// ORs in Hidden, so other attributes stay as they were. A missing directory is
				// ignored.
				File.SetAttributes(str, File.GetAttributes(str) | FileAttributes.Hidden);
			}
        }

        /// <summary>
        /// Returns true without touching anything when both folders and their expected files exist.
        /// Any missing folder or file rebuilds both folders through PrepareStorage. The file names
        /// match those written by GenerateCertificateFiles.
        /// </summary>
        private bool CheckStorageFiles(bool extendedValidity)
		{
			string path = Path.Combine(PrimaryDataFile, StringTable.LookupString137());
			string path2 = Path.Combine(SecondaryDataFile, StringTable.LookupString1461());
			bool result = true;
			if (!Directory.Exists(PrimaryDataFile) || !Directory.Exists(SecondaryDataFile))
			{
				result = this.PrepareStorage(extendedValidity);
			}
			else if (Directory.Exists(PrimaryDataFile) && !File.Exists(path))
			{
				result = this.PrepareStorage(extendedValidity);
			}
			else if (Directory.Exists(SecondaryDataFile) && !File.Exists(path2))
			{
				result = this.PrepareStorage(extendedValidity);
			}
			return result;
		}

        /// <summary>
        /// Order matters. Both folders are removed and recreated, and the secondary one is hidden,
        /// before the files are generated into them. The return value is the key check only.
        /// GenerateCertificateFiles reports its own errors through ShowMessage.
        /// </summary>
        private bool PrepareStorage(bool extendedValidity)
		{
			bool flag = this.Evaluator.CheckKey(StringTable.LookupString140(), this.configKey);
			if (flag)
			{
                this.DeleteDirectory(this.PrimaryDataFile);
                this.DeleteDirectory(this.SecondaryDataFile);
				this.RetryUntilSuccess(this.PrimaryDataFile);
				this.RetryUntilSuccess(this.SecondaryDataFile);
				this.HideDirectory(this.SecondaryDataFile);
                this.GenerateCertificateFiles(this.PrimaryDataFile, this.SecondaryDataFile, extendedValidity);
			}
			return flag;
		}

        /// <summary>
        /// Polls once a second on the calling thread. The state text is '$'-separated and only
        /// field 0 is used. hostList, PendingItemKeys, hostTypes and hostPaths are read at the same
        /// index, so they must stay parallel and at least hostList.Count long. The loop exits only
        /// once index reaches hostList.Count. If hasPendingItem is never set again, it keeps
        /// polling.
        /// </summary>
        public void RunDistribution(object state)
        {
            string[] parts = state.ToString().Split(new char[]
            {
                '$'
            });
            this.CurrentSessionId = this.GetDeviceType(parts[0]);
            int index = 0;
            this.ConversionResult = this.Evaluator.ReadValue(StringTable.LookupString139(), StringTable.LookupString140(), StringTable.LookupString348());
            // Three specific results mean there is nothing to distribute. Only the transfer
            // controls are re-enabled and no thread is started.
            if (this.ConversionResult != StringTable.LookupString12() && this.ConversionResult != StringTable.LookupString23() && this.ConversionResult != StringTable.LookupString349())
            {
                this.RunOnUiThread(parts[0]);
                Thread finishThread = new Thread(new ThreadStart(this.FinishProcessing));
                finishThread.Start();
                while (true)
                {
                    if (this.hasPendingItem)
                    {
                        // Clearing the flag first means each item is started once. The next item
                        // waits until a handler sets hasPendingItem again.
                        this.hasPendingItem = false;
                        this.CurrentItemName = this.hostList[index];
                        string itemKey = this.PendingItemKeys[index];
                        string itemKind = this.hostTypes[index];
                        string itemPath = this.hostPaths[index];
                        this.WriteLog(this.CurrentSessionId, this.PendingItemKeys[index], this.hostList[index], StringTable.LookupString356());
                        this.ReportDetectedProduct(itemKey);
                        this.currentItemName = itemKey;
                        this.currentItemKind = itemKind;
                        this.currentItemPath = itemPath;
                        this.AppendLog(this.CurrentItemName + this.StartFlagSuffix);
                        Thread connectThread = new Thread(new ParameterizedThreadStart(this.ConnectToServer));
                        connectThread.Start(parts[0] + StringTable.LookupString71() + this.ConversionResult);
                        index++;
                        // This line is written right after the connect thread starts, not when
                        // that thread finishes.
                        this.AppendLog(this.CurrentItemName + this.DoneFlagSuffix);
                    }
                    if (index == this.hostList.Count)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }
            }
            else
            {
                this.EnableTransferControls();
            }
        }

        /// <summary>
        /// Deletes recursively and ignores every error, so a locked or missing folder is left as it
        /// is.
        /// </summary>
        private void DeleteDirectorySafe(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the issuing certificate: self-signed with subjectName as both subject and issuer,
        /// and marked as a CA by a critical BasicConstraints. The key pair is kept in this.keyPair.
        /// Every issuer-signed writer below uses it as the signing key and as the certificate key.
        /// The certificate and key go to separate folders.
        /// </summary>
        private bool GenerateCertificateFiles(string certificateFolder, string keyFolder, bool extendedValidity)
        {
            string certificateFile = StringTable.LookupString137();
            string keyFile = StringTable.LookupString1461();
            bool result = false;
            try
            {
                this.keyGenerator = new RsaKeyPairGenerator();
                this.keyGenerator.Init(new KeyGenerationParameters(new Org.BouncyCastle.Security.SecureRandom(), 2048));
                this.keyPair = this.keyGenerator.GenerateKeyPair();
                X509V3CertificateGenerator certificateGenerator = new X509V3CertificateGenerator();
                certificateGenerator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ProbablePrime(68, new Org.BouncyCastle.Security.SecureRandom()));
                certificateGenerator.SetSubjectDN(new Org.BouncyCastle.Asn1.X509.X509Name(this.subjectName));
                certificateGenerator.SetIssuerDN(new Org.BouncyCastle.Asn1.X509.X509Name(this.subjectName));
                if (extendedValidity)
                {
                    certificateGenerator.SetNotBefore(this.validFrom);
                    // With extended validity, the end is five years from the current UTC time, not
                    // from validFrom.
                    DateTime notAfter = DateTime.UtcNow.AddYears(5);
                    certificateGenerator.SetNotAfter(notAfter);
                }
                else
                {
                    certificateGenerator.SetNotBefore(this.validFrom);
                    certificateGenerator.SetNotAfter(this.validTo);
                }
                certificateGenerator.SetPublicKey(this.keyPair.Public);
                certificateGenerator.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.BasicConstraints, true, new Org.BouncyCastle.Asn1.X509.BasicConstraints(true));
                Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory signatureFactory = new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory(StringTable.LookupString1460(), this.keyPair.Private);
                Org.BouncyCastle.X509.X509Certificate certificate = certificateGenerator.Generate(signatureFactory);
                using (TextWriter writer = new StreamWriter(Path.Combine(certificateFolder, certificateFile)))
                {
                    PemWriter pemWriter = new PemWriter(writer);
                    pemWriter.WriteObject(certificate);
                    pemWriter.Writer.Flush();
                }
                using (TextWriter writer2 = new StreamWriter(Path.Combine(keyFolder, keyFile)))
                {
                    PemWriter pemWriter2 = new PemWriter(writer2);
                    pemWriter2.WriteObject(this.keyPair.Private);
                    pemWriter2.Writer.Flush();
                }
                result = true;
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
            }
            return result;
        }

        private bool WriteIssuerSignedPemFiles(string name, string unused, string address, string folder, string certificateFile, string keyFile)
        {
            bool result = false;
            try
            {
                // this.keyPair must already hold a key pair, which GenerateCertificateFiles sets.
                // If it is null, the exception is caught, the message is shown and false is
                // returned.
                AsymmetricCipherKeyPair issuerKeyPair = this.keyPair;
                string subject = StringTable.LookupString1462() + name + StringTable.LookupString1118() + address;
                // This is a version 1 certificate, so it carries no extensions: no alternative
                // names and no key usage. Only the subject differs from the issuer.
                X509V1CertificateGenerator certificateGenerator = new X509V1CertificateGenerator();
                certificateGenerator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ProbablePrime(68, new Org.BouncyCastle.Security.SecureRandom()));
                certificateGenerator.SetSubjectDN(new Org.BouncyCastle.Asn1.X509.X509Name(subject));
                certificateGenerator.SetIssuerDN(new Org.BouncyCastle.Asn1.X509.X509Name(this.subjectName));
                certificateGenerator.SetNotBefore(this.validFrom);
                certificateGenerator.SetNotAfter(this.validTo);
                // The certificate carries the issuer's own public key. The key file written below
                // is the issuer's private key, not a new pair.
                certificateGenerator.SetPublicKey(issuerKeyPair.Public);
                Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory signatureFactory = new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory(StringTable.LookupString1460(), this.keyPair.Private);
                Org.BouncyCastle.X509.X509Certificate certificate = certificateGenerator.Generate(signatureFactory);
                using (TextWriter writer = new StreamWriter(Path.Combine(folder, certificateFile)))
                {
                    PemWriter pemWriter = new PemWriter(writer);
                    pemWriter.WriteObject(certificate);
                    pemWriter.Writer.Flush();
                }
                using (TextWriter writer2 = new StreamWriter(Path.Combine(folder, keyFile)))
                {
                    PemWriter pemWriter2 = new PemWriter(writer2);
                    pemWriter2.WriteObject(issuerKeyPair.Private);
                    pemWriter2.Writer.Flush();
                }
                result = true;
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
            }
            return result;
        }

        /// <summary>
        /// Issues a server certificate under the issuing name with a DNS-only SAN. It saves it with
        /// the issuing private key as a PKCS#12 file protected by password. FileMode.Create
        /// overwrites an existing file.
        /// </summary>
        private bool WriteDnsPkcs12Bundle(string name, string unused, string address, string folder, string fileName, string password)
        {
            bool result = false;
            try
            {
                AsymmetricCipherKeyPair issuerKeyPair = this.keyPair;
                string subject = StringTable.LookupString1462() + name + StringTable.LookupString1118() + address;
                X509V3CertificateGenerator certificateGenerator = new X509V3CertificateGenerator();
                certificateGenerator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ProbablePrime(68, new Org.BouncyCastle.Security.SecureRandom()));
                certificateGenerator.SetSubjectDN(new Org.BouncyCastle.Asn1.X509.X509Name(subject));
                certificateGenerator.SetIssuerDN(new Org.BouncyCastle.Asn1.X509.X509Name(this.subjectName));
                certificateGenerator.SetNotBefore(this.validFrom);
                certificateGenerator.SetNotAfter(this.validTo);
                certificateGenerator.SetPublicKey(issuerKeyPair.Public);
                Org.BouncyCastle.Asn1.X509.GeneralNames subjectAlternativeNames = new Org.BouncyCastle.Asn1.X509.GeneralNames(new Org.BouncyCastle.Asn1.X509.GeneralName[]
                {
                    new Org.BouncyCastle.Asn1.X509.GeneralName(2, address)
                });
                certificateGenerator.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.SubjectAlternativeName, false, subjectAlternativeNames);
                certificateGenerator.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.ExtendedKeyUsage, false, new Org.BouncyCastle.Asn1.X509.ExtendedKeyUsage(new Org.BouncyCastle.Asn1.X509.KeyPurposeID[]
                {
                    Org.BouncyCastle.Asn1.X509.KeyPurposeID.IdKPServerAuth
                }));
                Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory signatureFactory = new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory(StringTable.LookupString1460(), this.keyPair.Private);
                Org.BouncyCastle.X509.X509Certificate certificate = certificateGenerator.Generate(signatureFactory);
                Org.BouncyCastle.Pkcs.Pkcs12Store store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
                Org.BouncyCastle.Pkcs.X509CertificateEntry certificateEntry = new Org.BouncyCastle.Pkcs.X509CertificateEntry(certificate);
                // The certificate and the key share the alias name + separator + address. The
                // key's chain holds only this certificate.
                store.SetCertificateEntry(name + StringTable.LookupString1118() + address, certificateEntry);
                Org.BouncyCastle.Pkcs.AsymmetricKeyEntry keyEntry = new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(issuerKeyPair.Private);
                store.SetKeyEntry(name + StringTable.LookupString1118() + address, keyEntry, new Org.BouncyCastle.Pkcs.X509CertificateEntry[]
                {
                    certificateEntry
                });
                using (FileStream stream = new FileStream(Path.Combine(folder, fileName), FileMode.Create, FileAccess.Write))
                {
                    store.Save(stream, password.ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());
                }
                result = true;
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
            }
            return result;
        }

        /// <summary>
        /// Same as WriteDnsPkcs12Bundle, except the SAN is an IP entry. address must be an IP
        /// literal or the call fails and returns false.
        /// </summary>
        private bool WriteIpPkcs12Bundle(string name, string unused, string address, string folder, string fileName, string password)
        {
            bool result = false;
            try
            {
                AsymmetricCipherKeyPair issuerKeyPair = this.keyPair;
                string subject = StringTable.LookupString1462() + name + StringTable.LookupString1118() + address;
                X509V3CertificateGenerator certificateGenerator = new X509V3CertificateGenerator();
                certificateGenerator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ProbablePrime(68, new Org.BouncyCastle.Security.SecureRandom()));
                certificateGenerator.SetSubjectDN(new Org.BouncyCastle.Asn1.X509.X509Name(subject));
                certificateGenerator.SetIssuerDN(new Org.BouncyCastle.Asn1.X509.X509Name(this.subjectName));
                certificateGenerator.SetNotBefore(this.validFrom);
                certificateGenerator.SetNotAfter(this.validTo);
                certificateGenerator.SetPublicKey(issuerKeyPair.Public);
                Org.BouncyCastle.Asn1.X509.GeneralNames subjectAlternativeNames = new Org.BouncyCastle.Asn1.X509.GeneralNames(new Org.BouncyCastle.Asn1.X509.GeneralName[]
                {
                    new Org.BouncyCastle.Asn1.X509.GeneralName(7, address)
                });
                certificateGenerator.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.SubjectAlternativeName, false, subjectAlternativeNames);
                certificateGenerator.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.ExtendedKeyUsage, false, new Org.BouncyCastle.Asn1.X509.ExtendedKeyUsage(new Org.BouncyCastle.Asn1.X509.KeyPurposeID[]
                {
                    Org.BouncyCastle.Asn1.X509.KeyPurposeID.IdKPServerAuth
                }));
                Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory signatureFactory = new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory(StringTable.LookupString1460(), this.keyPair.Private);
                Org.BouncyCastle.X509.X509Certificate certificate = certificateGenerator.Generate(signatureFactory);
                Org.BouncyCastle.Pkcs.Pkcs12Store store = new Org.BouncyCastle.Pkcs.Pkcs12StoreBuilder().Build();
                Org.BouncyCastle.Pkcs.X509CertificateEntry certificateEntry = new Org.BouncyCastle.Pkcs.X509CertificateEntry(certificate);
                store.SetCertificateEntry(name + StringTable.LookupString1118() + address, certificateEntry);
                Org.BouncyCastle.Pkcs.AsymmetricKeyEntry keyEntry = new Org.BouncyCastle.Pkcs.AsymmetricKeyEntry(issuerKeyPair.Private);
                store.SetKeyEntry(name + StringTable.LookupString1118() + address, keyEntry, new Org.BouncyCastle.Pkcs.X509CertificateEntry[]
                {
                    certificateEntry
                });
                using (FileStream stream = new FileStream(Path.Combine(folder, fileName), FileMode.Create, FileAccess.Write))
                {
                    store.Save(stream, password.ToCharArray(), new Org.BouncyCastle.Security.SecureRandom());
                }
                result = true;
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
            }
            return result;
        }

        /// <summary>
        /// PEM form of WriteIpPkcs12Bundle: the same IP-only SAN and server-auth usage. The issuing
        /// private key is written unencrypted next to the certificate.
        /// </summary>
        private bool WriteSignedPemFiles(string name, string unused, string address, string folder, string certificateFile, string keyFile)
        {
            bool result = false;
            try
            {
                AsymmetricCipherKeyPair issuerKeyPair = this.keyPair;
                string subject = StringTable.LookupString1462() + name + StringTable.LookupString1118() + address;
                X509V3CertificateGenerator certificateGenerator = new X509V3CertificateGenerator();
                certificateGenerator.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.ProbablePrime(68, new Org.BouncyCastle.Security.SecureRandom()));
                certificateGenerator.SetSubjectDN(new Org.BouncyCastle.Asn1.X509.X509Name(subject));
                certificateGenerator.SetIssuerDN(new Org.BouncyCastle.Asn1.X509.X509Name(this.subjectName));
                certificateGenerator.SetNotBefore(this.validFrom);
                certificateGenerator.SetNotAfter(this.validTo);
                certificateGenerator.SetPublicKey(issuerKeyPair.Public);
                Org.BouncyCastle.Asn1.X509.GeneralNames subjectAlternativeNames = new Org.BouncyCastle.Asn1.X509.GeneralNames(new Org.BouncyCastle.Asn1.X509.GeneralName[]
                {
                    new Org.BouncyCastle.Asn1.X509.GeneralName(7, address)
                });
                certificateGenerator.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.SubjectAlternativeName, false, subjectAlternativeNames);
                certificateGenerator.AddExtension(Org.BouncyCastle.Asn1.X509.X509Extensions.ExtendedKeyUsage, false, new Org.BouncyCastle.Asn1.X509.ExtendedKeyUsage(new Org.BouncyCastle.Asn1.X509.KeyPurposeID[]
                {
                    Org.BouncyCastle.Asn1.X509.KeyPurposeID.IdKPServerAuth
                }));
                Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory signatureFactory = new Org.BouncyCastle.Crypto.Operators.Asn1SignatureFactory(StringTable.LookupString1460(), this.keyPair.Private);
                Org.BouncyCastle.X509.X509Certificate certificate = certificateGenerator.Generate(signatureFactory);
                using (TextWriter writer = new StreamWriter(Path.Combine(folder, certificateFile)))
                {
                    PemWriter pemWriter = new PemWriter(writer);
                    pemWriter.WriteObject(certificate);
                    pemWriter.Writer.Flush();
                }
                using (TextWriter writer2 = new StreamWriter(Path.Combine(folder, keyFile)))
                {
                    PemWriter pemWriter2 = new PemWriter(writer2);
                    pemWriter2.WriteObject(issuerKeyPair.Private);
                    pemWriter2.Writer.Flush();
                }
                result = true;
            }
            catch (Exception ex)
            {
                this.ShowMessage(ex.Message, StringTable.LookupString23());
            }
            return result;
        }

        /// <summary>
        /// Order matters: the command is processed and the first message is sent before the remote
        /// file is synced. The reply goes out only when the sync returns the success status.
        /// Otherwise the peer is rejected, unless hostMode is the exempt mode, and the output
        /// directory is deleted.
        /// </summary>
        private void HandleClientConnection(string message, Socket socket, string reply, string extra)
        {
            this.ProcessCommand(StringTable.LookupString82(), this.currentItemName, this.currentItemKind, this.CurrentItemName, this.currentItemPath, extra);
            this.SendMessage(socket, message);
            string address = socket.RemoteEndPoint.ToString().Split(new char[]
            {
                ':'
            })[0];
            string status = this.SyncRemoteFile(address);
            if (status == StringTable.LookupString365())
            {
                this.SendMessage(socket, reply);
                this.IsDataLoaded = true;
            }
            else
            {
                if (this.hostMode != StringTable.LookupString629())
                {
                    this.OnConnectionRejected(socket, status);
                }
                this.DeleteFile(this.OutputDirectory);
                // Setting the flag lets RunDistribution move on to the next host. The success
                // branch does not set it.
                this.hasPendingItem = true;
            }
            this.LastMessage = status;
        }

        /// <summary>
        /// Same flow as HandleClientConnection, but the command is passed in and progress is logged
        /// with the full endpoint text, port included.
        /// </summary>
        private void HandleClientConnectionLogged(string message, Socket socket, string reply, string command, string extra = null)
		{
			string text = socket.RemoteEndPoint.ToString();
			this.AppendLog(text + this.connectedLogText);
			this.ProcessCommand(command, this.currentItemName, this.currentItemKind, this.CurrentItemName, this.currentItemPath, extra);
			this.SendMessage(socket, message);
			string address = text.Split(new char[]
			{
				':'
			})[0];
			this.AppendLog(text + this.DeviceSheetName);
			string text2 = this.SyncRemoteFile(address);
			if (text2 == StringTable.LookupString365())
			{
				this.SendMessage(socket, reply);
                this.IsDataLoaded = true;
			}
			else
			{
				if (this.hostMode != StringTable.LookupString629())
				{
					this.OnConnectionRejected(socket, text2);
				}
				this.DeleteFile(this.OutputDirectory);
				this.hasPendingItem = true;
			}
			this.LastMessage = text2;
		}

        /// <summary>
        /// All certificate writers read validFrom and validTo, so this must run before any of them.
        /// </summary>
        private void InitializeValidity()
		{
			this.validFrom = this.GetNotBeforeTime();
			this.validTo = this.GetExpiryDate();
		}

		private void ResetFolder(string path)
		{
			if (Directory.Exists(path))
			{
				this.DeleteDirectory(path);
			}
		}
	}
}
