/*
 * Tests the interceptor's rule matching, the rule config file's write and read round trip, and
 * file logging. File logging writes only between LogManage creating and cancelling a log file.
 * DoCheckValue takes a position, a rule, the text and a hex flag. A position of 0 searches
 * anywhere, and a positive position compares one character or one hex token.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using CalraNor.Services.FileInterface;
using EvraFen.Common;
using EvraFen.Views.Panels.Network.Tools;
using Xunit;

namespace Tests
{
    public class PanelsTests : ConfiguredTest
    {
        [Fact]
        public void DoCheckValueAppliesEachRuleAnywhereAndAtPosition()
        {
            // Anywhere (index 0), plain text.
            Assert.True(InterceptorTools.DoCheckValue("0", "@=:bc", "abcd", false));
            // "!=" negates "=", so a present substring fails.
            Assert.False(InterceptorTools.DoCheckValue("0", "@!=:bc", "abcd", false));
            // "in" matches when any listed item is found, and "out" fails when any is found.
            Assert.True(InterceptorTools.DoCheckValue("0", "@in:x,cd", "abcd", false));
            Assert.False(InterceptorTools.DoCheckValue("0", "@out:x,cd", "abcd", false));
            Assert.True(InterceptorTools.DoCheckValue("0", "@all:ab,cd", "abcd", false));
            Assert.False(InterceptorTools.DoCheckValue("0", "@all:ab,x", "abcd", false));
            // "!all" holds whenever at least one listed item is missing, and fails only when every
            // item is present.
            Assert.True(InterceptorTools.DoCheckValue("0", "@!all:x,y", "abcd", false));
            Assert.True(InterceptorTools.DoCheckValue("0", "@!all:ab,x", "abcd", false));
            Assert.False(InterceptorTools.DoCheckValue("0", "@!all:ab,cd", "abcd", false));

            // At a 1-based position: one character in plain text, one token in hex text.
            Assert.True(InterceptorTools.DoCheckValue("2", "@=:b", "abcd", false));
            // At a position only one character is compared, so the two-character value "bc" cannot
            // match.
            Assert.False(InterceptorTools.DoCheckValue("2", "@=:bc", "abcd", false));
            // With the hex flag the text is split into tokens, so position 2 is "2C".
            Assert.True(InterceptorTools.DoCheckValue("2", "@=:2C", "01 2C FF", true));
            // Position 3 holds "FF", so "not equal to 2C" holds.
            Assert.True(InterceptorTools.DoCheckValue("3", "@!=:2C", "01 2C FF", true));
            // A position past the three tokens gives false rather than throwing.
            Assert.False(InterceptorTools.DoCheckValue("9", "@=:01", "01 2C FF", true));

            // A named rule keeps its position after the colon; an empty condition never matches.
            Assert.True(InterceptorTools.DoCheckValue("head:1", "@in:01,02", "01 2C FF", true));
            Assert.False(InterceptorTools.DoCheckValue("head:1", "", "01 2C FF", true));
        }

        [Fact]
        public void ConfigFileRoundTripsRowsAndKeepsBareLinesUnderStar()
        {
            string path = Path.GetTempFileName();
            try
            {
                DataTable dt = new DataTable();
                dt.Columns.Add("key", typeof(string));
                dt.Columns.Add("value", typeof(string));
                dt.Rows.Add("@=:ping", "pong");
                dt.Rows.Add("2@in:a,b", "hit");
                // The two rows are written as rule and value pairs. The appended line has no
                // value.
                FileUtil.WriteConfigFile(path, dt);
                File.AppendAllText(path, "bare line" + Environment.NewLine);

                Dictionary<string, string> rules = FileUtil.ReadConfigFile(path);
                // Both written rows come back under their own keys, and the bare line is stored
                // under "*".
                Assert.Equal(3, rules.Count);
                Assert.Equal("pong", rules["@=:ping"]);
                Assert.Equal("hit", rules["2@in:a,b"]);
                Assert.Equal("bare line", rules["*"]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FileLogsWriteOnlyWhileTheLogFileIsCreated()
        {
            // A unique name keeps files from earlier runs out of the check.
            string name = "test_" + Guid.NewGuid().ToString("N");
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", name + ".log");
            // Written before the log file is created, so it must not appear.
            FileLogs.LogInfo(name, "before create");
            LogManage.Instance.CreateLogFile(name);
            FileLogs.LogInfo(name, "while created");
            LogManage.Instance.CancelLogFile(name);
            FileLogs.LogInfo(name, "after cancel");

            string text = File.ReadAllText(path);
            // Deleted before asserting so the file is removed even if an assertion fails.
            File.Delete(path);
            Assert.Contains("while created", text);
            Assert.DoesNotContain("before create", text);
            Assert.DoesNotContain("after cancel", text);
        }
    }
}
