using System;
using System.IO;
using System.Linq;
using App.Strings;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.OpenSsl;

namespace Records
{
    // Trial state, schedule switch, issuing-certificate checks and the work-folder steps of the
    // update jobs.
    public partial class MainForm4
    {
        /// <summary>
        /// Stores whether the usage time has run out, as the expiry message does.
        /// </summary>
        private void SaveUsageState()
        {
            EZ_UAQ_Utility_Framework4_7.Properties.Settings.Default.ShowTimeZeo = usageTimer.GetRemainingTime() == 0;
            EZ_UAQ_Utility_Framework4_7.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Switches the timed report (J18) on or off. It stays on only when the schedule passes
        /// ValidateSchedule, which names what is missing.
        /// </summary>
        private void ToggleSchedule()
        {
            ScheduleEnabled = !ScheduleEnabled;
            if (ScheduleEnabled && ValidateSchedule())
            {
                pollTimer.Start();
            }
            else
            {
                ScheduleEnabled = false;
                pollTimer.Stop();
            }
        }

        private DateTime GetNotBeforeTime()
        {
            return DateTime.UtcNow;
        }

        /// <summary>
        /// validFrom plus the chosen number of days (ReplayDelay), never beyond the longest
        /// lifetime allowed on that date. No choice (0 or less) takes the longest.
        /// </summary>
        private DateTime GetExpiryDate()
        {
            int limit = RenewalSchedule.GetLimitForDate(validFrom);
            int days = ReplayDelay > 0 && ReplayDelay < limit ? ReplayDelay : limit;
            return validFrom.AddDays(days);
        }

        /// <summary>
        /// The stored issuing certificate must still be valid when the certificates issued now
        /// expire (validTo).
        /// </summary>
        private bool IsCertificateCurrent()
        {
            if (!TryValidateCertificate())
            {
                return false;
            }
            Org.BouncyCastle.X509.X509Certificate issuer = ReadIssuerCertificate();
            return issuer.IsValidNow && issuer.NotAfter.ToUniversalTime() >= validTo.ToUniversalTime();
        }

        /// <summary>
        /// Loads the stored issuing certificate and key (written by GenerateCertificateFiles) into
        /// keyPair and subjectName; false, with the reason shown, when they are missing or do not
        /// belong together.
        /// </summary>
        private bool TryValidateCertificate()
        {
            try
            {
                Org.BouncyCastle.X509.X509Certificate issuer = ReadIssuerCertificate();
                AsymmetricCipherKeyPair pair;
                using (TextReader reader = File.OpenText(Path.Combine(SecondaryDataFile, StringTable.LookupString1461())))
                {
                    pair = (AsymmetricCipherKeyPair)new PemReader(reader).ReadObject();
                }
                // The issuing certificate signs itself, so this fails for a key of another pair.
                issuer.Verify(pair.Public);
                keyPair = pair;
                subjectName = issuer.SubjectDN.ToString();
                return true;
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message, StringTable.LookupString23());
                return false;
            }
        }

        private Org.BouncyCastle.X509.X509Certificate ReadIssuerCertificate()
        {
            using (TextReader reader = File.OpenText(Path.Combine(PrimaryDataFile, StringTable.LookupString137())))
            {
                return (Org.BouncyCastle.X509.X509Certificate)new PemReader(reader).ReadObject();
            }
        }

        /// <summary>
        /// Both workbooks must be present and their model lists loaded (TryLoadMappings).
        /// </summary>
        private bool ValidateCertificates(bool hasMapping, bool hasConfig)
        {
            return hasMapping && hasConfig && TryLoadMappings(false);
        }

        /// <summary>
        /// Copies the chosen files (OutputDirectory, '#'-separated) into folder, then lists the
        /// folder's files matching pattern in OutputDirectory, as the file picker does.
        /// </summary>
        private void LoadFolder(string folder, string pattern)
        {
            RetryUntilSuccess(folder);
            foreach (string file in OutputDirectory.Split('#').Where(File.Exists))
            {
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            }
            OutputDirectory = string.Join("#", Directory.GetFiles(folder, pattern));
        }

        /// <summary>
        /// A name typed at the prompt must be usable as a file name.
        /// </summary>
        private bool IsValidName(string name)
        {
            return name != null && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        /// Carries the options of one update step to the moment its setup program exits.
        /// </summary>
        private class SetupApplier
        {
            public MainForm4 Owner;

            public string FirstOption;

            public string SecondOption;

            public string Option;

            public bool HasFirstOption;

            public bool HasSecondOption;

            public bool Flag;

            public void InvokeSetup()
            {
                Owner.HandleStageResult(Flag, FirstOption, Option);
            }
        }

        /// <summary>
        /// EnumWindows callback: Found is set when a visible window belongs to one of the
        /// process ids in WindowHandles.
        /// </summary>
        private class ProcessFilter
        {
            public System.Collections.Generic.HashSet<uint> WindowHandles;

            public bool Found;

            public bool EnumWindowCallback(IntPtr hWnd, IntPtr lParam)
            {
                GetWindowThreadProcessId(hWnd, out uint processId);
                if (WindowHandles.Contains(processId) && IsWindowVisible(hWnd))
                {
                    Found = true;
                    return false;
                }
                return true;
            }
        }
    }
}
