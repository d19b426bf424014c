using System;
using System.IO;
using System.Windows.Forms;
using UsageTimerLibrary;
using Xunit;

namespace Tests
{
    public class UsageTimerTests
    {
        [Fact]
        public void DisablesTheControlWhenTheTimeLimitIsReachedAndWritesTheMarker()
        {
            string marker = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".flag");
            var button = new Button();
            // A limit far above any saved total lets the timer start; Reset clears the shared total.
            var timer = new UsageTimerEnabled(button, int.MaxValue, marker);
            timer.Reset();
            bool reached = false;
            timer.OnTimeReached += () => reached = true;
            timer.SetTimeLimit(1);
            DateTime until = DateTime.Now.AddSeconds(10);
            while (!reached && DateTime.Now < until) { Application.DoEvents(); System.Threading.Thread.Sleep(20); }
            timer.Stop();
            Assert.True(reached);
            Assert.False(button.Enabled);
            Assert.Equal("False", File.ReadAllText(marker));
            timer.Reset();
            File.Delete(marker);
        }

        [Fact]
        public void MarkerFileLocksAtOnceWhateverTheTotal()
        {
            string marker = Path.GetTempFileName();
            var button = new Button();
            var timer = new UsageTimerEnabled(button, int.MaxValue, marker);
            Assert.False(button.Enabled);
            File.Delete(marker);
        }
    }
}
