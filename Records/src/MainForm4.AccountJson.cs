/*
 * Turns account and tag data held by the form into JSON files. BuildGroupedItem collapses a group
 * of accounts into one account. ExportRecordsAsJson, BuildAndWriteEntries and SaveNumberedList
 * each build one JObject and pass it to SaveJsonFile, while WriteGroupedJsonFile writes its file
 * directly. AppendEntry and AppendCategoryEntry add one keyed object to a JObject and merge into
 * an existing key instead of adding a duplicate. SaveNumberedList and WriteGroupedJsonFile also
 * append "number + separator + name" strings to InputNames, OutputNames or ExtraNames, and
 * ActivateMode sets the SchemaName that ExportRecordsAsJson later reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;      
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using OpcUaAndMqttConvertInformation;
using App.Strings;

namespace Records
{
    public partial class MainForm4 : Form
    {
        /// <summary>
        /// Builds one account from a group that shares a key. For each field it takes the value
        /// from the last account in the group where that field passes its filter, so later accounts
        /// win. Four fields fall back to a second field and then to a StringTable default.
        /// LastOrDefault gives null when nothing matches, which is what lets each ?? default apply.
        /// </summary>
        private static Account BuildGroupedItem(IGrouping<string, Account> ba)
        {
            Account q = new Account();
                q.a(ba.Key);
                // If no account in the group passes the filter, LastOrDefault passes the type's
                // default to A.
                q.A(ba.Where(DelegateCache.Instance.HasNonBlankRecordName).Select(DelegateCache.Instance.SelectRecordName).LastOrDefault());
                q.A(ba.Where(DelegateCache.Instance.HasPositiveCount).Select(DelegateCache.Instance.SelectRecordCount).LastOrDefault());
                List<string> list = ba.Where(DelegateCache.Instance.HasNonBlankRecordValue).Select(DelegateCache.Instance.SelectRecordValue).ToList<string>();
                // Example: a group of three accounts whose value fields are "", "x" and "y" gives
                // "y". If all three are blank, the last non-blank kind is used, and if that is
                // also missing, StringTable.Ny().
                q.B((list.Any<string>()) ? list.Last<string>() : (ba.Where(DelegateCache.Instance.HasNonBlankRecordKind).Select(DelegateCache.Instance.SelectRecordKind).LastOrDefault<string>() ?? StringTable.Ny()));
                List<string> list2 = ba.Where(DelegateCache.Instance.HasNonBlankRecordTag).Select(DelegateCache.Instance.SelectRecordTag).ToList<string>();
                q.b((list2.Any<string>()) ? list2.Last<string>() : (ba.Where(DelegateCache.Instance.HasNonBlankRecordLabel).Select(DelegateCache.Instance.SelectRecordLabel).LastOrDefault<string>() ?? StringTable.NZ()));
                List<string> list3 = ba.Where(DelegateCache.Instance.HasNonBlankRecordCode).Select(DelegateCache.Instance.SelectRecordCode).ToList<string>();
                q.C((list3.Any<string>()) ? list3.Last<string>() : (ba.Where(DelegateCache.Instance.HasNonBlankRecordId).Select(DelegateCache.Instance.SelectRecordId).LastOrDefault<string>() ?? StringTable.Nz()));
                List<string> list4 = ba.Where(DelegateCache.Instance.HasNonBlankRecordTitle).Select(DelegateCache.Instance.SelectRecordTitle).ToList<string>();
                q.c((list4.Any<string>()) ? list4.Last<string>() : (ba.Where(DelegateCache.Instance.HasNonBlankRecordSubtitle).Select(DelegateCache.Instance.SelectRecordSubtitle).LastOrDefault<string>() ?? StringTable.MS()));
                // The note field has no secondary field, only the StringTable default.
                q.D(ba.Where(DelegateCache.Instance.HasNonBlankRecordNote).Select(DelegateCache.Instance.SelectRecordNote).LastOrDefault<string>() ?? StringTable.nA());
				return q;
        }

        /// <summary>
        /// Writes one JSON object keyed by each account's B() value, using the four lists merged by
        /// MergeDistinctByName. It returns true once SaveJsonFile returns, and false after
        /// reporting any exception.
        /// </summary>
        private bool ExportRecordsAsJson(List<Account> ba, List<Account> bb, List<Account> bc, List<Account> bd)
        {
            List<Account> list = MergeDistinctByName(ba, bb, bc, bd);
            bool result = false;
            // Becomes true once at least one account is processed, so an empty merged list passes
            // false to SaveJsonFile.
            bool flag = false;
            try
            {
                JObject jobject = new JObject();
                foreach (Account q in list)
                {
                    flag = true;
                    string text = StringTable.LookupString23();
                    string text2;
                    // SchemaName is set by ActivateMode. When it contains the StringTable.jN()
                    // text, every entry gets the same fixed suffix instead of its own B() value.
                    if (SchemaName.IndexOf(StringTable.jN()) != -1)
                    {
                        text2 = StringTable.na();
                    }
                    else
                    {
                        text2 = q.B();
                    }
                    // The outer property name is always the account's B() value, whichever branch
                    // set text2 above.
                    text = q.B();
                    string text3 = StringTable.nB() + text2;
                    // int.Parse throws FormatException on non-numeric text and OverflowException
                    // on values outside Int32. Either one lands in the catch, so the whole export
                    // returns false and nothing is saved.
                    int num = int.Parse(q.b());
                    int num2 = int.Parse(q.C());
                    string text4 = q.c();
                    int num3 = int.Parse(q.D());
                    int num4 = int.Parse(q.Avatar);
                    JObject jobject2 = new JObject
                    {
                        {
                            StringTable.nb(),
                            text3
                        },
                        {
                            StringTable.Fk(),
                            num
                        },
                        {
                            StringTable.FL(),
                            num2
                        },
                        {
                            StringTable.Fl(),
                            text4
                        },
                        {
                            StringTable.FM(),
                            num3
                        },
                        {
                            StringTable.Eo(),
                            num4
                        }
                    };
                    // Two accounts with the same B() value share one property. Merge lets the
                    // later account's scalar values replace the earlier ones.
                    if (jobject.ContainsKey(text))
                    {
                        ((JObject)jobject[text]).Merge(jobject2);
                    }
                    else
                    {
                        jobject.Add(new JProperty(text, new JObject(jobject2)));
                    }
                }
                string text5 = StringTable.nC();
                SaveJsonFile(text5, jobject, flag);
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                // The message is shown to the user and then logged, and false is returned instead
                // of rethrowing.
                ShowMessage(ex.Message, StringTable.LookupString23());
                LogError(ex.Message);
            }
            return result;
        }
        
        /// <summary>
        /// Builds JSON entries from the "$"-separated strings in bb. The part after the first "$"
        /// is looked up in the tag items from bc and then bd. The part before it becomes the output
        /// key. ba selects which fields are written, and the file is saved to path be.
        /// </summary>
        private bool BuildAndWriteEntries(string ba, List<string> bb, Dictionary<string, List<TagItem>> bc, Dictionary<string, List<TagItem>> bd, string be)
        {
            bool result = false;
            bool flag = false;
            try
            {
                // These values persist across loop iterations. An entry whose tag is missing, or
                // whose b() equals the previous one, is appended again with the values kept from
                // the previous entry.
                string b = StringTable.LookupString23();
                string b2 = StringTable.LookupString23();
                string b3 = StringTable.LookupString23();
                string a = StringTable.LookupString23();
                int num = 0;
                int num2 = 0;
                int num3 = 0;
                int o = 0;
                bool b4 = false;
                // ToDictionary throws ArgumentException if two tag items share a name. Because
                // this runs inside the try, that is reported like any other failure and the method
                // returns false.
                Dictionary<string, TagItem> m = bc.SelectMany(DelegateCache.Instance.ScanRecordsOfPair).ToDictionary(DelegateCache.Instance.SelectScanRecordName, DelegateCache.Instance.IdentityScanRecordF);
                Dictionary<string, TagItem> m2 = bd.SelectMany(DelegateCache.Instance.ScanRecordsOfPairAlt).ToDictionary(DelegateCache.Instance.SelectScanRecordNameAlt, DelegateCache.Instance.IdentityScanRecordG);
                JObject jobject = new JObject();
                foreach (string text in bb)
                {
                    // The flag is reset for every entry, so the value passed to SaveJsonFile
                    // reflects only whether the last entry refreshed the values.
                    flag = false;
                    string[] array = text.Split(new char[]
                    {
                        '$'
                    });
                    TagItem item;
                    // An entry without a "$" has no array[1], and the IndexOutOfRangeException is
                    // caught below. bc is searched before bd, so a name present in both uses the
                    // bc item.
                    if (m.TryGetValue(array[1], out item) || m2.TryGetValue(array[1], out item))
                    {
                        string text2 = item.b() ?? StringTable.LookupString23();
                        // Example: "P$t1" and then "Q$t2", where both tags have the same b()
                        // value. The second entry skips this block and keeps b2 = "P", so the
                        // entry is merged again under "P" and "Q" is never written.
                        if (b != text2)
                        {
                            if (ba == StringTable.Ei())
                            {
                                flag = true;
                                b3 = (item.C() ?? StringTable.LookupString23());
                                a = (item.c() ?? StringTable.LookupString23());
                                // A null field falls back to StringTable.LookupString23() before
                                // parsing. A parse failure aborts the whole file through the
                                // catch.
                                num = int.Parse(item.D() ?? StringTable.LookupString23());
                                num2 = int.Parse(item.d() ?? StringTable.LookupString23());
                                num3 = int.Parse(item.E() ?? StringTable.LookupString23());
                                b2 = array[0];
                                b = text2;
                            }
                            else
                            {
                                flag = true;
                                if (ba == StringTable.EK())
                                {
                                    // Only the StringTable.EK() mode reads H() and g(). In other
                                    // modes o and b4 keep their values from earlier iterations, or
                                    // 0 and false.
                                    o = int.Parse(item.H() ?? StringTable.LookupString23());
                                    b4 = converter.TextToBollinger(item.g().ToLower());
                                }
                                num = int.Parse(item.D() ?? StringTable.LookupString23());
                                num2 = int.Parse(item.d() ?? StringTable.LookupString23());
                                b2 = array[0];
                                b = text2;
                            }
                        }
                    }
                    // An entry is appended even when the lookup failed, using whatever values are
                    // current.
                    if (ba == StringTable.Ei())
                    {
                        AppendEntry(jobject, b2, b3, a, num, num2, num3);
                    }
                    else
                    {
                        AppendCategoryEntry(ba, jobject, b2, b4, o, num, num2);
                    }
                }
                SaveJsonFile(be, jobject, flag);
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
        /// Adds or updates the object stored under key bb in ba, with five fields from bc through
        /// bg. If the key already exists, Merge overwrites those fields in place, so repeated keys
        /// keep one property holding the latest values.
        /// </summary>
        private void AppendEntry(JObject ba, string bb, string bc, string bd, int be, int bf, int bg)
        {
            JObject jobject = new JObject
            {
                {
                    StringTable.Em(),
                    bc
                },
                {
                    StringTable.EN(),
                    bd
                },
                {
                    StringTable.kX(),
                    be
                },
                {
                    StringTable.EO(),
                    bf
                },
                {
                    StringTable.Eo(),
                    bg
                }
            };
            if (ba.ContainsKey(bb))
            {
                ((JObject)ba[bb]).Merge(jobject);
                return;
            }
            ba.Add(new JProperty(bb, new JObject(jobject)));
        }
        
        /// <summary>
        /// Writes a per-key object in one of two shapes. In StringTable.EK() mode it holds the two
        /// counts, the converted flag, the extra number and a fixed 3. In any other mode it holds
        /// only the two counts. An existing key is merged as in AppendEntry.
        /// </summary>
        private void AppendCategoryEntry(string ba, JObject bb, string bc, bool bd, int be, int bf, int bg)
        {
            if (ba == StringTable.EK())
            {
                JObject value = new JObject
                {
                    {
                        StringTable.kX(),
                        bf
                    },
                    {
                        StringTable.EO(),
                        bg
                    },
                    {
                        StringTable.ER(),
                        bd
                    },
                    {
                        StringTable.Lb(),
                        be
                    },
                    {
                        StringTable.nc(),
                        3
                    }
                };
                if (bb.ContainsKey(bc))
                {
                    ((JObject)bb[bc]).Merge(value);
                    return;
                }
                bb.Add(new JProperty(bc, new JObject(value)));
                return;
            }
            else
            {
                JObject value2 = new JObject
                {
                    {
                        StringTable.kX(),
                        bf
                    },
                    {
                        StringTable.EO(),
                        bg
                    }
                };
                if (bb.ContainsKey(bc))
                {
                    ((JObject)bb[bc]).Merge(value2);
                    return;
                }
                bb.Add(new JProperty(bc, new JObject(value2)));
                return;
            }
        }

        /// <summary>
        /// Returns false when two tag names, among those whose G() value matches an account's B()
        /// value, give the same G() value in a row. Accounts are first de-duplicated by trimmed
        /// name, ignoring case, and the first of each group is kept. The result is only reported
        /// through ShowMessage and the return value.
        /// </summary>
        private bool ValidateUniqueNames(List<Account> ba, List<Account> bb, List<string> bc, Dictionary<string, List<TagItem>> bd, Dictionary<string, List<TagItem>> be)
        {
            bool result = true;
            string text = StringTable.LookupString23();
            // a2 holds the last matched G() value and is not reset between accounts. A match
            // repeated consecutively, even across two accounts, therefore counts as a duplicate.
            string a2 = StringTable.LookupString23();
            List<Account> list = ba.Concat(bb).GroupBy(DelegateCache.Instance.SelectTrimmedOrNull, StringComparer.OrdinalIgnoreCase).Select(DelegateCache.Instance.FirstRecordOfGroup).ToList<Account>();
            // These dictionaries are built outside any try, so a duplicate tag name throws
            // ArgumentException out of the method.
            Dictionary<string, TagItem> m = bd.SelectMany(DelegateCache.Instance.ScanRecordsOfPairB).ToDictionary(DelegateCache.Instance.SelectScanRecordNameB, DelegateCache.Instance.IdentityScanRecordH);
            Dictionary<string, TagItem> m2 = be.SelectMany(DelegateCache.Instance.ScanRecordsOfPairC).ToDictionary(DelegateCache.Instance.SelectScanRecordNameC, DelegateCache.Instance.IdentityScanRecordI);
            for (int i = 0; i < list.Count<Account>(); i++)
            {
                string a3 = list[i].B().ToString();
                for (int j = 0; j < bc.Count<string>(); j++)
                {
                    string btName = bc[j];
                    TagItem item;
                    if (m.TryGetValue(btName, out item) || m2.TryGetValue(btName, out item))
                    {
                        text = (item.G() ?? StringTable.LookupString23());
                        if (a3 == text)
                        {
                            if (a2 == text)
                            {
                                // The message is shown once for every repeated match, not once per
                                // run.
                                ShowMessage(DuplicateDataMessage, StringTable.LookupString23());
                                result = false;
                            }
                            a2 = text;
                        }
                    }
                }
            }
            return result;
        }
        
        /// <summary>
        /// Writes every string in ba under one fixed property, numbered from "1". Each name is also
        /// appended to InputNames as "number + separator + name". The file name is bb plus a
        /// StringTable suffix.
        /// </summary>
        private bool SaveNumberedList(List<string> ba, string bb)
        {
            int num = 0;
            bool result = false;
            bool flag = false;
            try
            {
                JObject jobject = new JObject();
                string propertyName = StringTable.LD();
                for (int i = 0; i < ba.Count<string>(); i++)
                {
                    // The flag is reset and then set again on both branches, so it is true
                    // whenever the list is not empty.
                    flag = false;
                    string od = ba[i];
                    num++;
                    string text = num.ToString();
                    JObject content = new JObject
                    {
                        {
                            StringTable.EM(),
                            od
                        }
                    };
                    // Only the first iteration takes the else branch, which creates the container.
                    // Every later iteration adds to it. Numbers are unique, so Add never meets an
                    // existing name.
                    if (jobject.ContainsKey(propertyName))
                    {
                        flag = true;
                        ((JObject)jobject[propertyName]).Add(new JProperty(text, new JObject(content)));
                    }
                    else
                    {
                        flag = true;
                        jobject.Add(new JProperty(propertyName, new JObject(new JProperty(text, new JObject(content)))));
                    }
                    InputNames.Add(text + StringTable.LookupString71() + od);
                }
                string text2 = bb + StringTable.nD();
                SaveJsonFile(text2, jobject, flag);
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
        /// Groups tag names under each account's B() value and numbers them across all accounts.
        /// Each numbered name is recorded in OutputNames when ba is StringTable.EK(), and in
        /// ExtraNames otherwise. The JSON is written indented to bg plus a suffix, directly rather
        /// than through SaveJsonFile.
        /// </summary>
        private bool WriteGroupedJsonFile(string ba, List<Account> bb, List<Account> bc, List<string> bd, Dictionary<string, List<TagItem>> be, Dictionary<string, List<TagItem>> bf, string bg)
        {
            List<Account> list = bb.Concat(bc).GroupBy(DelegateCache.Instance.SelectTrimmedOrNullAlt, StringComparer.OrdinalIgnoreCase).Select(DelegateCache.Instance.FirstRecordOfGroupAlt).ToList();
            Dictionary<string, TagItem> dictionary = be.SelectMany(DelegateCache.Instance.ScanRecordsOfPairD).ToDictionary(DelegateCache.Instance.SelectScanRecordNameD, DelegateCache.Instance.IdentityScanRecordJ);
            Dictionary<string, TagItem> dictionary2 = bf.SelectMany(DelegateCache.Instance.ScanRecordsOfPairE).ToDictionary(DelegateCache.Instance.SelectScanRecordNameE, DelegateCache.Instance.IdentityScanRecordK);
            bool result = false;
            try
            {
                int num = 0;
                JObject jobject = new JObject();
                JObject jobject2 = new JObject();
                for (int i = 0; i < list.Count<Account>(); i++)
                {
                    string mp = list[i].B().ToString();
                    for (int j = 0; j < bd.Count<string>(); j++)
                    {
                        string si = bd[j];
                        // A name found in neither dictionary keeps the default text, which can
                        // match an account with that same B() value.
                        string text = StringTable.LookupString23();
                        TagItem d2;
                        if (dictionary.TryGetValue(si, out d2) || dictionary2.TryGetValue(si, out d2))
                        {
                            text = (d2.G() ?? StringTable.LookupString23());
                        }
                        if (mp == text)
                        {
                            // The counter is not reset per account. Two matches for account A and
                            // one for B are numbered "1", "2" and "3".
                            num++;
                            string text2 = num.ToString();
                            string nrBizName = si;
                            if (ba == StringTable.EK())
                            {
                                OutputNames.Add(text2 + StringTable.LookupString71() + nrBizName);
                            }
                            else
                            {
                                ExtraNames.Add(text2 + StringTable.LookupString71() + nrBizName);
                            }
                            jobject2 = new JObject
                            {
                                {
                                    StringTable.EM(),
                                    nrBizName
                                }
                            };
                            if (jobject.ContainsKey(mp))
                            {
                                ((JObject)jobject[mp]).Add(new JProperty(text2, jobject2));
                            }
                            else
                            {
                                jobject.Add(new JProperty(mp, new JObject(new JProperty(text2, jobject2))));
                            }
                        }
                        else
                        {
                            // The first name that does not match ends the scan for this account.
                            // For example, with bd = [x, y, z] where only x and z match A, A gets
                            // only "1" for x. An account whose first name fails gets an empty
                            // object, and merging an empty object changes nothing.
                            jobject2 = new JObject();
                            if (jobject.ContainsKey(mp))
                            {
                                ((JObject)jobject[mp]).Merge(jobject2);
                                break;
                            }
                            jobject.Add(new JProperty(mp, jobject2));
                            break;
                        }
                    }
                }
                string text3 = bg + StringTable.nD();
                string contents = JsonConvert.SerializeObject(jobject, Formatting.Indented);
                File.WriteAllText(text3, contents);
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
        /// Always returns false.
        /// </summary>
        private bool IsInactive() { return false; }
        
        /// <summary>
        /// Stores ba in SchemaName first, which ExportRecordsAsJson reads later, then runs one of
        /// two paths. bb alone validates the config file, and bc alone converts the mapping file.
        /// If that step succeeds it creates a backup with the path-specific StringTable values. If
        /// both flags or neither are set, the method returns false with only SchemaName changed.
        /// </summary>
        private bool ActivateMode(string ba, bool bb, bool bc)
        {
            SchemaName = ba;
            bool result = false;
            if (bb && !bc)
            {
                // CurrentMessage is set before the work starts, so it holds this path's label even
                // when validation fails.
                CurrentMessage = StringTable.LookupString84();
                result = ValidateBlock(configFilePath);
                if (result)
                {
                    result = CreateBackup(ba, StringTable.hX(), StringTable.iX());
                    return result;
                }
            }
            else if (!bb && bc)
            {
                CurrentMessage = StringTable.lp();
                result = ConvertWorkbookFile(mappingFilePath);
                if (result)
                {
                    result = CreateBackup(ba, StringTable.hx(), StringTable.iX());
                    return result;
                }
            }
            return result;
        }
        
        /// <summary>
        /// Always clears the temp directory, lists and collections first, then processes the task
        /// lists selected by the two flags. When both flags are set, the ba list runs before the bb
        /// list. When neither is set, only the clearing happens.
        /// </summary>
        private void RefreshModeState(bool ba, bool bb)
        {
            CleanTempDirectory();
            ClearLists();
            ClearAllCollections();
            if (ba && bb)
            {
                ProcessTaskList(StringTable.LookupString84());
                ProcessTaskList(StringTable.lp());
                return;
            }
            if (ba && !bb)
            {
                ProcessTaskList(StringTable.LookupString84());
                return;
            }
            if (!ba && bb)
            {
                ProcessTaskList(StringTable.lp());
            }
        }
    }
}
