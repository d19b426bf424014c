/*
 * Builds paths under a folder in the user's profile directory and checks that a named profile
 * folder and its two required files exist, collecting one reason per failure. GetIndexPath and
 * GetDataPath build "<root>/<name>/<name><suffix>" with the same two suffixes that TryFindProfile
 * searches for, so the path builders and the check agree on layout. TryFindProfileMessage wraps
 * the check into a single text message.
 */
using App.Strings;
using System;
using System.Collections.Generic;
using System.IO;

namespace Records
{
    internal class ProfilePaths
    {
        /// <summary>
        /// 환경설정 파일 경로 지정
        /// </summary>
        public static string ProfileRoot()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),StringTable.LookupString1648());
        }

        /// <summary>
        /// When root is null, ProfileRoot() is used. For a profile "A" the result is root/A/A
        /// followed by the index suffix; GetDataPath differs only in its suffix.
        /// </summary>
        public static string GetIndexPath(string profileName, string root = null)
        {
            return Path.Combine(root ?? ProfileRoot(), profileName, profileName + StringTable.LookupString839());
        }

        public static string GetDataPath(string profileName, string root = null)
        {
            return Path.Combine(root ?? ProfileRoot(), profileName, profileName + StringTable.LookupString6());
        }
        /// <summary>
        /// 지정한 설비 폴더 및 필수 설정 파일 존재 여부 확인
        /// </summary>
        /// <param name="profileName">설비 코드</param>
        /// <param name="errors">오류 사유 목록</param>
        /// <param name="root">설정 파일이 위치한 루트 경로 (미입력 시 기본 경로 사용)</param>
        /// <returns>모든 조건을 충족하면 true, 누락 시 false</returns>
        public static bool TryFindProfile(string profileName, out List<string> errors, string root = null)
        {
            errors = new List<string>();

            // A null, empty or whitespace-only name stops at once with one error. The errors list
            // is never null when this method returns.
            if (string.IsNullOrWhiteSpace(profileName))
            {
                errors.Add(StringTable.LookupString2507());
                return false;
            }

            root = root ?? ProfileRoot();

            if (!Directory.Exists(root))
            {
                errors.Add(StringTable.LookupString2508() + root);
                return false;
            }

            string profileDirectory = null;

            // Only direct subfolders are searched, and names must match exactly with ordinal,
            // case-sensitive comparison. A folder named "a" will not satisfy a request for "A",
            // even on a file system that ignores case.
            foreach (string directory in Directory.GetDirectories(root))
            {
                if (string.Equals(Path.GetFileName(directory), profileName, StringComparison.Ordinal))
                {
                    profileDirectory = directory;
                    break;
                }
            }

            if (profileDirectory == null)
            {
                errors.Add(StringTable.LookupString2509() + profileName);
                return false;
            }

            var files = Directory.GetFiles(profileDirectory);

            // Unlike the earlier checks, this loop does not stop at the first missing file, so
            // both missing files are reported and errors can hold two entries.
            foreach (var fileName in new[] { profileName + StringTable.LookupString839(), profileName + StringTable.LookupString6() })
            {
                bool found=false;

                foreach(var file in files)
                {
                    if (String.Equals(Path.GetFileName(file), fileName, StringComparison.Ordinal))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found) errors.Add(StringTable.LookupString2510() + fileName);
            }

            // The result is true only when no step added an error.
            return errors.Count == 0;
        }

        public static bool TryFindProfileMessage(string profileName, out string message, string root = null)
        {
            var found = TryFindProfile(profileName, out var errors, root);
            // On failure, every collected reason is joined into one message, one reason per line.
            message = found ? StringTable.LookupString174() : string.Join(Environment.NewLine, errors);
            return found;
        }


    }
}
