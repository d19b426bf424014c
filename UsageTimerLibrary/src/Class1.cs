/*
 * Both classes count seconds of use with a Windows Forms timer, save the count to
 * Settings.Default.UsageTime on every tick, and once the limit is reached stop the timer, hide or
 * disable a control, raise OnTimeReached and write a marker file. The constructor restores the
 * saved count and then checks it against the limit and looks for the marker file. If either check
 * trips, the control is hidden or disabled at once and the timer is not started. The two classes
 * share the same saved count.
 */
using System;
using System.Windows.Forms;
using UsageTimerLibrary.Properties;

namespace UsageTimerLibrary
{
    public class UsageTimerVisible
    {
        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread, so the handler can change the
        /// control directly. It is null until Start and again after Stop.
        /// </summary>
        private Timer _timer;
        private int _totalSeconds;
        private int _timeLimitSeconds;
        private Control _controlToHide;
        private string PathFile;
        public event Action OnTimeReached;

        public UsageTimerVisible(Control control, int timeLimitSeconds, string FilePath)
        {
            PathFile = FilePath;
            _controlToHide = control;
            // Loading has to run before CheckHideOnStartup, which compares the restored count
            // against the limit assigned on the next line.
            LoadUsageTime();
            _timeLimitSeconds = timeLimitSeconds;

            bool StartTimer = CheckHideOnStartup();

            if (StartTimer)
            {
                Start();
            }
            
        }
        public void Start()
        {
            _timer = new Timer { Interval = 1000 };
            _timer.Tick += (sender, e) =>
            {
                // The count is saved on every tick, so an exit loses at most about a second. With
                // a limit of 60 and a saved count of 59, the first tick reaches 60 and ends the
                // run.
                _totalSeconds++;
                SaveUsageTime();

                if (_totalSeconds >= _timeLimitSeconds)
                {
                    _timer.Stop();
                    HideFunctionality();
                    // CheckHideOnStartup tests only whether this file exists, not its text, so
                    // later launches keep the control hidden while the file is present.
                    SaveFile();
                }
            };
            _timer.Start();
        }

        private void SaveFile()
        {
            System.IO.File.WriteAllText(PathFile, "False");
        }

        public void SetTimeLimit(int seconds)
        {
            _timeLimitSeconds = seconds;
        }

        private void HideFunctionality()
        {
            _controlToHide.Visible = false;
            OnTimeReached?.Invoke();
        }

        /// <summary>
        /// Returns true only when the saved count is below the limit and no marker file exists.
        /// Otherwise it hides the control right away.
        /// </summary>
        private bool CheckHideOnStartup()
        {
            bool temp = true;

            if (_totalSeconds >= _timeLimitSeconds)
            {
                _controlToHide.Visible = false;
                temp = false;
            }

            if (System.IO.File.Exists(PathFile))
            {
                _controlToHide.Visible = false;
                temp = false;
            }
            

            return temp;
        }
        public int GetRemainingTime()
        {
            // For example, a limit of 60 and a count of 75 give -15, which is returned as 0.
            int remainingTime = _timeLimitSeconds - _totalSeconds;
            return remainingTime > 0 ? remainingTime : 0;
        }
        /// <summary>
        /// Zeroes and saves the count and shows the control. It neither restarts the timer nor
        /// removes the marker file.
        /// </summary>
        public void Reset()
        {
            _totalSeconds = 0;
            SaveUsageTime();
            _controlToHide.Visible = true;
        }
        public void Stop()
        {
            // The null check lets Stop be called before Start, or more than once, without error.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
        }

        private void LoadUsageTime()
        {
            _totalSeconds = Settings.Default.UsageTime;
        }

        private void SaveUsageTime()
        {
            Settings.Default.UsageTime = _totalSeconds;
            Settings.Default.Save();
        }
    }
    /// <summary>
    /// Follows the same flow as UsageTimerVisible, but sets Enabled to false instead of hiding the
    /// control.
    /// </summary>
    public class UsageTimerEnabled
    {
        private Timer _timer;
        private int _totalSeconds;
        private int _timeLimitSeconds;
        private Control _controlToHide;
        private string PathFile;
        public event Action OnTimeReached;

        public UsageTimerEnabled(Control control, int timeLimitSeconds, string FilePath)
        {
            PathFile = FilePath;
            _controlToHide = control;
            LoadUsageTime();
            _timeLimitSeconds = timeLimitSeconds;

            bool StartTimer = CheckEnabledOnStartup();

            if (StartTimer)
            {
                Start();
            }

        }
        public void Start()
        {
            _timer = new Timer { Interval = 1000 };
            _timer.Tick += (sender, e) =>
            {
                _totalSeconds++;
                SaveUsageTime();

                if (_totalSeconds >= _timeLimitSeconds)
                {
                    _timer.Stop();
                    EnabledFunctionality();
                    SaveFile();
                }
            };
            _timer.Start();
        }

        private void SaveFile()
        {
            System.IO.File.WriteAllText(PathFile, "False");
        }

        public void SetTimeLimit(int seconds)
        {
            _timeLimitSeconds = seconds;
        }

        private void EnabledFunctionality()
        {
            _controlToHide.Enabled = false;
            OnTimeReached?.Invoke();
        }

        /// <summary>
        /// Returns true only when the count is under the limit and no marker file exists. Otherwise
        /// it disables the control.
        /// </summary>
        private bool CheckEnabledOnStartup()
        {
            bool temp = true;

            if (_totalSeconds >= _timeLimitSeconds)
            {
                _controlToHide.Enabled = false;
                temp = false;
            }

            if (System.IO.File.Exists(PathFile))
            {
                _controlToHide.Enabled = false;
                temp = false;
            }

            return temp;
        }
        public int GetRemainingTime()
        {
            int remainingTime = _timeLimitSeconds - _totalSeconds;
            return remainingTime > 0 ? remainingTime : 0;
        }
        public void Reset()
        {
            _totalSeconds = 0;
            SaveUsageTime();
            _controlToHide.Enabled = true;
        }
        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
        }

        private void LoadUsageTime()
        {
            // Reads the same setting that UsageTimerVisible writes, so instances of both classes
            // share one running count.
            _totalSeconds = Settings.Default.UsageTime;
        }

        private void SaveUsageTime()
        {
            Settings.Default.UsageTime = _totalSeconds;
            Settings.Default.Save();
        }
    }
}
