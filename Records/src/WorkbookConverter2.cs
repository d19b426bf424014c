/*
 * Reads an .xlsx source workbook into five record lists, then turns the task rows into two
 * generated workbooks and several JSON files. ExportAll drives the whole run: it clears the shared
 * state, fills Items, Units, Tasks, Events and Tags through the Read methods, then writes a
 * compact and a full workbook, the device JSON, the binding JSON and finally the topic-key JSON.
 * The writers pass data to each other through private lists. WriteDeviceJson fills deviceKeys,
 * which WriteBindingJson then searches by scope, branch and script. The unit-row writers fill
 * unitKeys before the task-row writers look units up in it. Task columns are read by position:
 * StartTime selects the type group and label, Flag and Extra carry comma-separated ids, and
 * Cooldown, Repeat, Message and Version build topic paths.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using App.Strings;

namespace Records
{
    /// <summary>
    /// Groups the row record types read from the source workbook with the ExcelExporter that reads
    /// and writes them.
    /// </summary>
    internal class WorkbookConverter2
    {
        /// <summary>
        /// One data row of the catalog sheet, filled by ReadItems from columns 0 to 3.
        /// WriteDeviceJson finds an item by RowId using the first id in a task's Flag list, and
        /// copies Label, Kind and Group into the device settings.
        /// </summary>
        public class CatalogItem
        {
            /// <summary>
            /// Set through ParseInt, so a blank or non-integer cell becomes 0 and several such rows
            /// can share RowId 0.
            /// </summary>
            public int RowId { get { return rowId; } set { rowId = value; } }

            public string Label { get { return label; } set { label = value; } }

            public string Kind { get { return kind; } set { kind = value; } }

            public string Group { get { return group; } set { group = value; } }

            private int rowId;
            private string label;
            private string kind;
            private string group;
        }

        /// <summary>
        /// One row of the unit sheet, filled by ReadUnits from columns 0 to 8. WriteUnitRows writes
        /// every stat. WriteCompactUnitRows writes only up to Speed.
        /// </summary>
        public class UnitStats
        {
            /// <summary>
            /// Key for unitKeys. Task Extra ids are compared with this id as text, so an Extra
            /// entry "7" matches a unit whose Id is 7.
            /// </summary>
            public int Id { get { return id; } set { id = value; } }

            public string Name { get { return name; } set { name = value; } }

            public string Category { get { return category; } set { category = value; } }

            /// <summary>
            /// Hp, Attack, Defense, Speed, Range and Cost all come from ParseInt, so an unreadable
            /// cell is stored as 0 rather than failing the read.
            /// </summary>
            public int Hp { get { return hp; } set { hp = value; } }

            public int Attack { get { return attack; } set { attack = value; } }

            public int Defense { get { return defense; } set { defense = value; } }

            public int Speed { get { return speed; } set { speed = value; } }

            public int Range { get { return range; } set { range = value; } }

            public int Cost { get { return cost; } set { cost = value; } }

            private int id;
            private string name;
            private string category;
            private int hp;
            private int attack;
            private int defense;
            private int speed;
            private int range;
            private int cost;
        }

        /// <summary>
        /// One row of the task sheet, read by ReadTasks from columns 0 to 21 in property order.
        /// Every field is text except Priority.
        /// </summary>
        public class TaskDefinition
        {
            public string TaskId { get { return taskId; } set { taskId = value; } }

            public string TaskName { get { return taskName; } set { taskName = value; } }

            public int Priority { get { return priority; } set { priority = value; } }

            public string Trigger { get { return trigger; } set { trigger = value; } }

            public string Condition { get { return condition; } set { condition = value; } }

            public string Target { get { return target; } set { target = value; } }

            public string Reward { get { return reward; } set { reward = value; } }

            public string Duration { get { return duration; } set { duration = value; } }

            /// <summary>
            /// Used as the kind argument of AddTopicKey and BuildTopicPath, where it is lower-cased
            /// and compared with two table values.
            /// </summary>
            public string Cooldown { get { return cooldown; } set { cooldown = value; } }

            /// <summary>
            /// Used as the source argument of the topic builders. It is searched in lower case, and
            /// cleaned by the regex when neither special kind matches.
            /// </summary>
            public string Repeat { get { return repeat; } set { repeat = value; } }

            /// <summary>
            /// Compared with table values to decide which tasks become devices and bindings, and
            /// passed to GetTypeGroup and GetTypeLabel for the workbook rows.
            /// </summary>
            public string StartTime { get { return startTime; } set { startTime = value; } }

            public string EndTime { get { return endTime; } set { endTime = value; } }

            public string Location { get { return location; } set { location = value; } }

            /// <summary>
            /// Becomes the key inside a topic object and the last segment of a topic path.
            /// BuildScalePair also searches it to choose a scale.
            /// </summary>
            public string Message { get { return message; } set { message = value; } }

            /// <summary>
            /// Comma-separated integer catalog ids. WriteDeviceJson parses every entry with
            /// int.Parse but uses only the first.
            /// </summary>
            public string Flag { get { return flag; } set { flag = value; } }

            /// <summary>
            /// Branch, Script and Scope together identify a device. WriteDeviceJson joins them into
            /// each deviceKeys entry, and WriteBindingJson matches on the same three values.
            /// </summary>
            public string Branch { get { return branch; } set { branch = value; } }

            public string Script { get { return script; } set { script = value; } }

            public string Scope { get { return scope; } set { scope = value; } }

            public string Note { get { return note; } set { note = value; } }

            public string Layer { get { return layer; } set { layer = value; } }

            /// <summary>
            /// Comma-separated ids, read as unit ids by the task-row writers and as tag ids by the
            /// binding writers.
            /// </summary>
            public string Extra { get { return extra; } set { extra = value; } }

            /// <summary>
            /// Passed as the prefix argument, so every topic built for the task starts with this
            /// text.
            /// </summary>
            public string Version { get { return version; } set { version = value; } }

            private string taskId;
            private string taskName;
            private int priority;
            private string trigger;
            private string condition;
            private string target;
            private string reward;
            private string duration;
            private string cooldown;
            private string repeat;
            private string startTime;
            private string endTime;
            private string location;
            private string message;
            private string flag;
            private string branch;
            private string script;
            private string scope;
            private string note;
            private string layer;
            private string extra;
            private string version;
        }

        /// <summary>
        /// One row of the event sheet, filled by ReadEvents from columns 0 to 8. Rows whose id cell
        /// is blank are dropped.
        /// </summary>
        public class EventRecord
        {
            public string EventId { get { return eventId; } set { eventId = value; } }

            public string EventName { get { return eventName; } set { eventName = value; } }

            public string EventType { get { return eventType; } set { eventType = value; } }

            public int StartWave { get { return startWave; } set { startWave = value; } }

            public int EndWave { get { return endWave; } set { endWave = value; } }

            public int SpawnCount { get { return spawnCount; } set { spawnCount = value; } }

            public int Interval { get { return interval; } set { interval = value; } }

            public string SpawnPoint { get { return spawnPoint; } set { spawnPoint = value; } }

            public string Reward { get { return reward; } set { reward = value; } }

            private string eventId;
            private string eventName;
            private string eventType;
            private int startWave;
            private int endWave;
            private int spawnCount;
            private int interval;
            private string spawnPoint;
            private string reward;
        }

        /// <summary>
        /// One row of the tag sheet: an integer id from column 0 and a name from column 1.
        /// </summary>
        public class Tag
        {
            public int TagId { get { return tagId; } set { tagId = value; } }

            public string TagName { get { return tagName; } set { tagName = value; } }

            private int tagId;
            private string tagName;
        }
        /// <summary>
        /// Holds all state for one export run. The header lists are fixed when the exporter is
        /// created, while the record lists and key lists are refilled by every ExportAll call.
        /// Methods depend on earlier steps having filled shared lists, so they must run in the
        /// order ExportAll uses.
        /// </summary>
        public class ExcelExporter
        {
            /// <summary>
            /// The five record lists are filled only by the Read methods. ExportAll clears them in
            /// place rather than replacing them.
            /// </summary>
            private List<CatalogItem> items = new List<CatalogItem>();
            private List<UnitStats> units = new List<UnitStats>();
            private List<TaskDefinition> tasks = new List<TaskDefinition>();
            private List<EventRecord> events = new List<EventRecord>();
            private List<Tag> tags = new List<Tag>();
            /// <summary>
            /// Maps each topic built by AddTopicKey to an object whose property names are task
            /// Message values. It is serialized as one JSON file by WriteTopicKeys.
            /// </summary>
            private Dictionary<string, JObject> topicKeys = new Dictionary<string, JObject>();
            /// <summary>
            /// Entries of the form index, scope, branch and script, joined by the LookupString71
            /// separator. WriteDeviceJson appends them, and WriteBindingJson searches them by
            /// suffix and takes the index as the first '$'-separated field.
            /// </summary>
            private List<string> deviceKeys = new List<string>();
            /// <summary>
            /// Header texts for the full point sheet; list position is the column index. Its nine
            /// entries line up with the nine cells, 0 to 8, that WriteUnitRows fills.
            /// </summary>
            private List<string> pointHeaders = new List<string>
        {
            StringTable.LookupString440(), StringTable.LookupString441(), StringTable.LookupString442(), StringTable.LookupString443(), StringTable.LookupString444(), StringTable.LookupString445(),
            StringTable.LookupString446(), StringTable.LookupString447(), StringTable.LookupString448()
        };
            /// <summary>
            /// Task header row for the full point sheet and the primary module sheet. Its 22
            /// entries match the columns 0 to 21 that WriteTaskRows can write to.
            /// </summary>
            private List<string> taskHeaders = new List<string>
        {
            StringTable.LookupString440(), StringTable.LookupString452(), StringTable.LookupString513(), StringTable.LookupString514(), StringTable.LookupString515(),
            StringTable.LookupString516(), StringTable.LookupString517(), StringTable.LookupString518(), StringTable.LookupString545(), StringTable.LookupString546(), StringTable.LookupString547(),
            StringTable.LookupString548(), StringTable.LookupString520(), StringTable.LookupString521(), StringTable.LookupString522(), StringTable.LookupString523(), StringTable.LookupString524(),
            StringTable.LookupString474(), StringTable.LookupString549(), StringTable.LookupString550(), StringTable.LookupString551(), StringTable.LookupString552()
        };
            /// <summary>
            /// Header row placed at row 0 of every module sheet, above the rows written by
            /// ConfigExporter.WritePortRows.
            /// </summary>
            private List<string> moduleHeaders = new List<string>
        {
            StringTable.LookupString449(), StringTable.LookupString541(), StringTable.LookupString542(), StringTable.LookupString543(), StringTable.LookupString544(), StringTable.LookupString445()
        };
            /// <summary>
            /// Second header block of the full primary module sheet, written two rows below the
            /// port rows.
            /// </summary>
            private List<string> primaryHeaders = new List<string>
        {
            StringTable.LookupString449(), StringTable.LookupString440(), StringTable.LookupString443(), StringTable.LookupString444(), StringTable.LookupString450(),
            StringTable.LookupString451(), StringTable.LookupString446(), StringTable.LookupString447(), StringTable.LookupString448()
        };
            /// <summary>
            /// Second header block of the full secondary module sheet, a seven-entry variant of
            /// primaryHeaders.
            /// </summary>
            private List<string> secondaryHeaders = new List<string>
        {
            StringTable.LookupString449(), StringTable.LookupString440(), StringTable.LookupString443(), StringTable.LookupString444(), StringTable.LookupString446(), StringTable.LookupString447(), StringTable.LookupString448()
        };
            /// <summary>
            /// Task header row of the full secondary module sheet, 15 entries long.
            /// </summary>
            private List<string> secondaryTaskHeaders = new List<string>
        {
            StringTable.LookupString440(), StringTable.LookupString452(), StringTable.LookupString513(), StringTable.LookupString514(), StringTable.LookupString515(),
            StringTable.LookupString516(), StringTable.LookupString517(), StringTable.LookupString518(), StringTable.LookupString545(), StringTable.LookupString546(), StringTable.LookupString547(),
            StringTable.LookupString548(), StringTable.LookupString474(), StringTable.LookupString549(), StringTable.LookupString550()
        };
            /// <summary>
            /// Second header block of the compact primary sheet, with six entries.
            /// </summary>
            private List<string> compactPrimaryHeaders = new List<string>
        {
            StringTable.LookupString449(), StringTable.LookupString440(), StringTable.LookupString443(), StringTable.LookupString444(), StringTable.LookupString450(), StringTable.LookupString451()
        };
            /// <summary>
            /// Second header block of the compact secondary sheet, with four entries.
            /// </summary>
            private List<string> compactSecondaryHeaders = new List<string> { StringTable.LookupString449(), StringTable.LookupString440(), StringTable.LookupString443(), StringTable.LookupString444() };
            /// <summary>
            /// Task header row of the compact secondary sheet, with nine entries.
            /// </summary>
            private List<string> compactSecondaryTaskHeaders = new List<string>
        {
            StringTable.LookupString440(), StringTable.LookupString452(), StringTable.LookupString513(), StringTable.LookupString514(), StringTable.LookupString515(),
            StringTable.LookupString516(), StringTable.LookupString517(), StringTable.LookupString518(), StringTable.LookupString519()
        };
            /// <summary>
            /// Header row 0 of the compact point sheet. Its six entries match the cells 0 to 5
            /// written by WriteCompactUnitRows.
            /// </summary>
            private List<string> compactPointHeaders = new List<string>
        {
            StringTable.LookupString440(), StringTable.LookupString441(), StringTable.LookupString442(), StringTable.LookupString443(), StringTable.LookupString444(), StringTable.LookupString445()
        };
            /// <summary>
            /// Thirty-entry task header row, used on both the compact point sheet and the compact
            /// primary sheet. Compact task rows fill only columns 0 to 12 beneath it.
            /// </summary>
            private List<string> compactTaskHeaders = new List<string>
        {
            StringTable.LookupString440(), StringTable.LookupString452(), StringTable.LookupString513(), StringTable.LookupString514(), StringTable.LookupString515(), StringTable.LookupString516(),
            StringTable.LookupString517(), StringTable.LookupString518(), StringTable.LookupString519(), StringTable.LookupString520(), StringTable.LookupString521(), StringTable.LookupString522(), StringTable.LookupString523(),
            StringTable.LookupString524(), StringTable.LookupString525(), StringTable.LookupString526(), StringTable.LookupString527(), StringTable.LookupString528(), StringTable.LookupString529(), StringTable.LookupString530(),
            StringTable.LookupString531(), StringTable.LookupString532(), StringTable.LookupString533(), StringTable.LookupString534(), StringTable.LookupString535(), StringTable.LookupString536(), StringTable.LookupString537(),
            StringTable.LookupString538(), StringTable.LookupString539(), StringTable.LookupString540()
        };
            /// <summary>
            /// Entries of the form id, unit label and category, joined by the LookupString71
            /// separator. Task-row writers split them on '$' and read field 0 as the id and field 1
            /// as the label. Both unit-row writers append here, so one export holds each unit twice
            /// with identical text, and lookups take the first.
            /// </summary>
            private List<string> unitKeys = new List<string>();

            /// <summary>
            /// The private setter stops callers from swapping the list, though they can still read
            /// and change its contents.
            /// </summary>
            public List<CatalogItem> Items { get { return items; } private set { items = value; } }

            public List<UnitStats> Units { get { return units; } private set { units = value; } }

            public List<TaskDefinition> Tasks { get { return tasks; } private set { tasks = value; } }

            public List<EventRecord> Events { get { return events; } private set { events = value; } }

            public List<Tag> Tags { get { return tags; } private set { tags = value; } }

            /// <summary>
            /// Runs a full export in a fixed order. It reads the source sheets, writes both
            /// workbooks, writes the device JSON so that deviceKeys is filled, then writes the
            /// binding JSON that searches deviceKeys, and finally the topic-key JSON. Exceptions
            /// from parsing, int.Parse or file writes, other than in WriteTopicKeys, propagate to
            /// the caller.
            /// </summary>
            public void ExportAll(string sourcePath, string deviceFilePath)
            {
                // Clear the five record lists, the topic map and the device and unit keys so that
                // a second call does not carry over rows from an earlier source file.
                Items.Clear();
                Units.Clear();
                Tasks.Clear();
                Events.Clear();
                Tags.Clear();
                topicKeys.Clear();
                deviceKeys.Clear();
                unitKeys.Clear();
                // The source is opened read-only, and the stream is disposed as soon as all five
                // sheets have been copied into the lists.
                using (FileStream stream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read))
                {
                    // XSSFWorkbook parses the stream as an .xlsx package. GetSheet returns null
                    // for a missing sheet name, and each Read method then leaves its list empty.
                    IWorkbook workbook = new XSSFWorkbook(stream);
                    ReadItems(workbook.GetSheet(StringTable.LookupString3000()));
                    ReadUnits(workbook.GetSheet(StringTable.LookupString3001()));
                    ReadTasks(workbook.GetSheet(StringTable.LookupString2037()));
                    ReadEvents(workbook.GetSheet(StringTable.LookupString3002()));
                    ReadTags(workbook.GetSheet(StringTable.LookupString3003()));
                }
                // Both workbooks are built before any JSON is written, and the unit lookups they
                // need are completed inside this call.
                WriteWorkbooks(deviceFilePath);
                // Device and binding JSON go into two subfolders of one folder under the
                // application's base directory. No code here creates them, so a missing folder
                // makes File.WriteAllText throw.
                string deviceFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString3004(), StringTable.LookupString1208());
                WriteDeviceJson(deviceFolder);
                string bindingFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString3004(), StringTable.LookupString3005());
                // Must follow WriteDeviceJson. With an empty deviceKeys every binding is skipped
                // and the file holds an empty object.
                WriteBindingJson(bindingFolder);
                // Runs last. It shows a message and writes nothing when there are no tasks.
                CollectTopicKeys();
            }
            /// <summary>
            /// Adds one topic entry per task, using the same argument order as the BuildTopicPath
            /// calls in WriteTaskRows. The topic part of each path in the workbook therefore
            /// matches a key in the JSON, then writes the map.
            /// </summary>
            void CollectTopicKeys()
            {
                foreach (var task in Tasks)
                {
                    AddTopicKey(task.Cooldown, task.Repeat, task.Message, task.Version);
                }
                WriteTopicKeys();
            }

            /// <summary>
            /// Serializes topicKeys to a file in the same folder as the workbooks. Failures are
            /// reported in a message box instead of being thrown, so ExportAll still returns
            /// normally.
            /// </summary>
            private void WriteTopicKeys()
            {
                // Every task adds one topic, so this branch is taken exactly when Tasks is empty.
                if (topicKeys == null || topicKeys.Count == 0)
                {
                    MessageBox.Show(StringTable.LookupString3006());
                    return;
                }

                string basePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString1517(), StringTable.LookupString1583());
                try
                {
                    string json = JsonConvert.SerializeObject(topicKeys, Formatting.Indented);
                    // The file name text is appended directly to basePath instead of through
                    // Path.Combine, so the table value must supply any directory separator itself.
                    File.WriteAllText(basePath + StringTable.LookupString3007(), json);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(StringTable.LookupString3008() + ex.Message, StringTable.LookupString1547(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            /// <summary>
            /// Computes the same topic as BuildTopicPath, without its final key segment, and
            /// records key under it. The kind and source come from GetCellText, which never returns
            /// null, so the ToLower calls always receive text.
            /// </summary>
            void AddTopicKey(string kind, string source, string key, string prefix)
            {
                string kindLower = kind.ToLower();
                string sourceLower = source.ToLower();

                string topic = StringTable.LookupString23();
                // Two kinds are special-cased. When the lower-cased source contains any of the
                // listed table values, the topic is just the prefix plus a fixed suffix, and the
                // source text is dropped.
                if (kindLower == StringTable.LookupString3009() && (sourceLower.Contains(StringTable.LookupString3010()) || sourceLower.Contains(StringTable.LookupString3011()) || sourceLower.Contains(StringTable.LookupString3012())))
                {
                    topic = prefix + StringTable.LookupString3013();
                }
                else if (kindLower == StringTable.LookupString3014() && (sourceLower.Contains(StringTable.LookupString3011()) || sourceLower.Contains(StringTable.LookupString3015()) || sourceLower.Contains(StringTable.LookupString3016())))
                {
                    topic = prefix + StringTable.LookupString3017();
                }
                else
                {
                    // The general case strips regex matches from the source as written, then
                    // lower-cases it. The topic is then prefix, table value, kind, separator and
                    // cleaned source.
                    string cleaned = Regex.Replace(source, StringTable.LookupString3018(), StringTable.LookupString23()).ToLower();
                    topic = prefix + StringTable.LookupString3019() + kindLower + StringTable.LookupString1120() + cleaned;
                }

                // The object is created the first time a topic appears, so tasks that share a
                // topic collect their keys in one object.
                if (!topicKeys.ContainsKey(topic))
                    topicKeys[topic] = new JObject();

                // Keys are not lower-cased here. Two tasks with the same Message under one topic
                // leave a single property.
                topicKeys[topic][key] = StringTable.LookupString1176();
            }

            /// <summary>
            /// Builds one device entry for each qualifying task and writes them as properties named
            /// "1", "2" and so on. Every accepted task also gets a deviceKeys entry with the same
            /// number, which WriteBindingJson later turns back into a device index.
            /// </summary>
            private void WriteDeviceJson(string folder)
            {
                // Incremented before use, so the first device is numbered 1.
                int index = 0;
                JObject root = new JObject();
                string filePath = Path.Combine(folder, StringTable.LookupString3020());
                string lastScope = StringTable.LookupString23();
                string lastBranch = StringTable.LookupString23();
                string lastScript = StringTable.LookupString23();
                for (int i = 0; i < Tasks.Count; i++)
                {
                    TaskDefinition task = Tasks[i];
                    // Only tasks whose StartTime equals one of two table values exactly become
                    // devices. Unlike GetTypeGroup, this test does not change the case.
                    if (task.StartTime != StringTable.LookupString1292() && task.StartTime != StringTable.LookupString1293())
                    {
                        continue;
                    }
                    if (task.Flag == StringTable.LookupString23())
                    {
                        continue;
                    }
                    // A task is compared only with the most recently accepted one. Example: scopes
                    // s1, s1, s2, s1 give devices 1, 2 and 3, because the fourth task differs from
                    // the third.
                    if (lastScope == task.Scope && lastBranch == task.Branch && lastScript == task.Script)
                    {
                        continue;
                    }
                    // Parsed only after the duplicate check, so a skipped duplicate's Flag is
                    // never read. A non-integer entry such as "3a" makes int.Parse throw and stops
                    // the whole export.
                    int[] itemIds = (from str in task.Flag.Split(',') select int.Parse(str)).ToArray();
                    lastScope = task.Scope;
                    lastBranch = task.Branch;
                    lastScript = task.Script;
                    index++;
                    // Comparing the two ToString results is the same as comparing the integers.
                    // When no catalog row matches, item is null and the three item-based
                    // properties below are written as JSON nulls.
                    CatalogItem item = Items.FirstOrDefault(candidate => candidate.RowId.ToString() == itemIds[0].ToString());
                    // Fixed defaults written into every device object.
                    bool enabled = true;
                    bool reconnect = true;
                    bool cleanStart = true;
                    int keepAlive = 60;
                    // Property names and most constant values come from the string table. Only
                    // Scope, Branch, Script and the catalog item's fields vary by task, and Scope
                    // is written under two different property names.
                    JObject settings = new JObject
                    {
                        { StringTable.LookupString3021(), task.Scope },
                        { StringTable.LookupString3022(), StringTable.LookupString3023() },
                        { StringTable.LookupString3024(), item?.Label },
                        { StringTable.LookupString442(), item?.Kind },
                        { StringTable.LookupString3025(), item?.Group },
                        { StringTable.LookupString3026(), task.Branch },
                        { StringTable.LookupString3027(), task.Script },
                        { StringTable.LookupString3028(), task.Scope },
                        { StringTable.LookupString3029(), StringTable.LookupString3030() },
                        { StringTable.LookupString3031(), StringTable.LookupString3032() },
                        { StringTable.LookupString3033(), cleanStart },
                        { StringTable.LookupString3034(), 0 },
                        { StringTable.LookupString3035(), keepAlive },
                        { StringTable.LookupString3036(), StringTable.LookupString3037() },
                        { StringTable.LookupString3038(), reconnect },
                        { StringTable.LookupString1642(), enabled },
                    };
                    JObject device = settings;
                    if (root.ContainsKey(index.ToString()))
                    {
                        ((JObject)root[index])
                            .Add(new JObject(device));
                    }
                    else
                    {
                        // Adds the settings object itself as the value of the property named by
                        // the current index.
                        root.Add(new JProperty(index.ToString(), device));
                    }

                    // The index must come first, because WriteBindingJson reads it back as the
                    // first '$'-separated field and matches the rest by suffix.
                    deviceKeys.Add(index.ToString() + StringTable.LookupString71() + task.Scope + StringTable.LookupString71() + task.Branch + StringTable.LookupString71() + task.Script);
                }

                // Written even when no task qualifies, in which case the file contains an empty
                // JSON object.
                string json = JsonConvert.SerializeObject(root, Formatting.Indented);
                File.WriteAllText(filePath, json);
            }
            /// <summary>
            /// Variant of WriteBindingJson. Here the device index is stored as a string.
            /// </summary>
            private void WriteBindingJsonChecked(string folder)
            {
                JObject root = new JObject();
                string filePath = Path.Combine(folder, StringTable.LookupString3039());
                for (int i = 0; i < Tasks.Count; i++)
                {
                    var task = Tasks[i];
                    // Uses the same StartTime filter as WriteDeviceJson, so only tasks of those
                    // two types can be bound.
                    if (task.StartTime != StringTable.LookupString1292() && task.StartTime != StringTable.LookupString1293())
                    {
                        continue;
                    }
                    // A task without tag ids is skipped before its Extra is parsed.
                    if (string.IsNullOrEmpty(task.Extra))
                    {
                        continue;
                    }
                    // The suffix is built once per task and matches the tail of a deviceKeys
                    // entry. A task dropped as a consecutive duplicate in WriteDeviceJson still
                    // finds the entry of the task it repeated.
                    string suffix = StringTable.LookupString71() + task.Scope + StringTable.LookupString71() + task.Branch + StringTable.LookupString71() + task.Script;
                    // Every Extra entry must be an integer, or int.Parse throws.
                    int[] tagIds = (from str in task.Extra.Split(',') select int.Parse(str)).ToArray();
                    var deviceKey = deviceKeys.FirstOrDefault(key => key.EndsWith(suffix));
                    if (deviceKey == null)
                    {
                        continue;
                    }
                    // The device index is kept as the text before the first '$'.
                    string deviceIndex = deviceKey.Split('$')[0];
                    for (int j = 0; j < tagIds.Length; j++)
                    {
                        string tagId = tagIds[j].ToString();
                        // The binding name joins StartTime, its type group and Reward with the
                        // LookupString289 separator, so it is the same for every tag id of one
                        // task.
                        string bindingName = task.StartTime + StringTable.LookupString289() + GetTypeGroup(task.StartTime) + StringTable.LookupString289() + task.Reward;
                        JObject entry = new JObject()
                            {
                                { StringTable.LookupString1395(), deviceIndex },
                                { StringTable.LookupString1397(), true },
                                { StringTable.LookupString3040(), task.Message },
                                { StringTable.LookupString3041(), task.Note },
                                { StringTable.LookupString3042(), task.Layer },
                                { StringTable.LookupString1396(), StringTable.LookupString1394() }
                            };
                        JObject binding = entry;
                        // Creates the tag's container object the first time that tag id is seen.
                        if (!root.ContainsKey(tagId))
                        {
                            root.Add(new JProperty(tagId, new JObject()));
                        }
                        JObject tagNode = (JObject)root[tagId];
                        // The first binding with a given name is added as a new property. A later
                        // one with the same name takes the assignment below and replaces it.
                        if (!tagNode.ContainsKey(bindingName))
                        {
                            tagNode.Add(new JProperty(bindingName, binding));
                            continue;
                        }
                        tagNode[bindingName] = binding;
                    }
                }

                string json = JsonConvert.SerializeObject(root, Formatting.Indented);
                File.WriteAllText(filePath, json);
            }
            /// <summary>
            /// Writes one JSON object per tag id, where each property is a binding name mapped to
            /// the device index and task details. The tag ids come from each qualifying task's
            /// Extra list. The device index comes from the deviceKeys entry whose tail matches the
            /// task's scope, branch and script, so WriteDeviceJson must have run first.
            /// </summary>
            private void WriteBindingJson(string folder)
            {
                JObject root = new JObject();
                string filePath = Path.Combine(folder, StringTable.LookupString3039());
                for (int i = 0; i < Tasks.Count; i++)
                {
                    var task = Tasks[i];
                    if (task.StartTime != StringTable.LookupString1292() && task.StartTime != StringTable.LookupString1293())
                    {
                        continue;
                    }
                    // Skips tasks whose Extra equals the LookupString23 table value. Other text is
                    // split and parsed below.
                    if (task.Extra == StringTable.LookupString23())
                    {
                        continue;
                    }
                    // Example: an Extra of "4,7" binds the task under tag "4" and under tag "7".
                    // An entry that is not an integer makes int.Parse throw.
                    int[] tagIds = (from str in task.Extra.Split(',') select int.Parse(str)).ToArray();
                    for (int j = 0; j < tagIds.Length; j++)
                    {
                        // The suffix and the device lookup depend only on the task, so each tag id
                        // of one task resolves to the same device. When no entry ends with the
                        // suffix, every tag of the task is skipped.
                        string suffix = StringTable.LookupString71() + task.Scope + StringTable.LookupString71() + task.Branch + StringTable.LookupString71() + task.Script;
                        // FirstOrDefault returns the earliest matching entry in the order
                        // WriteDeviceJson added them.
                        string deviceKey = deviceKeys.FirstOrDefault(key => key.EndsWith(suffix));
                        if (deviceKey == null)
                        {
                            continue;
                        }
                        string[] deviceKeyParts = deviceKey.Split('$');
                        string bindingName = task.StartTime + StringTable.LookupString289() + GetTypeGroup(task.StartTime) + StringTable.LookupString289() + task.Reward;
                        bool enabled = true;
                        // Parses the index back to an int, so it is written to JSON as a number. A
                        // deviceKeys entry always starts with the integer written by
                        // WriteDeviceJson.
                        int deviceIndex = int.Parse(deviceKeyParts[0]);
                        JObject entry = new JObject
                        {
                            { StringTable.LookupString1395(), deviceIndex },
                            { StringTable.LookupString1397(), enabled },
                            { StringTable.LookupString3040(), task.Message },
                            { StringTable.LookupString3041(), task.Note },
                            { StringTable.LookupString3042(), task.Layer },
                            { StringTable.LookupString1396(), StringTable.LookupString1394() }
                        };
                        JObject binding = entry;
                        // A later binding with the same name under one tag replaces the earlier
                        // one, as in WriteBindingJsonChecked.
                        if (root.ContainsKey(tagIds[j].ToString()))
                        {
                            ((JObject)root[tagIds[j].ToString()])[bindingName] = binding;
                            continue;
                        }
                        // For a tag id not seen before, a new object holding just this one binding
                        // is added.
                        root.Add(
                            new JProperty(
                                tagIds[j].ToString(),
                                new JObject(new JProperty[] {
                                new JProperty(bindingName, binding) })
                                ));
                    }
                }

                // Written even when nothing qualifies, giving an empty JSON object.
                string json = JsonConvert.SerializeObject(root, Formatting.Indented);
                File.WriteAllText(filePath, json);
            }

            /// <summary>
            /// Builds and saves the compact workbook, then the full one, each into a new empty
            /// workbook in the same output folder. FileMode.Create replaces existing files of the
            /// same names. The unit rows of each build append to unitKeys before its task rows
            /// search it.
            /// </summary>
            private void WriteWorkbooks(string deviceFilePath)
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.LookupString1517(), StringTable.LookupString1583());
                string compactPath = Path.Combine(folder, StringTable.LookupString2098());
                IWorkbook workbook = new XSSFWorkbook();
                // The compact builder fills the workbook passed in and returns that same object.
                IWorkbook compactWorkbook = BuildCompactWorkbook(workbook, deviceFilePath);
                using (FileStream compactStream = new FileStream(compactPath, FileMode.Create, FileAccess.Write))
                {
                    compactWorkbook.Write(compactStream, false);
                }

                // A new workbook is needed because the compact build has already used the sheet
                // names the full build creates.
                workbook = new XSSFWorkbook();
                IWorkbook fullWorkbook = BuildFullWorkbook(workbook, deviceFilePath);
                using (FileStream fullStream = new FileStream(Path.Combine(folder, StringTable.LookupString2099()), FileMode.Create, FileAccess.Write))
                {
                    fullWorkbook.Write(fullStream, false);
                }
            }

            /// <summary>
            /// Adds the sheets in tab order: broker, point, primary module, secondary module. Each
            /// step returns the workbook it was given.
            /// </summary>
            IWorkbook BuildFullWorkbook(IWorkbook workbook, string deviceFilePath)
            {
                workbook = AddBrokerSheet(workbook);
                workbook = AddPointSheet(workbook);
                workbook = AddModuleSheet(StringTable.LookupString436(), workbook, deviceFilePath);
                workbook = AddModuleSheet(StringTable.LookupString437(), workbook, deviceFilePath);
                return workbook;
            }
            /// <summary>
            /// Builds a module sheet: the module header at row 0, then the port rows from
            /// ConfigExporter, then two header blocks. Only headers are written after the port
            /// rows. The sheet name decides whether the primary or secondary header lists are used.
            /// </summary>
            IWorkbook AddModuleSheet(string sheetName, IWorkbook workbook, string deviceFilePath)
            {
                ConfigExporter exporter = new ConfigExporter();
                ISheet sheet = workbook.CreateSheet(sheetName);
                IRow row = sheet.CreateRow(0);
                WriteHeaderRow(row, workbook, moduleHeaders);
                int rowIndex = 1;
                // The module list is read through ConfigExporter from deviceFilePath on every
                // call, once per module sheet.
                List<string> modules = exporter.SelectModuleNames(deviceFilePath);
                // WritePortRows returns the next row index to use after its rows.
                rowIndex = exporter.WritePortRows(rowIndex, sheet, modules);
                // Leaves two empty rows. Example: if the port rows end at 5, the next header goes
                // on row 7.
                rowIndex += 2;
                row = sheet.CreateRow(rowIndex);
                // Any sheet name other than the primary one gets the secondary headers.
                if (sheetName == StringTable.LookupString436())
                {
                    WriteHeaderRow(row, workbook, primaryHeaders);
                    // Continuing the example, the task headers land on row 10, leaving rows 8 and
                    // 9 empty.
                    rowIndex += 3;
                    row = sheet.CreateRow(rowIndex);
                    WriteHeaderRow(row, workbook, taskHeaders);
                    rowIndex++;
                }
                else
                {
                    WriteHeaderRow(row, workbook, secondaryHeaders);
                    rowIndex += 3;
                    row = sheet.CreateRow(rowIndex);
                    WriteHeaderRow(row, workbook, secondaryTaskHeaders);
                    rowIndex++;
                }
                return workbook;
            }

            /// <summary>
            /// Writes a four-column header and one fixed data row below it; no source data is used.
            /// </summary>
            IWorkbook AddBrokerSheet(IWorkbook workbook)
            {
                int rowIndex = 1;
                ISheet sheet = workbook.CreateSheet(StringTable.LookupString1179());
                IRow header = sheet.CreateRow(0);
                IRow row = sheet.CreateRow(rowIndex);
                // Each header cell gets its own bold, grey-filled style from WriteHeaderCell.
                WriteHeaderCell(header, 0, StringTable.LookupString448(), workbook);
                WriteHeaderCell(header, 1, StringTable.LookupString1180(), workbook);
                WriteHeaderCell(header, 2, StringTable.LookupString441(), workbook);
                WriteHeaderCell(header, 3, StringTable.LookupString442(), workbook);
                // Numeric values are written as doubles, the type NPOI stores for numeric cells.
                row.CreateCell(0).SetCellValue(0.0);
                row.CreateCell(1).SetCellValue(StringTable.LookupString1172());
                row.CreateCell(2).SetCellValue(StringTable.LookupString1181());
                row.CreateCell(3).SetCellValue(1883.0);
                return workbook;
            }

            /// <summary>
            /// Puts the unit rows directly below the header, leaves one empty row, then adds a task
            /// header and the task rows. Example: three units fill rows 1 to 3, row 4 stays empty,
            /// the task header is on row 5 and the tasks start on row 6.
            /// </summary>
            IWorkbook AddPointSheet(IWorkbook workbook)
            {
                ISheet sheet = workbook.CreateSheet(StringTable.LookupString433());
                IRow row = sheet.CreateRow(0);
                WriteHeaderRow(row, workbook, pointHeaders);
                int rowIndex = 1;
                // Must come before WriteTaskRows, because it appends the unitKeys entries the task
                // rows look up.
                rowIndex = WriteUnitRows(rowIndex, sheet);
                rowIndex++;
                row = sheet.CreateRow(rowIndex);
                WriteHeaderRow(row, workbook, taskHeaders);
                rowIndex++;
                WriteTaskRows(rowIndex, sheet);
                return workbook;
            }

            /// <summary>
            /// Writes one row per unit starting at rowIndex and returns the first row after them.
            /// It also appends each unit to unitKeys in the id, label and category form the task
            /// writers split on '$'.
            /// </summary>
            int WriteUnitRows(int rowIndex, ISheet sheet)
            {
                foreach (var unit in Units)
                {
                    IRow row = sheet.CreateRow(rowIndex);
                    // The unit label is Name and Id joined by the LookupString1118 separator. Task
                    // rows copy it back into their first column.
                    string unitKey = unit.Name + StringTable.LookupString1118() + unit.Id.ToString();
                    row.CreateCell(0).SetCellValue(unitKey);
                    row.CreateCell(1).SetCellValue(unit.Category);
                    row.CreateCell(2).SetCellValue(unit.Hp);
                    row.CreateCell(3).SetCellValue(unit.Attack);
                    row.CreateCell(4).SetCellValue(unit.Defense);
                    row.CreateCell(5).SetCellValue(unit.Speed);
                    row.CreateCell(6).SetCellValue(unit.Range);
                    row.CreateCell(7).SetCellValue(unit.Cost);
                    // The last of the nine point columns is always 0.
                    row.CreateCell(8).SetCellValue(0.0);
                    rowIndex++;
                    // The id comes first because the task writers compare the first '$'-separated
                    // field with Extra ids.
                    unitKeys.Add(unit.Id.ToString() + StringTable.LookupString71() + unitKey + StringTable.LookupString71() + unit.Category);
                }

                return rowIndex;
            }

            /// <summary>
            /// Writes one row for each pair of a task and a unit id in its Extra list that has a
            /// match in unitKeys, and returns the next free row index. Columns 7 and 17 are never
            /// written. Columns 12 to 15 depend on the task type.
            /// </summary>
            int WriteTaskRows(int rowIndex, ISheet sheet)
            {
                foreach (var task in Tasks)
                {
                    // Split never returns an empty array. An empty Extra gives one empty id, which
                    // matches no unit and produces no row.
                    string[] unitIds = task.Extra.Split(',');
                    for (var j = 0; j < unitIds.Length; j++)
                    {
                        IRow row = sheet.CreateRow(rowIndex);
                        // Matches the id as text against the first '$'-separated field. Because
                        // unitKeys holds each unit twice, the first copy is found, and both copies
                        // carry the same label.
                        string unitKey = unitKeys.FirstOrDefault(key => key.Split('$')[0] == unitIds[j].ToString());
                        // An unmatched id leaves rowIndex unchanged, so the next matching id is
                        // written at this same row index.
                        if (unitKey == null)
                        {
                            continue;
                        }
                        // Field 1 is the unit label built in WriteUnitRows. The category in field
                        // 2 is not used here.
                        string unitLabel = unitKey.Split('$')[1];
                        bool readOnly = false;
                        bool logged = true;
                        bool enabled = true;
                        bool scaled = true;
                        row.CreateCell(0).SetCellValue(unitLabel);
                        row.CreateCell(1).SetCellValue(task.Message);
                        row.CreateCell(2).SetCellValue(GetTypeGroup(task.StartTime));
                        row.CreateCell(3).SetCellValue(GetTypeLabel(task.StartTime));
                        // Fixed numeric settings written for every task row, together with the
                        // flags declared above.
                        row.CreateCell(4).SetCellValue(1.0);
                        row.CreateCell(5).SetCellValue(task.Reward);
                        row.CreateCell(6).SetCellValue(readOnly);
                        row.CreateCell(8).SetCellValue(2.0);
                        row.CreateCell(9).SetCellValue(2.0);
                        row.CreateCell(10).SetCellValue(enabled);
                        row.CreateCell(11).SetCellValue(logged);
                        // For the two types this test excludes, only a false flag is written in
                        // column 12. For all other types, including ones GetTypeGroup does not
                        // know, the scale ranges from BuildScalePair are written. The test
                        // compares StartTime without changing its case.
                        if (task.StartTime != StringTable.LookupString1430() && task.StartTime != StringTable.LookupString1429())
                        {
                            var scale = BuildScalePair(task.Message);
                            row.CreateCell(12).SetCellValue(scaled);
                            row.CreateCell(13).SetCellValue(scale.Item1);
                            row.CreateCell(14).SetCellValue(scale.Item2);
                            row.CreateCell(15).SetCellValue(0.0);
                        }
                        else
                        {
                            row.CreateCell(12).SetCellValue(false);
                        }
                        // Column 16 always receives the LookupString23 table value.
                        row.CreateCell(16).SetCellValue(StringTable.LookupString23());
                        // Columns 18 to 21 hold the same path. It matches the topic AddTopicKey
                        // records for this task, plus a last segment made from the lower-cased
                        // Message.
                        row.CreateCell(18).SetCellValue(BuildTopicPath(task.Cooldown, task.Repeat, task.Message, task.Version));
                        row.CreateCell(19).SetCellValue(BuildTopicPath(task.Cooldown, task.Repeat, task.Message, task.Version));
                        row.CreateCell(20).SetCellValue(BuildTopicPath(task.Cooldown, task.Repeat, task.Message, task.Version));
                        row.CreateCell(21).SetCellValue(BuildTopicPath(task.Cooldown, task.Repeat, task.Message, task.Version));
                        rowIndex++;
                    }
                }

                return rowIndex;
            }
            /// <summary>
            /// Returns the same topic that AddTopicKey computes, followed by the LookupString1120
            /// separator and the lower-cased key. The branch logic must stay in step with
            /// AddTopicKey, or the workbook paths and the JSON keys will drift apart.
            /// </summary>
            string BuildTopicPath(string kind, string source, string key, string prefix)
            {
                string kindLower = kind.ToLower();
                string sourceLower = source.ToLower();

                string topic = StringTable.LookupString23();
                if (kindLower == StringTable.LookupString3009() && (sourceLower.Contains(StringTable.LookupString3010()) || sourceLower.Contains(StringTable.LookupString3011()) || sourceLower.Contains(StringTable.LookupString3012())))
                {
                    topic = prefix + StringTable.LookupString3013();
                }
                else if (kindLower == StringTable.LookupString3014() && (sourceLower.Contains(StringTable.LookupString3011()) || sourceLower.Contains(StringTable.LookupString3015()) || sourceLower.Contains(StringTable.LookupString3016())))
                {
                    topic = prefix + StringTable.LookupString3017();
                }
                else
                {
                    string cleaned = Regex.Replace(source, StringTable.LookupString3018(), StringTable.LookupString23()).ToLower();
                    topic = prefix + StringTable.LookupString3019() + kindLower + StringTable.LookupString1120() + cleaned;
                }

                // Unlike AddTopicKey, the key is lower-cased here, so two Messages that differ
                // only in case share one path.
                return topic + StringTable.LookupString1120() + key.ToLower();
            }

            /// <summary>
            /// Adds the point sheet first, because it fills unitKeys and writes the compact task
            /// rows. The two module sheets after it contain only ports and headers.
            /// </summary>
            IWorkbook BuildCompactWorkbook(IWorkbook workbook, string deviceFilePath)
            {
                workbook = AddCompactPointSheet(workbook, deviceFilePath);
                workbook = AddCompactPrimarySheet(workbook, deviceFilePath);
                workbook = AddCompactSecondarySheet(workbook, deviceFilePath);

                return workbook;
            }
            /// <summary>
            /// The compact counterpart of the primary AddModuleSheet. The same port rows and
            /// two-row gap are followed by two header rows on consecutive rows, with no empty rows
            /// between them.
            /// </summary>
            IWorkbook AddCompactPrimarySheet(IWorkbook workbook, string deviceFilePath)
            {
                ConfigExporter exporter = new ConfigExporter();
                ISheet sheet = workbook.CreateSheet(StringTable.LookupString436());
                IRow row = sheet.CreateRow(0);
                WriteHeaderRow(row, workbook, moduleHeaders);
                int rowIndex = 1;
                List<string> modules = exporter.SelectModuleNames(deviceFilePath);
                // Port rows come from ConfigExporter, which returns the next free row index.
                rowIndex = exporter.WritePortRows(rowIndex, sheet, modules);
                rowIndex += 2;
                row = sheet.CreateRow(rowIndex);
                WriteHeaderRow(row, workbook, compactPrimaryHeaders);
                rowIndex++;
                // These headers go on the row after the compact primary headers.
                row = sheet.CreateRow(rowIndex);
                WriteHeaderRow(row, workbook, compactTaskHeaders);
                rowIndex++;
                return workbook;
            }
            /// <summary>
            /// Same layout as AddCompactPrimarySheet, but with the secondary header lists and the
            /// secondary sheet name.
            /// </summary>
            IWorkbook AddCompactSecondarySheet(IWorkbook workbook, string deviceFilePath)
            {
                ConfigExporter exporter = new ConfigExporter();
                ISheet sheet = workbook.CreateSheet(StringTable.LookupString437());
                IRow row = sheet.CreateRow(0);
                WriteHeaderRow(row, workbook, moduleHeaders);
                int rowIndex = 1;
                List<string> modules = exporter.SelectModuleNames(deviceFilePath);
                rowIndex = exporter.WritePortRows(rowIndex, sheet, modules);
                rowIndex += 2;
                row = sheet.CreateRow(rowIndex);
                WriteHeaderRow(row, workbook, compactSecondaryHeaders);
                rowIndex++;
                // These headers go on the row after the compact secondary headers.
                row = sheet.CreateRow(rowIndex);
                WriteHeaderRow(row, workbook, compactSecondaryTaskHeaders);
                rowIndex++;
                return workbook;
            }

            /// <summary>
            /// Compact version of AddPointSheet, with unit rows, one empty row, the thirty-column
            /// task header and the compact task rows. deviceFilePath is not used for this sheet.
            /// </summary>
            IWorkbook AddCompactPointSheet(IWorkbook workbook, string deviceFilePath)
            {
                ISheet sheet = workbook.CreateSheet(StringTable.LookupString433());
                IRow row = sheet.CreateRow(0);
                WriteHeaderRow(row, workbook, compactPointHeaders);
                int rowIndex = 1;
                // Appends to unitKeys, which WriteCompactTaskRows needs below.
                rowIndex = WriteCompactUnitRows(rowIndex, sheet);
                rowIndex++;
                row = sheet.CreateRow(rowIndex);
                WriteHeaderRow(row, workbook, compactTaskHeaders);
                rowIndex++;
                // The returned index is kept, but nothing further is written to this sheet.
                rowIndex = WriteCompactTaskRows(rowIndex, sheet);
                return workbook;
            }

            /// <summary>
            /// Writes the headers left to right starting at column 0, so list position equals
            /// column index.
            /// </summary>
            void WriteHeaderRow(IRow row, IWorkbook workbook, List<string> headers)
            {
                for (int i = 0; i < headers.Count(); i++)
                {
                    WriteHeaderCell(row, i, headers[i], workbook);
                }
            }


            /// <summary>
            /// Creates a new font and a new cell style for every header cell, giving 11-point bold
            /// text on a solid 25 percent grey fill.
            /// </summary>
            static void WriteHeaderCell(IRow row, int column, string text, IWorkbook workbook)
            {
                ICell cell = row.CreateCell(column);
                cell.SetCellValue(text);
                // Boldweight 700 is the bold weight in the Excel font model.
                IFont font = workbook.CreateFont();
                font.Boldweight = 700;
                font.FontHeightInPoints = 11.0;
                font.FontName = StringTable.LookupString21();
                ICellStyle style = workbook.CreateCellStyle();
                style.FillForegroundColor = IndexedColors.Grey25Percent.Index;
                style.FillPattern = FillPattern.SolidForeground;
                style.SetFont(font);
                cell.CellStyle = style;
            }


            /// <summary>
            /// Same unit labels and unitKeys entries as WriteUnitRows, but only columns 0 to 5,
            /// ending at Speed.
            /// </summary>
            int WriteCompactUnitRows(int rowIndex, ISheet sheet)
            {
                foreach (var unit in Units)
                {
                    IRow row = sheet.CreateRow(rowIndex);
                    string unitKey = unit.Name + StringTable.LookupString1118() + unit.Id.ToString();
                    row.CreateCell(0).SetCellValue(unitKey);
                    row.CreateCell(1).SetCellValue(unit.Category);
                    row.CreateCell(2).SetCellValue(unit.Hp);
                    row.CreateCell(3).SetCellValue(unit.Attack);
                    row.CreateCell(4).SetCellValue(unit.Defense);
                    row.CreateCell(5).SetCellValue(unit.Speed);
                    rowIndex++;

                    // Adds the same text WriteUnitRows adds, which is why each unit later appears
                    // twice in unitKeys.
                    unitKeys.Add(unit.Id.ToString() + StringTable.LookupString71() + unitKey + StringTable.LookupString71() + unit.Category);
                }

                return rowIndex;
            }

            /// <summary>
            /// Compact version of WriteTaskRows with the same unit matching and row reuse. The
            /// columns shift: the logged flag goes in 8, the scale flag in 9, and the ranges in 10
            /// to 12. Columns 7 and 13 onward are left empty.
            /// </summary>
            int WriteCompactTaskRows(int rowIndex, ISheet sheet)
            {
                foreach (var task in Tasks)
                {
                    string[] unitIds = task.Extra.Split(',');
                    for (var j = 0; j < unitIds.Length; j++)
                    {
                        IRow row = sheet.CreateRow(rowIndex);
                        // Splits on '$' and compares field 0 with the Extra id as text. The first
                        // of the two identical entries per unit is found.
                        string unitKey = unitKeys.FirstOrDefault(key => key.Split('$')[0] == unitIds[j].ToString());
                        if (unitKey == null)
                        {
                            continue;
                        }
                        var unitLabel = unitKey.Split('$')[1];
                        var readOnly = false;
                        var logged = true;
                        var scaled = true;
                        row.CreateCell(0).SetCellValue(unitLabel);
                        row.CreateCell(1).SetCellValue(task.Message);
                        row.CreateCell(2).SetCellValue(GetTypeGroup(task.StartTime));
                        row.CreateCell(3).SetCellValue(GetTypeLabel(task.StartTime));
                        row.CreateCell(4).SetCellValue(1.0);
                        row.CreateCell(5).SetCellValue(task.Reward);
                        row.CreateCell(6).SetCellValue(readOnly);
                        // Column 8 takes the logged flag, which WriteTaskRows writes in column 11.
                        row.CreateCell(8).SetCellValue(logged);
                        // Same type test as WriteTaskRows: the two excluded types get only a false
                        // scale flag in column 9.
                        if (task.StartTime != StringTable.LookupString1430() && task.StartTime != StringTable.LookupString1429())
                        {
                            var scale = BuildScalePair(task.Message);
                            row.CreateCell(9).SetCellValue(scaled);
                            row.CreateCell(10).SetCellValue(scale.Item1);
                            row.CreateCell(11).SetCellValue(scale.Item2);
                            row.CreateCell(12).SetCellValue(0.0);
                        }
                        else
                        {
                            row.CreateCell(9).SetCellValue(false);
                        }
                        rowIndex++;
                    }
                }

                return rowIndex;
            }

            (string, string) BuildScalePair(string message)
            {
                // Returns a raw range and a scaled range, each written as a low value, the
                // LookupString1158 separator and a high value. Both lows are always the
                // LookupString1176 table value. The highs depend on which table value appears in
                // the lower-cased message. When none appears, both ranges have that same value on
                // both sides.
                string rawLow = StringTable.LookupString1176();
                string rawHigh = StringTable.LookupString1176();
                string scaledLow = StringTable.LookupString1176();
                string scaledHigh = StringTable.LookupString1176();
                string messageLower = message.ToLower();
                // IndexOf greater than 0 requires the match to start after the first character, so
                // a message that begins with the searched text does not take this branch. The
                // branches are tried in order, and the first one that matches wins.
                if (messageLower.IndexOf(StringTable.LookupString3043()) > 0)
                {
                    rawHigh = StringTable.LookupString2074();
                    scaledHigh = StringTable.LookupString3044();
                }
                else if (messageLower.IndexOf(StringTable.LookupString3045()) > 0)
                {
                    rawHigh = StringTable.LookupString2088();
                    scaledHigh = StringTable.LookupString3046();
                }
                else if (messageLower.IndexOf(StringTable.LookupString3047()) > 0)
                {
                    // Inside the third branch, a second search changes only the scaled high value.
                    // The raw high is the same either way.
                    if (messageLower.IndexOf(StringTable.LookupString3048()) > 0)
                    {
                        rawHigh = StringTable.LookupString2088();
                        scaledHigh = StringTable.LookupString1284();
                    }
                    else
                    {
                        rawHigh = StringTable.LookupString2088();
                        scaledHigh = StringTable.LookupString3046();
                    }
                }
                // Tuple order is raw range, then scaled range, so Item1 and Item2 go into
                // consecutive cells in that order.
                string rawRange = rawLow + StringTable.LookupString1158() + rawHigh;
                string scaledRange = scaledLow + StringTable.LookupString1158() + scaledHigh;

                return (rawRange, scaledRange);
            }


            /// <summary>
            /// Returns a display label for the upper-cased type.
            /// </summary>
            static public string GetTypeLabel(string type)
            {
                // Input that matches none of the four table values returns the LookupString23
                // table value.
                string label = StringTable.LookupString23();
                // The input is upper-cased before the comparisons, so the table values have to be
                // in upper-case form for a match.
                switch (type.ToUpper())
                {
                    case var upper when upper == StringTable.LookupString1429():
                        label = StringTable.LookupString835();
                        break;
                    case var upper when upper == StringTable.LookupString1430():
                        label = StringTable.LookupString1318();
                        break;
                    case var upper when upper == StringTable.LookupString1293():
                        label = StringTable.LookupString1142();
                        break;
                    case var upper when upper == StringTable.LookupString1292():
                        label = StringTable.LookupString1143();
                        break;
                }
                return label;
            }

            /// <summary>
            /// Maps the upper-cased type onto one of two groups, each covering two of the four
            /// types. Any other type falls to the default.
            /// </summary>
            static string GetTypeGroup(string type)
            {
                switch (type.ToUpper())
                {
                    case var upper when upper == StringTable.LookupString1430() || upper == StringTable.LookupString1429():
                        return StringTable.LookupString1433();
                    case var upper when upper == StringTable.LookupString1293() || upper == StringTable.LookupString1292():
                        return StringTable.LookupString1431();
                    // Reached for every type outside the four handled ones, including empty text.
                    default:
                        return StringTable.LookupString2160();
                }
            }

            /// <summary>
            /// Reads catalog rows from row 1 up to and including LastRowNum, so row 0 is treated as
            /// the header. Physically missing rows are skipped, but empty ones still produce items.
            /// </summary>
            private void ReadItems(ISheet sheet)
            {
                if (sheet == null)
                {
                    return;
                }
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null)
                    {
                        continue;
                    }

                    List<CatalogItem> list = Items;
                    CatalogItem item = new CatalogItem();
                    // The id goes through ParseInt, so a blank cell yields RowId 0 instead of
                    // failing the read.
                    item.RowId = ParseInt(GetCellText(row, 0));
                    item.Label = GetCellText(row, 1);
                    item.Kind = GetCellText(row, 2);
                    item.Group = GetCellText(row, 3);
                    list.Add(item);
                }
            }

            /// <summary>
            /// Reads unit rows from row 1 onward, skipping missing rows. The eight numeric columns
            /// go through ParseInt and default to 0.
            /// </summary>
            private void ReadUnits(ISheet sheet)
            {
                if (sheet == null)
                {
                    return;
                }
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null)
                    {
                        continue;
                    }

                    List<UnitStats> list = Units;
                    UnitStats unit = new UnitStats();
                    // The id stays an int. Task writers compare its ToString form with Extra
                    // entries.
                    unit.Id = ParseInt(GetCellText(row, 0));
                    unit.Name = GetCellText(row, 1);
                    unit.Category = GetCellText(row, 2);
                    unit.Hp = ParseInt(GetCellText(row, 3));
                    unit.Attack = ParseInt(GetCellText(row, 4));
                    unit.Defense = ParseInt(GetCellText(row, 5));
                    unit.Speed = ParseInt(GetCellText(row, 6));
                    unit.Range = ParseInt(GetCellText(row, 7));
                    unit.Cost = ParseInt(GetCellText(row, 8));
                    list.Add(unit);
                }
            }

            /// <summary>
            /// Reads task rows from row 1 onward into Tasks, copying columns 0 to 21 by position.
            /// GetCellText returns trimmed text or an empty string, so no field is ever null.
            /// </summary>
            private void ReadTasks(ISheet sheet)
            {
                if (sheet == null)
                {
                    return;
                }
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null)
                    {
                        continue;
                    }

                    // A row is kept when either the message column (13) or the condition column
                    // (4) has non-blank text. Rows with both blank are treated as filler.
                    string messageText = GetCellText(row, 13);
                    string conditionText = GetCellText(row, 4);
                    if (string.IsNullOrWhiteSpace(messageText) && string.IsNullOrWhiteSpace(conditionText))
                    {
                        continue;
                    }
                    List<TaskDefinition> list = Tasks;
                    TaskDefinition task = new TaskDefinition();
                    task.TaskId = GetCellText(row, 0);
                    task.TaskName = GetCellText(row, 1);
                    task.Priority = ParseInt(GetCellText(row, 2));
                    task.Trigger = GetCellText(row, 3);
                    task.Condition = GetCellText(row, 4);
                    task.Target = GetCellText(row, 5);
                    task.Reward = GetCellText(row, 6);
                    task.Duration = GetCellText(row, 7);
                    task.Cooldown = GetCellText(row, 8);
                    task.Repeat = GetCellText(row, 9);
                    // StartTime keeps the cell's case. The device and binding filters compare it
                    // exactly, while GetTypeGroup and GetTypeLabel upper-case it first.
                    task.StartTime = GetCellText(row, 10);
                    task.EndTime = GetCellText(row, 11);
                    task.Location = GetCellText(row, 12);
                    task.Message = GetCellText(row, 13);
                    task.Flag = GetCellText(row, 14);
                    task.Branch = GetCellText(row, 15);
                    task.Script = GetCellText(row, 16);
                    task.Scope = GetCellText(row, 17);
                    task.Note = GetCellText(row, 18);
                    task.Layer = GetCellText(row, 19);
                    task.Extra = GetCellText(row, 20);
                    task.Version = GetCellText(row, 21);
                    list.Add(task);
                }
            }

            /// <summary>
            /// Reads event rows from row 1 onward. Rows with a blank id in column 0 are skipped,
            /// and the four numeric columns default to 0 through ParseInt.
            /// </summary>
            private void ReadEvents(ISheet sheet)
            {
                if (sheet == null)
                {
                    return;
                }
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null)
                    {
                        continue;
                    }

                    string eventId = GetCellText(row, 0);
                    // Whitespace-only ids are skipped too.
                    if (string.IsNullOrWhiteSpace(eventId))
                    {
                        continue;
                    }
                    List<EventRecord> list = Events;
                    EventRecord record = new EventRecord();
                    record.EventId = eventId;
                    record.EventName = GetCellText(row, 1);
                    record.EventType = GetCellText(row, 2);
                    record.StartWave = ParseInt(GetCellText(row, 3));
                    record.EndWave = ParseInt(GetCellText(row, 4));
                    record.SpawnCount = ParseInt(GetCellText(row, 5));
                    record.Interval = ParseInt(GetCellText(row, 6));
                    record.SpawnPoint = GetCellText(row, 7);
                    record.Reward = GetCellText(row, 8);
                    list.Add(record);
                }
            }

            /// <summary>
            /// Reads tag rows from row 1 onward without any blank-row filter, so an empty row
            /// yields a tag with id 0 and empty name.
            /// </summary>
            private void ReadTags(ISheet sheet)
            {
                if (sheet == null)
                {
                    return;
                }
                for (int i = 1; i <= sheet.LastRowNum; i++)
                {
                    IRow row = sheet.GetRow(i);
                    if (row == null)
                    {
                        continue;
                    }

                    List<Tag> list = Tags;
                    Tag tag = new Tag();
                    tag.TagId = ParseInt(GetCellText(row, 0));
                    tag.TagName = GetCellText(row, 1);
                    list.Add(tag);
                }
            }

            /// <summary>
            /// Converts any cell to text, and never returns null, so callers can call string
            /// methods on the result directly. A missing cell, blank cell or error cell gives an
            /// empty string.
            /// </summary>
            static string GetCellText(IRow row, int column)
            {
                ICell cell = row.GetCell(column);
                // GetCell returns null for a cell that was never created in the row.
                if (cell == null)
                {
                    return string.Empty;
                }
                CellType cellType = cell.CellType;
                switch (cellType)
                {
                    case CellType.Numeric:
                        {
                            // Date-formatted numbers are rendered with the table's format string
                            // instead of as a serial number.
                            if (DateUtil.IsCellDateFormatted(cell))
                            {
                                return cell.DateCellValue.Value.ToString(StringTable.LookupString2620());
                            }

                            double number = cell.NumericCellValue;
                            // Whole numbers drop the fraction through a long cast, so 3.0 becomes
                            // "3" and ParseInt can read it. 2.5 keeps its fraction and later
                            // parses to 0.
                            if (number != Math.Floor(number))
                            {
                                return number.ToString();
                            }
                            return ((long)number).ToString();
                        }
                    case CellType.Boolean:
                        return cell.BooleanCellValue.ToString();
                    // Formula cells use their last cached result, so the formula is not
                    // recalculated here.
                    case CellType.Formula:
                        switch (cell.CachedFormulaResultType)
                        {
                            case CellType.Numeric:
                                // Cached numeric results use double.ToString directly, without the
                                // date check or the whole-number cast above.
                                return cell.NumericCellValue.ToString();
                            case CellType.String:
                                return cell.StringCellValue.Trim();
                            default:
                                return cell.ToString().Trim();
                        }
                    case CellType.String:
                        return cell.StringCellValue.Trim();
                    // Blank and error cells, among others, read as empty text.
                    default:
                        return string.Empty;
                }
            }

            /// <summary>
            /// Returns the parsed integer, or 0 when the text is null, blank, fractional such as
            /// "7.5", or outside the int range. Surrounding spaces are trimmed first, so " 12 "
            /// gives 12.
            /// </summary>
            private static int ParseInt(string text)
            {
                if (!int.TryParse(text?.Trim(), out var value))
                {
                    return 0;
                }
                return value;
            }
        }
    }
}
