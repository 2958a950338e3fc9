/*
 * Checks Logger's file output in a fresh temporary folder, read back as windows-1251: formatted
 * messages and exceptions, clearing the log, and the trace file.
 */
using System;
using System.IO;
using System.Text;
using OtrLib.Common;
using Xunit;

namespace communicator.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void LoggerWritesMessagesExceptionsAndTraceFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            Encoding cp1251 = Encoding.GetEncoding("windows-1251");
            Logger log = new Logger { FileNameLog = Path.Combine(dir, "app.log"), IndentCount = 2 };

            log.AppendMessage("Stage:{0} Cycl:{1}", "3", "1");
            log.Exception(new InvalidOperationException("block {hot}"));
            // Each entry starts on a new line indented by IndentCount spaces, and the braces in
            // the exception message are written literally.
            Assert.Equal("\r\n  Stage:3 Cycl:1\r\n  System.InvalidOperationException: block {hot}", File.ReadAllText(log.FileNameLog, cp1251));

            log.Clear();
            Assert.Equal(0, new FileInfo(log.FileNameLog).Length);

            log.CreateExceptionTraceFile(new Exception("Перегрев"));
            // The trace file sits beside the log and is named from the log's base name plus Trace,
            // with no extension.
            Assert.Equal(Path.Combine(dir, "appTrace"), log.GetFileNameTrace());
            Assert.Contains("Ошибка: System.Exception: Перегрев", File.ReadAllText(log.GetFileNameTrace(), cp1251));
            Directory.Delete(dir, true);
        }
    }
}
