// Stand-in for Microsoft.WindowsAPICodePack.Taskbar, the Windows shell's taskbar progress, whose
// package is not served here. It only keeps the last state and value that were set.
namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public enum TaskbarProgressBarState
    {
        NoProgress = 0,
        Indeterminate = 1,
        Normal = 2,
        Error = 4,
        Paused = 8
    }

    public class TaskbarManager
    {
        public static TaskbarManager Instance { get; } = new TaskbarManager();

        public TaskbarProgressBarState State { get; private set; }
        public int Value { get; private set; }
        public int Maximum { get; private set; }

        public void SetProgressState(TaskbarProgressBarState state)
        {
            State = state;
        }

        public void SetProgressValue(int currentValue, int maximumValue)
        {
            Value = currentValue;
            Maximum = maximumValue;
        }
    }
}
