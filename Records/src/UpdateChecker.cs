using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Linq;
using App.Strings;

namespace Records
{
    class UpdateChecker
    {
        public void ShowUpdateStatus(string language, string latest, string current)
        {
            string baseVersion = StringTable.LookupString2453();
            // Every branch below picks one of three strings by language: two specific language
            // values, then a default for all others.
            if (latest != StringTable.LookupString814() && latest != StringTable.LookupString12())
            {
                // Only the text before the first '-' is compared.
                if (latest.Split('-')[0] == StringTable.LookupString388())
                {
                    // CompareTo returns a negative, zero or positive number, so "< 1" holds when
                    // current is at or below the base version. Equal versions give 0 and take this
                    // branch.
                    if (CompareVersions(current, baseVersion) < 1)
                    {
                        if (language == StringTable.LookupString722())
                            OpenLink(StringTable.LookupString2454());
                        else if (language == StringTable.LookupString721())
                            OpenLink(StringTable.LookupString2455());
                        else
                            OpenLink(StringTable.LookupString2456());
                    }
                    else if (latest.IndexOf(StringTable.LookupString2457()) >= 0)
                    {
                        if (language == StringTable.LookupString722())
                            OpenLink(StringTable.LookupString2454());
                        else if (language == StringTable.LookupString721())
                            OpenLink(StringTable.LookupString2455());
                        else
                            OpenLink(StringTable.LookupString2456());
                    }
                    else
                    {
                        // Here the latest text itself is appended to the language's link prefix.
                        if (language == StringTable.LookupString722())
                            OpenLink(StringTable.LookupString2458() + latest);
                        else if (language == StringTable.LookupString721())
                            OpenLink(StringTable.LookupString2459() + latest);
                        else
                            OpenLink(StringTable.LookupString2460() + latest);
                    }
                }
                else
                {
                    if (language == StringTable.LookupString722())
                        OpenLink(StringTable.LookupString2458() + latest);
                    else if (language == StringTable.LookupString721())
                        OpenLink(StringTable.LookupString2459() + latest);
                    else
                        OpenLink(StringTable.LookupString2460() + latest);
                }
            }
            else
            {
                // This reserved value opens four links in a row for the chosen language. The other
                // reserved value only shows a message.
                if (latest == StringTable.LookupString12())
                {
                    if (language == StringTable.LookupString722())
                    {
                        OpenLink(StringTable.LookupString2461());
                        OpenLink(StringTable.LookupString2462());
                        OpenLink(StringTable.LookupString2463());
                        OpenLink(StringTable.LookupString2464());
                    }
                    else if (language == StringTable.LookupString721())
                    {
                        OpenLink(StringTable.LookupString2465());
                        OpenLink(StringTable.LookupString2466());
                        OpenLink(StringTable.LookupString2467());
                        OpenLink(StringTable.LookupString2468());
                    }
                    else
                    {
                        OpenLink(StringTable.LookupString2469());
                        OpenLink(StringTable.LookupString2470());
                        OpenLink(StringTable.LookupString2471());
                        OpenLink(StringTable.LookupString2472());
                    }
                }
                else
                {
                    if (language == StringTable.LookupString722())
                        MessageBox.Show(StringTable.LookupString2473());
                    else if (language == StringTable.LookupString721())
                        MessageBox.Show(StringTable.LookupString2474());
                    else
                        MessageBox.Show(StringTable.LookupString2475());
                }
            }
        }

        public int CompareVersions(string left, string right)
        {
            // A blank current version is replaced by a default before parsing.
            if (string.IsNullOrWhiteSpace(left))
            {
                left = StringTable.LookupString2164();
            }
            // Only the trimmed text before the first '/' counts on the left. The right side goes
            // to ParseVersion whole.
            string leftText = left.Split('/')[0].Trim();
            Version leftVersion = ParseVersion(leftText);
            Version rightVersion = ParseVersion(right);
            return leftVersion.CompareTo(rightVersion);
        }
        /// <summary>
        /// Strict variant: the left text is not trimmed, and both sides go to the Version
        /// constructor, which throws on malformed text instead of falling back to zero.
        /// </summary>
        public int CompareFirstVersion(string left, string right)
        {
            if (left == StringTable.LookupString23() || left == StringTable.LookupString12())
            {
                left = StringTable.LookupString2164();
            }
            string[] parts = left.Split('/');
            Version rightVersion = new Version(right);
            Version leftVersion = new Version(parts[0]);
            return leftVersion.CompareTo(rightVersion);
        }

        private Version ParseVersion(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new Version(0, 0, 0, 0);
            }

            text = text.Trim();

            // Only the first regex match within the text is used, so any surrounding words are
            // dropped.
            Match match = Regex.Match(text, StringTable.LookupString2476());
            if (!match.Success)
            {
                return new Version(0, 0, 0, 0);
            }

            string value = match.Value;
            // Version needs at least a major and a minor part, so a lone number would fail
            // TryParse without this appended part.
            if (!value.Contains('.'))
            {
                value += StringTable.LookupString2477();
            }

            Version result;
            if (!Version.TryParse(value, out result))
            {
                return new Version(0, 0, 0, 0);
            }

            return result;
        }

        public void OpenLink(string link)
        {
            // The link is joined to a fixed prefix and handed to Process.Start as a single string.
            Process.Start(StringTable.LookupString1630() + link);
        }
    }
}
