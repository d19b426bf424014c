using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using App.Strings;
using Records;
using Xunit;
using static Tests.MainForm4JobTests;

namespace Tests
{
    public class DeviceChannelTests
    {
        // Only the members these paths touch are set; the form itself is not built.
        private static MainForm4 NewForm()
        {
            var form = (MainForm4)FormatterServices.GetUninitializedObject(typeof(MainForm4));
            typeof(MainForm4).GetField("listBox01", Any).SetValue(form, new ListBox());
            return form;
        }

        [Fact]
        public void AnUnreachableGatewayIsCountedAsCompletedSoTheWaitsEnd()
        {
            MainForm4 form = NewForm();
            // Nothing listens on the command port of this address.
            typeof(MainForm4).GetField("CurrentItemName", Any).SetValue(form, "127.0.0.254");
            form.ConnectToServer(StringTable.LookupString994() + StringTable.LookupString71() + "key");
            Assert.Equal(1, typeof(MainForm4).GetField("CompletedCount", Any).GetValue(form));
            Assert.True((bool)typeof(MainForm4).GetField("hasPendingItem", Any).GetValue(form));
        }

        [Fact]
        public void CertificateLifetimeNeverExceedsTheLimitOfItsStartDate()
        {
            MainForm4 form = NewForm();
            DateTime start = new DateTime(2027, 6, 1, 0, 0, 0, DateTimeKind.Utc);
            typeof(MainForm4).GetField("validFrom", Any).SetValue(form, start);
            typeof(MainForm4).GetField("ReplayDelay", Any).SetValue(form, 365);
            var expiry = (DateTime)typeof(MainForm4).GetMethod("GetExpiryDate", Any).Invoke(form, null);
            Assert.Equal(start.AddDays(RenewalSchedule.GetLimitForDate(start)), expiry);
        }
    }
}
