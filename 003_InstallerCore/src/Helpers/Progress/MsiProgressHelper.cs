/*
 * Turns raw MSI progress messages into a 0 to 100 value for an IProgress<int>, splitting the
 * install into three equal stages, with each reset message moving on to the next stage.
 */
using InstallManager.Msi;

namespace Installer.Core.Helpers.Progress
{
    internal class MsiProgressHelper
    {
        private const double MaxProgress = 100.0;
        private const int ExpectedCountOfResets = 2;

        private readonly IProgress<int> _progress;

        private int _msiProgress;
        private int _maxMsiProgress;
        private int _realProgress;
        private int _countOfResets;

        public MsiProgressHelper(IProgress<int> progress)
        {
            _progress = progress;
            _maxMsiProgress = 100;
        }

        public int RealProgress
        {
            get
            {
                // Example: after one reset to a max of 200 with 100 counted, previous = 100/3 =
                // 33.3 and now = 100*100/200/3 + 33.3 = 50. A value above 100 is not stored, so
                // the last stored value is returned instead.
                var previousProgress = _countOfResets * MaxProgress / (ExpectedCountOfResets + 1);
                int nowProgress = (int)(((_msiProgress * MaxProgress) / _maxMsiProgress) / (ExpectedCountOfResets + 1) + previousProgress);

                if (nowProgress <= MaxProgress)
                    _realProgress = nowProgress;

                return _realProgress;
            }
        }

        public void ReportComplete()
        {
            _progress.SetCompleted();
        }

        private void Report(int value)
        {
            _msiProgress += value;
            _progress.Report(RealProgress);
        }

        private void Reset(int maxValue)
        {
            // Resets past the second stay in the last stage, so the stage offset never exceeds two
            // thirds.
            if (_countOfResets < ExpectedCountOfResets)
            {
                _countOfResets++;
            }
            _maxMsiProgress = maxValue;
            _msiProgress = 0;
        }

        public void HandleMsiProgress(MsiProgressMessage progressMessage)
        {
            int value = progressMessage.Value.Value;
            // USER_TYPE0 starts a stage with a new total, USER_TYPE2 adds to the counter, and all
            // other types are ignored.
            if (progressMessage.ProgressMessageType.Value == MsiProgressMessageType.USER_TYPE0)
            {
                Reset(value);
            }
            else if (progressMessage.ProgressMessageType.Value == MsiProgressMessageType.USER_TYPE2)
            {
                Report(value);
            }
        }
    }
}
