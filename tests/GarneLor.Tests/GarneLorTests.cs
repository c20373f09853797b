/*
 * Checks the utility layer: the static Logger writing through NLog's AlroLio logger, the Dirs file
 * helpers working on a throwaway session folder, the byte helpers in Common and the enum
 * description lookup. The logging test replaces NLog's global configuration, and the Dirs test
 * deletes its own folder when it ends.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using GarneLor.Utilities;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace GarneLor.Tests
{
    public class GarneLorTests
    {
        private enum Sample
        {
            [Description("described")]
            WithDescription,
            Plain
        }

        // Keeps what reaches NLog's "AlroLio" logger.
        internal static MemoryTarget CaptureLog()
        {
            // The layout ends with the exception's message, which is empty when there is none, so
            // entries without an exception end in "|".
            var target = new MemoryTarget("memory") { Layout = "${logger}|${level}|${message}|${exception:format=message}" };
            var config = new LoggingConfiguration();
            config.AddRuleForAllLevels(target, "AlroLio");
            // This replaces the whole configuration, so any earlier rule is gone for the rest of
            // the run.
            LogManager.Configuration = config;
            return target;
        }

        [Fact]
        public void LoggerMessagesReachTheAlroLioLogger()
        {
            var target = CaptureLog();

            Logger.Info("started");
            Logger.InfoFormatted("device {0}", "kb-1");
            Logger.Warn("low battery");
            Logger.Error("failed", new InvalidOperationException("boom"));

            Assert.Contains("AlroLio|Info|started|", target.Logs);
            Assert.Contains("AlroLio|Info|device kb-1|", target.Logs);
            Assert.Contains("AlroLio|Warn|low battery|", target.Logs);
            Assert.Contains("AlroLio|Error|failed|boom", target.Logs);
        }

        [Fact]
        public void DirsCreateWriteReadCopyListAndDelete()
        {
            // The folder gets a new Guid name on every run, so it cannot clash with a folder left
            // over from another run.
            var session = Path.Combine(Dirs.ROOT, "test-" + Guid.NewGuid().ToString("N"));
            var images = Path.Combine(session, "images");
            var file = Path.Combine(session, Dirs.CLIENT_NAME);
            var copy = Path.Combine(images, Dirs.FORMULA_NAME);

            Dirs.CreatePath(images);
            // Creating the nested images folder also creates the session folder, which
            // GetSessionFolders then lists.
            Assert.Contains(session, Dirs.GetSessionFolders());

            Dirs.WriteFile(file, "{\"a\":1}");
            // Writing an empty string leaves the earlier content in place, as the read below
            // shows.
            Dirs.WriteFile(file, "");
            Assert.Equal("{\"a\":1}", Dirs.ReadFile(file));
            Dirs.CopyFile(file, copy, false);
            // The byte overload replaces the copied file's content.
            Dirs.WriteFile(copy, Encoding.UTF8.GetBytes("[]"));
            Assert.Equal("[]", Dirs.ReadFile(copy));

            Dirs.DeleteFile(file);
            // Reading a file that no longer exists gives null instead of throwing.
            Assert.Null(Dirs.ReadFile(file));
            Dirs.DeletePath(session);
            Assert.False(Directory.Exists(session));
            Assert.DoesNotContain(session, Dirs.GetSessionFolders());
        }

        [Fact]
        public void ByteHelpersJoinCutAndConvert()
        {
            var joined = new byte[] { 1, 2 }.AppendBytes(new byte[] { 3, 4, 5 });
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, joined);
            Assert.Equal(new byte[] { 1, 2 }, Common.GetRange(joined, 2));
            // GetRange with 2 takes the first two bytes, while GetRangeWithStart with 3 takes
            // everything from index 3 on, giving 4 and 5.
            Assert.Equal(new byte[] { 4, 5 }, joined.GetRangeWithStart(3));
            Assert.Equal(new byte[] { 0x0A, 0x1F }, Common.AddressToBytes("0A1F"));
            // Hex is read two digits per byte, so "0A1F" gives 0x0A and 0x1F, and an odd number of
            // digits throws.
            Assert.Throws<ArgumentException>(() => Common.AddressToBytes("0A1"));

            // With 2, the stream holds the bytes from index 2 on, three of the five, and length
            // reports that count; null input gives length 0 and an empty stream, not null.
            Common.BytesToStream(joined, 2, out int length, out Stream stream);
            Assert.Equal(3, length);
            Assert.Equal(new byte[] { 3, 4, 5 }, ((MemoryStream)stream).ToArray());
            Common.BytesToStream(null, 2, out length, out stream);
            Assert.Equal((0, 0L), (length, stream.Length));
        }

        [Fact]
        public void GetDescriptionFallsBackToTheName()
        {
            Assert.Equal("described", Sample.WithDescription.GetDescription());
            Assert.Equal("Plain", Sample.Plain.GetDescription());
            // A value with no named member falls back to its number as text.
            Assert.Equal("3", ((Sample)3).GetDescription());
        }
    }
}
