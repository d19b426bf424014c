/*
 * Keeps a history index of recordings within a size or line limit, and appends change records and
 * debug logs to text files. WriteEntry and WriteTrimmedEntry each reread one setting from a JSON
 * config file. They then insert the new line through InsertHistoryLine, which rewrites the index
 * sorted newest first by its first '$' field, and then prune from the bottom of the file, where
 * the oldest lines end up. Pruning maps an index line back to a recording with GetDatedFolder and
 * FindArchiveFile, deletes that file, and removes its dated folder once it is empty. Errors during
 * deletion are logged and shown in a modal dialog instead of being thrown to the caller.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using App.Strings;
using Shell;

namespace Records
{
    /// <summary>
    /// folderMaxSize and MaxLine are set by ReadConfigFile just before they are used, and FileName
    /// and FilePath are overwritten by each pruning pass in TrimOldHistoryRecords.
    /// </summary>
    class FileJournal
    {
        #region 变量

        //设置文件夹最大容量
        long folderMaxSize = 5120 * 1024 * 1024L;
        //设置历史文件最大行数
        int MaxLine;
        //总容量定义成1024的结果
        private readonly long gbSize = 1024 * 1024 * 1024L;
        //配置文件位置
        private readonly string ConfigFilePath = StringTable.LookupString255();
        //配置对象
        private JObject ConfigObj;


        #endregion
        #region 函数

        /// <summary>
        /// 匹配Modbus名称
        /// </summary>
        /// <param name="var">变量串口</param>
        /// <returns>匹配到的名称</returns>
        public string ResolveCategory(string var)
        {
            // Name starts as the result returned when none of the probes below occurs in the first
            // '$' part of var.
            string Name = StringTable.LookupString12();
            // Split always yields at least one element, so nameArr[0] exists even when var holds
            // no '$'; a null var throws here.
            string[] nameArr = var.Split('$');
            // Probes are tested in this order and the first substring hit wins, so if one probe
            // text contains another, the earlier test shadows the later one; IndexOf(string)
            // compares using the current culture.
            if (nameArr[0].IndexOf(StringTable.fB()) >= 0)
                Name = StringTable.fb();
            else if (nameArr[0].IndexOf(StringTable.fC()) >= 0)
                Name = StringTable.fc();
            else if (nameArr[0].IndexOf(StringTable.fD()) >= 0)
                Name = StringTable.fd();
            else if (nameArr[0].IndexOf(StringTable.fE()) >= 0)
                Name = StringTable.fe();
            else if (nameArr[0].IndexOf(StringTable.fF()) >= 0)
                Name = StringTable.ff();
            else if (nameArr[0].IndexOf(StringTable.fG()) >= 0)
                Name = StringTable.fg();
            else if (nameArr[0].IndexOf(StringTable.fH()) >= 0)
                Name = StringTable.fh();
            else if (nameArr[0].IndexOf(StringTable.fI()) >= 0)
                Name = StringTable.fi();
            else if (nameArr[0].IndexOf(StringTable.fJ()) >= 0)
                Name = StringTable.fj();
            else if (nameArr[0].IndexOf(StringTable.fK()) >= 0)
               Name = StringTable.fk();
            else if (nameArr[0].IndexOf(StringTable.fL()) >= 0)
                Name = StringTable.fl();
            else if (nameArr[0].IndexOf(StringTable.fM()) >= 0)
                Name = StringTable.fm();
            else if (nameArr[0].IndexOf(StringTable.fN()) >= 0)
                Name = StringTable.fn();
            else if (nameArr[0].IndexOf(StringTable.fO()) >= 0)
                Name = StringTable.fo();
            else if (nameArr[0].IndexOf(StringTable.fP()) >= 0)
                Name = StringTable.fp();
            else if (nameArr[0].IndexOf(StringTable.fQ()) >= 0)
                Name = StringTable.fq();
            return Name;
        }
        /// <summary>
        /// 读取配置文件
        /// </summary>
        private void ReadConfigFile(String str)
        {
            // The config file is read and parsed on every call, so a changed setting applies from
            // the next write on.
            try
            {

                string configContent = File.ReadAllText(ConfigFilePath);
                ConfigObj = JObject.Parse(configContent);
            }
            catch (Exception e)
            {
                // A missing or malformed file is not fatal: the error is logged and an empty
                // object is used, which sends the setting to its default below.
                WriteDebugLog(e.Message);
                ConfigObj = new JObject();
            }
            // A missing key, a non-integer value and a negative number all end up as 0, and 0
            // selects the default in both branches below.
            if (int.TryParse(ConfigObj[str]?.ToString(), out int value))
            {
                if (value < 0)
                {
                    value = 0;
                }
            }
            else
            {
                value = 0;
            }
            // Only the field matching the requested key is updated; the other keeps whatever an
            // earlier call set.
            if (str == StringTable.LookupString259())
            {
                int folderMaxSizeGB = value;
                if (folderMaxSizeGB == 0)
                {
                    // 5 × 1,073,741,824 = 5,368,709,120 bytes, the same as the field's initial
                    // value of 5120 × 1024 × 1024.
                    folderMaxSize = 5 * gbSize;
                }
                else
                {
                    // For example, a setting of 5 gives 5 × 1,073,741,824 = 5,368,709,120 bytes,
                    // so this multiplier is 1 GB per unit.
                    folderMaxSize = folderMaxSizeGB * gbSize; // 这里先确保参与运算的都是long类型，防止溢出
                }
            }
            if (str == StringTable.LookupString260())
            {
                int maxLine = value;
                if (maxLine == 0)
                {
                    // 500 lines when the setting is absent, zero or negative; a setting of 1200 is
                    // used as is.
                    MaxLine = 500;
                }
                else
                {
                    MaxLine = maxLine;
                }
            }
        }
        #region 历史文件信息统计参数

        /// <summary>
        /// 历史文件数量记录信息
        /// </summary>
        /// <param name="data">文件开始时间</param>
        /// <param name="filePath">文件夹地址</param>
        /// <param name="fileName">记录文件名</param>
        public void WriteEntry(string data, string fileName, string filePath, string secondName, string HistoryDir, string allname)
        {
            // Only the size setting is reread here, because this path prunes by total size and
            // never uses MaxLine.
            ReadConfigFile(StringTable.LookupString259());
            // Fields are joined in this order: time, date, fileName, filePath, secondName.
            // InsertHistoryLine later sorts on the first field.
            string NEWNAME = allname + StringTable.LookupString71() + data + StringTable.LookupString71() + fileName + StringTable.LookupString71() + filePath + StringTable.LookupString71() + secondName + Environment.NewLine;

            // The insert must finish first so that the size check reads an index that already
            // contains the new line.
            InsertHistoryLine(HistoryDir, NEWNAME);
            EnforceFolderSizeLimit(HistoryDir);


        }
        /// <summary>
        /// 文件信息检查
        /// </summary>
        /// <param name="data">文件开始时间</param>
        /// <param name="filePath">文件夹地址</param>
        /// <param name="fileName">文件名</param>
        public void WriteTrimmedEntry(string data, string fileName, string filePath, string secondName, string HistoryDir, string allname)
        {
            // Lines written here carry a sixth field of False, which TrimOldHistoryRecords treats
            // as removable; five-field lines from WriteEntry are never removed by that method.
            ReadConfigFile(StringTable.LookupString260());
            string NEWNAME = allname + StringTable.LookupString71() + data + StringTable.LookupString71() + fileName + StringTable.LookupString71() + filePath + StringTable.LookupString71() + secondName + StringTable.LookupString71() + false.ToString() + Environment.NewLine;
            InsertHistoryLine(HistoryDir, NEWNAME);
            // MaxLine was just set by ReadConfigFile above, so it is at least 1 and 500 by
            // default.
            TrimOldHistoryRecords(HistoryDir, MaxLine);
        }
        /// <summary>
        /// 判断历史记录文件大小
        /// </summary>
        void InsertHistoryLine(string filePath, string historyData)
        {
            // The new line goes first so that among lines with an equal timestamp it stays on top,
            // since OrderByDescending keeps the input order of ties.
            List<string> HistoryLines = new List<string>();
            // TrimEnd drops the NewLine the caller appended, because WriteAllLines adds its own
            // line ending.
            HistoryLines.Add(historyData.TrimEnd());
            if (File.Exists(filePath))
            {
                string[] lines = File.ReadAllLines(filePath);
                HistoryLines.AddRange(lines);
            }
            // Blank lines and lines that split into fewer than five '$' parts are dropped from the
            // file on this rewrite, the new line included if it is short.
            List<string> sortedLines = HistoryLines
             .Where(line => !string.IsNullOrWhiteSpace(line))
             .Where(line => line.Split('$').Length >= 5)
             .OrderByDescending(line =>
             {
                 var parts = line.Split('$');
                 try
                 {
                     // Parsing follows the current culture; a first field that fails to parse
                     // sorts as MinValue, at the bottom, making that line the first candidate for
                     // pruning.
                     return DateTime.Parse(parts[0]); // 转为 DateTime 类型排序
                 }
                 catch
                 {
                     return DateTime.MinValue;
                 }
             })
             .ToList();
            // The whole index is read and rewritten on every insert.
            File.WriteAllLines(filePath, sortedLines);


        }

        /// <summary>
        /// 将历史记录写入文件头部（实现插入）
        /// </summary>
        void PrependHistoryLine(string filePath, string data)
        {
            // New content goes into a sibling temporary file, followed by the old file's bytes,
            // and the original is replaced only after both are written.
            string temFilePath = filePath + StringTable.uo();
            using (var writer = new FileStream(temFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
            {
                byte[] newContentBytes = Encoding.UTF8.GetBytes(data);
                writer.Write(newContentBytes, 0, newContentBytes.Length);
                if (File.Exists(filePath))
                {
                    using (var reader = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        // Both streams are closed when the using blocks end, which must happen
                        // before the Delete and Move below can act on these files.
                        reader.CopyTo(writer); // 将旧内容追加到新文件后
                    }
                }
            }
            // File.Move throws when the destination exists, so the old file is deleted first.
            File.Delete(filePath);
            File.Move(temFilePath, filePath);
        }

        #endregion
        #region 获得文件名称
        /// <summary>
        /// 文件名称
        /// </summary>
        private string FileName;
        /// <summary>
        /// 文件地址
        /// </summary>
        private string FilePath;
        /// <summary>
        /// 获得新文件夹名
        /// </summary>
        /// <param name="dateName">文件开始时间</param>
        /// <returns>文件夹的路径</returns>
        public static string GetDatedFolder(string dateName)
        {
            // 解析日期并生成文件夹名
            if (!DateTime.TryParse((dateName ?? StringTable.LookupString23()).Trim().TrimStart('\uFEFF'), out DateTime startTime))
            {
                // 日期解析失败时返回null
                return null;
            }
            // The folder depends only on the parsed start time, so every index line with the same
            // start time maps to the same folder.
            return   StringTable.kR() + startTime.ToString(StringTable.kq());
        }
        /// <summary>
        /// 获得完整的文件路径
        /// </summary>
        public static string FindArchiveFile(string dateName, string Time, string ReadTime, string fileName)
        {
            // 计算录制文件夹
            string RecordFolder = GetDatedFolder(dateName);
            // An unparseable date and a folder that no longer exists both yield null, which
            // callers treat as "no recording".
            if (RecordFolder == null || !Directory.Exists(RecordFolder))
            {
                return null;
            }
            if (!string.IsNullOrEmpty(fileName))
            {
                // The stored file name is tried first; the search pattern is used only when it is
                // empty or the file is gone.
                string storedPath = Path.Combine(RecordFolder, fileName);
                if (File.Exists(storedPath))
                {
                    return storedPath;
                }
            }
            string[] matchingFiles = Directory.GetFiles(RecordFolder, Time + StringTable.kN() + ReadTime + StringTable.uP());
            // Zero matches and several matches both give null, so an ambiguous recording is
            // handled the same as a missing one.
            if (matchingFiles.Length != 1)
            {
                // 文件不存在或数量不唯一时返回null
                return null;
            }

            // 返回唯一文件的路径
            return matchingFiles[0];
        }

        #endregion
        #region 超限
        /// <summary>
        /// 当超过阈值时，删除最后多余的行
        /// </summary>
        /// <param name="filePath">历史记录文件</param>
        /// <param name="HistoryCount">最大行数</param>
        private void TrimOldHistoryRecords(string filePath, int HistoryCount)
        {
            if (!File.Exists(filePath))
                return;

            List<string> records = File.ReadAllLines(filePath, Encoding.UTF8).ToList();

            // With HistoryCount 500, a file of 500 lines is left alone and one of 501 loses one
            // line.
            if (records.Count <= HistoryCount)
                return;
            // Walking from the end visits the oldest lines first, given the descending sort done
            // by InsertHistoryLine.
            for (int i = records.Count - 1; i >= 0; i--)
            {
                string[] delRey = records[i].Split('$');
                if (delRey.Length > 5)
                {
                    bool state = false;
                    // A sixth field that doesn't parse as a boolean leaves state false, so only a
                    // value of "True" in any letter case protects a line.
                    bool.TryParse(delRey[5], out state);
                    if (!state)
                    {
                        //获得删除文件信息
                        FileName = delRey[0].Trim().TrimStart('\uFEFF');
                        // The first field is used both to find the folder and, trimmed of
                        // whitespace and a byte-order mark, as the date of the recording.
                        FilePath = FindArchiveFile(FileName, delRey[1], delRey[2], delRey[4]);
                        if (FilePath != null)
                        {
                            DeleteFile(FilePath);
                        }
                        string RstFolder = GetDatedFolder(FileName);
                        if (RstFolder != null)
                        {
                            DeleteDirIfEmpty(RstFolder);
                        }
                        // The line is dropped whether or not its recording file was found.
                        records.RemoveAt(i);
                        // At most one line is removed per call, so a file far over HistoryCount
                        // shrinks by one line per write.
                        break;
                    }
                }

            }
            // The file is written back even when no line qualified for removal.
            File.WriteAllLines(filePath, records, Encoding.UTF8);
        }
        /// <summary>
        /// 判断文件夹是否为空，为空删除文件夹
        /// </summary>
        private void DeleteDirIfEmpty(string folderPath)
        {
            try
            {
                // Only an empty folder is removed; a folder still holding other recordings stays.
                if (Directory.Exists(folderPath) && !Directory.EnumerateFileSystemEntries(folderPath).Any())
                    Directory.Delete(folderPath);
            }
            catch (Exception e)
            {
                // The dialog is modal, so the calling thread waits until it is closed before the
                // error is logged.
                MessageBoxShow(e.Message, StringTable.LookupString23());
                WriteDebugLog(e.Message);
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        private void DeleteFile(string filePath)
        {
            try
            {

                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch (Exception e)
            {
                MessageBoxShow(e.Message, StringTable.LookupString23());
                WriteDebugLog(e.Message);
            }
        }
        #endregion
        #region 写测试日志
        /// <summary>
        /// 调试日志 将异常信息写入调试日志
        /// </summary>
        /// <param name="e"></param>
        void WriteDebugLog(string e)
        {
            string currentTime = DateTime.Now.ToString(StringTable.Dv());
            string logErrorPath = StringTable.dH();
            // The log is checked and possibly cleared before the appending writer opens it.
            PrepareDebugLogFile(logErrorPath);

            using (StreamWriter FileS = new StreamWriter(logErrorPath, true))
            {
                FileS.WriteLine(currentTime + StringTable.dh() + e);
            }

        }
        //调试日志文件检查
        private void PrepareDebugLogFile(string FilePath)
        {
            if (File.Exists(FilePath))
            {
                FileInfo fileInfo = new FileInfo(FilePath);
                // Integer division truncates to whole gigabytes first, so clearing starts at 11 ×
                // 1,073,741,824 bytes; a 10.9 GB file is kept.
                if (fileInfo.Length / gbSize > 10) //调试日志文件超过10G就清空一次  这样可以保证调试日志不会一直占用很多空间，而影响计算机性能 
                {
                    using (StreamWriter historyFileS = new StreamWriter(FilePath))
                    {
                        historyFileS.Write(StringTable.LookupString23());
                    }
                }
            }
            else
            {
                // File.Create returns an open stream, and closing it at once frees the file for
                // the writer that follows.
                File.Create(FilePath).Close();
            }
        }

        private void MessageBoxShow(string str, string anotherStr = "")
        {
            NoticeForm messageShow = new NoticeForm { Message = str, Title = anotherStr };
            // ShowDialog blocks until the user closes the form.
            messageShow.ShowDialog();
        }

        #endregion
        #region 测试文件信息检查函数
        //检查文件占用大小是否溢出
        void EnforceFolderSizeLimit(string logFilePath)
        {
            // folderMaxSize is compared against the total size of the recordings listed in the
            // index. While it is exceeded, the oldest recordings are deleted with their lines.
            if (!File.Exists(logFilePath))
                return;
            // Lines are kept in file order so that records and paths share indexes in the loop
            // below.
            List<string> records = File.ReadAllLines(logFilePath, Encoding.UTF8).ToList();
            List<string> paths = records.Select(line =>
            {
                string[] parts = line.Split('$');
                return parts.Length >= 5 ? FindArchiveFile(parts[0].Trim().TrimStart('\uFEFF'), parts[1], parts[2], parts[4]) : null;
            }).ToList();
            // FindArchiveFile returns only existing paths, and Distinct counts a file once even
            // when several lines point to it.
            long total = paths.Where(p => p != null).Distinct().Sum(p => new FileInfo(p).Length);
            bool changed = false;
            // The loop stops as soon as total is at or under the limit: with a 5 GB limit, a 6 GB
            // total and a 1.5 GB oldest file, one deletion brings the total to 4.5 GB and ends it.
            for (int i = records.Count - 1; i >= 0 && total > folderMaxSize; i--)
            {
                // Two lines can name the same file; it is counted and deleted once.
                if (paths[i] == null || !File.Exists(paths[i]))
                    continue;
                long length = new FileInfo(paths[i]).Length;
                DeleteFile(paths[i]);
                // DeleteFile swallows errors, so existence is checked again; a file that could not
                // be deleted keeps both its line and its share of total.
                if (File.Exists(paths[i]))
                    continue;
                total -= length;
                // Uses the deleted line's own start time to find its dated folder.
                string RstFolder = GetDatedFolder(records[i].Split('$')[0].Trim().TrimStart('\uFEFF'));
                if (RstFolder != null)
                {
                    DeleteDirIfEmpty(RstFolder);
                }
                records.RemoveAt(i);
                changed = true;
            }
            // The index is rewritten only when at least one line was removed.
            if (changed)
            {
                File.WriteAllLines(logFilePath, records, Encoding.UTF8);
            }
        }
        #endregion
        #region 写历史信息记录
        /// <summary>
        /// 历史改变变量信息  %变量名%旧值$新值$用户$方式
        /// </summary>
        /// <param name="data"></param>
        /// <param name="newValue"></param>
        /// <param name="oldValue"></param>
        /// <param name="way"></param>
        /// <param name="user"></param>
        /// <param name="logPath"></param>
        public void AppendRecord(string oldValue, string newValue, string user, string way, string logPath, string data)
        {
            // A run's start record and a device's reply record can come from two threads at once,
            // and the file takes one writer at a time.
            lock (this)
            {
                // The lock is taken on this instance, so it orders calls made through the same
                // FileJournal object only.
                RecordFileCheck(logPath);
                // Fields are joined with one separator and ended with another, without escaping,
                // so a value containing the separator shifts the fields after it.
                string historyData = data + StringTable.LookupString12() + oldValue + StringTable.LookupString12() + newValue + StringTable.LookupString12() + user + StringTable.LookupString12() + way + StringTable.LookupString38();

                using (StreamWriter historyFileS = new StreamWriter(logPath, true))
                {
                    historyFileS.Write(historyData);
                }
            }
        }
        //历史信息记录文件检查
        private void RecordFileCheck(string FilePath)
        {
            if (File.Exists(FilePath))
            {
                FileInfo fileInfo = new FileInfo(FilePath);
                // Same whole-gigabyte rule as PrepareDebugLogFile: the file is cleared once it
                // reaches 11 × 1,073,741,824 bytes.
                if (fileInfo.Length / gbSize > 10)
                {
                    using (StreamWriter historyFileS = new StreamWriter(FilePath))
                    {
                        historyFileS.Write(StringTable.LookupString23());
                    }
                }
            }
            else
            {
                File.Create(FilePath).Close();
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// 构造函数
        /// </summary>
        public FileJournal()
        {
        }
    }
}
