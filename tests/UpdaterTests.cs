using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests {

    // Runs the built Updater.exe as its users do: a process with -pid, -path_src and -path_dst,
    // in a working directory of its own.
    public class UpdaterTests {
        readonly string work = Path.Combine(Path.GetTempPath(), "updater_" + Guid.NewGuid().ToString("N"));
        readonly string src;
        readonly string dstDir;
        readonly string prog;

        public UpdaterTests() {
            src = Path.Combine(work, "src");
            dstDir = Path.Combine(work, "dst");
            prog = Path.Combine(dstDir, "prog.sh");
            Directory.CreateDirectory(Path.Combine(src, "sub"));
            Directory.CreateDirectory(dstDir);
            File.WriteAllText(Path.Combine(src, "a.txt"), "new a");
            File.WriteAllText(Path.Combine(src, "sub", "b.txt"), "new b");
            File.WriteAllText(Path.Combine(dstDir, "a.txt"), "old a");
            File.WriteAllText(Path.Combine(dstDir, "kept.txt"), "kept");
            File.WriteAllText(prog, "#!/bin/sh\necho started > \"$(dirname \"$0\")/started.txt\"\n");
            Process.Start("chmod", "+x " + prog).WaitForExit();
        }

        string Log => File.ReadAllText(Path.Combine(work, "updater_log.txt"));

        void RunUpdater(params string[] args) {
            var info = new ProcessStartInfo("mono", "\"" + typeof(Updater.Program).Assembly.Location + "\" " + string.Join(" ", args)) {
                WorkingDirectory = work,
                UseShellExecute = false
            };
            using (var updater = Process.Start(info)) {
                Assert.True(updater.WaitForExit(60000));
            }
        }

        void WaitForStart() {
            string marker = Path.Combine(dstDir, "started.txt");
            for (int i = 0; i < 50 && !File.Exists(marker); i++) {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(marker));
        }

        [Fact]
        public void WaitsForTheProcessThenCopiesTheTreeAndStartsTheProgram() {
            var client = Process.Start("sleep", "2");
            var watch = Stopwatch.StartNew();
            RunUpdater("-pid", client.Id.ToString(), "-path_src", src, "-path_dst", prog);

            Assert.True(watch.ElapsedMilliseconds >= 1500);
            Assert.True(client.HasExited);
            Assert.Equal("new a", File.ReadAllText(Path.Combine(dstDir, "a.txt")));
            Assert.Equal("new b", File.ReadAllText(Path.Combine(dstDir, "sub", "b.txt")));
            Assert.Equal("kept", File.ReadAllText(Path.Combine(dstDir, "kept.txt")));
            WaitForStart();
            string log = Log;
            Assert.Contains("Starting updater..", log);
            Assert.Contains("Copying " + dstDir + "\\a.txt", log);
            Assert.Contains("Copying " + Path.Combine(dstDir, "sub") + "\\b.txt", log);
            Assert.Contains("Starting main prog...", log);
            Assert.Contains("Closing updater", log);
            Assert.DoesNotContain("(Err)", log);
            Assert.DoesNotContain("(Warning)", log);
        }

        [Fact]
        public void KillsAProcessStillRunningAfterThirtySecondsAndCopiesAnyway() {
            var client = Process.Start("sleep", "300");
            var watch = Stopwatch.StartNew();
            RunUpdater("-pid", client.Id.ToString(), "-path_src", src, "-path_dst", prog);

            Assert.InRange(watch.ElapsedMilliseconds, 25000, 50000);
            Assert.True(client.WaitForExit(5000));
            Assert.Equal("new a", File.ReadAllText(Path.Combine(dstDir, "a.txt")));
            WaitForStart();
        }

        [Theory]
        [InlineData("(Err) One or more keywords in args is missing", "-pid", "1", "-path_src", "SRC")]
        [InlineData("(Err) Wrong args order", "-path_src", "SRC", "-pid", "1", "-path_dst", "DST")]
        [InlineData("(Err) Argument pid is missing", "-pid", "-path_src", "SRC", "-path_dst", "DST")]
        [InlineData("(Err) Argument path_src is missing", "-pid", "1", "-path_src", "-path_dst", "DST")]
        [InlineData("(Err) Argument path_dst is missing", "-pid", "1", "-path_src", "SRC", "-path_dst")]
        public void AnArgumentErrorIsLoggedAndNothingIsCopied(string error, params string[] args) {
            RunUpdater(Array.ConvertAll(args, a => a == "SRC" ? src : a == "DST" ? prog : a));

            string log = Log;
            Assert.Contains(error, log);
            Assert.Contains("(Dump) ", log);
            Assert.Contains("Cant't start prog", log);
            Assert.Equal("old a", File.ReadAllText(Path.Combine(dstDir, "a.txt")));
            Assert.False(Directory.Exists(Path.Combine(dstDir, "sub")));
        }
    }
}
