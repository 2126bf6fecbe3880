/*
 * Replaces an application's files with a new set and then restarts the application. Main reads a
 * process id, a source folder and a target executable path from the command line. It waits about
 * 30 seconds for that process to exit and kills it if it is still running. It then copies the
 * source tree into the executable's folder and starts the executable. WriteLog appends each
 * message to a log file in the working directory and queues any message it could not write, so
 * later calls flush the queue first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Updater {

    public class Program {
        const string PID = "-pid";
        const string PATH_SRC = "-path_src";
        const string PATH_DST = "-path_dst";

        static List<string> logMessages = new List<string>();

        static int pid;
        static string src;
        static string dst;

        static void Main(string[] args) {
            WriteLog("Starting updater..");

            if (args == null) {
                WriteLog("(Err) Arguments is null");
            } else {
                List<string> arguments = args.ToList();

                // The keywords must all be present, in the order pid, source, target, and each
                // must be followed by a value.
                int pidPos = arguments.IndexOf(PID);
                int pathSrcPos = arguments.IndexOf(PATH_SRC);
                int pathDstPos = arguments.IndexOf(PATH_DST);

                // Adjacent keyword positions mean the value between them is missing; for example,
                // in "-pid -path_src a -path_dst b" the positions differ by 1, so the pid check
                // fails.
                if (pidPos == -1 || pathSrcPos == -1 || pathDstPos == -1) {
                    WriteLog("(Err) One or more keywords in args is missing");
                    DumpList(arguments);
                } else if (pidPos > pathSrcPos || pidPos > pathDstPos || pathSrcPos > pathDstPos) {
                    WriteLog("(Err) Wrong args order");
                    DumpList(arguments);
                } else if (pathSrcPos - pidPos == 1) {
                    WriteLog("(Err) Argument pid is missing");
                    DumpList(arguments);
                } else if (pathDstPos - pathSrcPos == 1) {
                    WriteLog("(Err) Argument path_src is missing");
                    DumpList(arguments);
                } else if (arguments.Count - pathDstPos == 1) {
                    WriteLog("(Err) Argument path_dst is missing");
                    DumpList(arguments);
                } else {

                    // A pid value that is not a number leaves pid at 0.
                    int.TryParse(arguments[pidPos + 1], out pid);
                    src = arguments[pathSrcPos + 1];
                    dst = arguments[pathDstPos + 1];

                    try {
                        var process = Process.GetProcessById(pid);
                        int i = 0;
                        // 300 polls of 100 ms give roughly 30 seconds before the kill.
                        while (!process.HasExited && i++ < 300) {
                            Thread.Sleep(100);
                        }
                        if (!process.HasExited) {
                            process.Kill();
                            // Kill only starts the ending; the files are free once the process has exited.
                            process.WaitForExit();
                        }
                    } catch {
                        // Any failure here, such as no process having that id, is only a warning,
                        // and the copy still goes ahead.
                        WriteLog("(Warning) Process problem");
                    }

                    try {
                        // dst names the executable, so its directory is where the files are copied
                        // to.
                        CopyAll(new DirectoryInfo(src), new DirectoryInfo(Path.GetDirectoryName(dst)));
                    } catch {
                        WriteLog("(Err) Copy failed");
                    }
                }
            }
            // Reached on every path, including argument errors, so the program is started even
            // when nothing was copied.
            WriteLog("Starting main prog...");
            try {
                Process.Start(dst);
            } catch {
                WriteLog("Cant't start prog");
            }

            WriteLog("Closing updater");
        }

        /// <summary>
        /// Copies the files first and then recurses into each subfolder, overwriting existing
        /// files; CreateSubdirectory supplies missing target folders, and target files absent from
        /// the source are left in place.
        /// </summary>
        public static void CopyAll(DirectoryInfo _src, DirectoryInfo _dst) {
            foreach (FileInfo fi in _src.GetFiles()) {
                WriteLog("Copying " + _dst.FullName + "\\" + fi.Name);
                fi.CopyTo(Path.Combine(_dst.ToString(), fi.Name), true);
            }

            foreach (DirectoryInfo diSourceSubDir in _src.GetDirectories()) {
                DirectoryInfo nextTargetSubDir =
                    _dst.CreateSubdirectory(diSourceSubDir.Name);
                CopyAll(diSourceSubDir, nextTargetSubDir);
            }
        }

        /// <summary>
        /// The log file is opened and closed on every call. Clear runs before the new message is
        /// written, so queued messages are written once. Their timestamps show when they were
        /// written, not when they were raised.
        /// </summary>
        public static void WriteLog(string _msg) {
            StreamWriter file = null;
            try {
                file = File.AppendText("updater_log.txt");
                if (logMessages.Count != 0) {
                    for (int i = 0; i < logMessages.Count; i++) {
                        file.WriteLine("|" + DateTime.Now + "|  " + logMessages[i]);
                    }
                }
                logMessages.Clear();
                file.WriteLine("|" + DateTime.Now + "|  " + _msg);
            } catch {
                logMessages.Add(_msg);
            } finally {
                if (file != null) {
                    file.Close();
                }
            }
        }
        /// <summary>
        /// Each item gets a leading space, so ["-pid", "5"] gives " -pid 5".
        /// </summary>
        public static void DumpList(List<string> _list) {
            string dumpString = "";
            foreach (string s in _list) {
                dumpString = dumpString + " " + s;
            }
            WriteLog("(Dump) " + dumpString);
        }
    }
}
