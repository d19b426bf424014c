using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using App.Strings;
using Newtonsoft.Json.Linq;
using OpcUaAndMqttConvertInformation;
using Records;
using Xunit;
using static Tests.MainForm4JobTests;

namespace Tests
{
    public class WriterTests
    {
        private static DelimitedRow Point() => new DelimitedRow { Column03 = "mod", Column04 = "v1", Column05 = "word", Column06 = "4x", Column08 = "10", Column09 = "true" };

        [Fact]
        public void APointInBothWorkbooksIsWrittenOnceToTheGatewayConfiguration()
        {
            var form = (MainForm4)FormatterServices.GetUninitializedObject(typeof(MainForm4));
            typeof(MainForm4).GetField("converter", Any).SetValue(form, new OpcUaAndMqttFunction());
            string section = StringTable.LookupString433();
            var mapping = new Dictionary<string, List<DelimitedRow>> { [section] = new List<DelimitedRow> { Point() } };
            var config = new Dictionary<string, List<DelimitedRow>> { [section] = new List<DelimitedRow> { Point() } };
            string path = Path.GetTempFileName();

            // A second copy of the point would make the export fail with a duplicate key (and a
            // message box), so it runs apart with a time limit.
            var export = Task.Run(() => (bool)typeof(MainForm4).GetMethod("ExportWriteBlocks", Any)
                .Invoke(form, new object[] { section, new List<string> { "1$mod" }, mapping, config, path }));

            Assert.True(export.Wait(20000) && export.Result);
            Assert.Single((JObject)JObject.Parse(File.ReadAllText(path))["1"]);
        }

        [Fact]
        public void EntriesSharingAKeyStayOneObjectThatTheReaderCasts()
        {
            var form = (MainForm4)FormatterServices.GetUninitializedObject(typeof(MainForm4));
            var root = new JObject();
            MethodInfo append = typeof(MainForm4).GetMethod("AppendEntry", Any);
            append.Invoke(form, new object[] { root, "1", "h", "p", 1, 2, 3 });
            append.Invoke(form, new object[] { root, "1", "h", "p", 4, 5, 6 });
            Assert.Equal(6, (int)((JObject)root["1"])[StringTable.Eo()]);
        }
    }
}
