/*
 * Lazily creates a single wrapper around the Windows taskbar interface and uses it to set a
 * window's taskbar progress value and state.
 */
using System;
using System.Windows.Interop;
using System.Windows;

namespace Eldenix.utils {

    public class TaskbarManager {
        private static object _syncLock = new object();
        private static TaskbarManager instance = null;
        private ITaskbarList4 taskbarInterface;

        /// <summary>
        /// On systems where App.IS_WINDOWS_7 is false, this throws, and so does every later access
        /// to Instance, because instance stays null.
        /// </summary>
        private TaskbarManager() {
            if (!App.IS_WINDOWS_7) {
                throw new PlatformNotSupportedException("");
            }
            taskbarInterface = (ITaskbarList4)new CTaskbarList();
            taskbarInterface.HrInit();
        }

        /// <summary>
        /// Double-checked locking makes sure concurrent first callers create only one instance.
        /// </summary>
        public static TaskbarManager Instance {
            get {
                if (instance == null) {
                    lock (_syncLock) {
                        if (instance == null) {
                            instance = new TaskbarManager();
                        }
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Convert.ToUInt32 throws OverflowException for negative values. The window's handle is
        /// zero if its native window has not been created yet.
        /// </summary>
        public void SetProgressValue(int currentValue, int maximumValue, Window window) {
            taskbarInterface.SetProgressValue(new WindowInteropHelper(window).Handle, Convert.ToUInt32(currentValue), Convert.ToUInt32(maximumValue));
        }

        public void SetProgressState(TaskbarProgressBarState state, Window window) {
            taskbarInterface.SetProgressState(new WindowInteropHelper(window).Handle, state);
        }
    }
}
