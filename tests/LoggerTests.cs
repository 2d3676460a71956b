/*
 * Checks that Logger writes entries into a single file under its log folder and records the
 * caller's method and class when logging an exception.
 */
using System;
using System.IO;
using Logging;
using Xunit;

namespace Tests
{
    public class LoggerTests
    {
        private static string NewLogFolder()
        {
            // Logger.LogFolder is static, so each test points it at a new GUID-named folder and
            // Assert.Single then finds only this test's file.
            Logger.LogFolder = Guid.NewGuid().ToString();
            return Logger.LogFolder;
        }

        [Fact]
        public void LogStringPutsEntriesInTheFolderOfTheDay()
        {
            string folder = NewLogFolder();
            Logger.Log("first");
            Logger.Log("second");
            Assert.Equal("first\n\nsecond\n", File.ReadAllText(Assert.Single(Directory.GetFiles(folder))));
        }

        [Fact]
        public void LogExceptionNamesTheCallersMethodAndClass()
        {
            string folder = NewLogFolder();
            Logger.Log(new InvalidOperationException("broken part"));
            string entry = File.ReadAllText(Assert.Single(Directory.GetFiles(folder)));
            Assert.Contains("in function: LogExceptionNamesTheCallersMethodAndClass, in class: LoggerTests,broken part", entry);
        }
    }
}
