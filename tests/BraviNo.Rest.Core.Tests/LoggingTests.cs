/*
 * Checks the logging path end to end. A message written to the system log can later be found
 * through LogCop by term and source, and a blank source spans every source for both search and
 * clear. Initialization.setupLog drops entries older than a day. RestBus.send throws for a message
 * type with no subscriber. Entries show up some time after logging, so the tests poll with
 * Wait.For rather than asserting straight away.
 */
using System;
using System.Linq;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Messaging;
using Xunit;

namespace BraviNo.Rest.Core.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// No subscriber is registered for this type, so sending it makes RestBus.send throw.
        /// </summary>
        class NobodyListens { }

        [Fact]
        public void LoggedMessageIsStoredSearchedAndCleared()
        {
            Initialization.exec();
            var term = Wait.Unique("term");
            Log.sysLog.Info("stored " + term);

            // The entry is not searchable at once, so this polls for up to five seconds.
            Assert.True(Wait.For(() => LogCop.search(term, "System").Any()));
            Assert.Empty(LogCop.search(term, "UI"));
            // A blank term matches every entry of the source, and the stored entry keeps its text
            // and Info level.
            Assert.Contains(LogCop.search("", "System"), l => l.Message == "stored " + term && l.Level == Level.Info);

            LogCop.clear("System");
            Assert.Empty(LogCop.search("", "System"));
        }

        [Fact]
        public void BlankSourceSearchesAndClearsEverySource()
        {
            Initialization.exec();
            var term = Wait.Unique("term");
            Log.sysLog.Info("system " + term);
            Log.uiLog.Info("ui " + term);

            Assert.True(Wait.For(() => LogCop.search(term, "").Count() == 2));

            LogCop.clear("");
            Assert.Empty(LogCop.search("", ""));
        }

        [Fact]
        public void SetupLogPurgesEntriesOlderThanADay()
        {
            var source = Wait.Unique("src");
            // The table is created here because setupLog runs only after the rows are inserted.
            LogCop.LogDao.CreateTable();
            // 25 hours old is past the one-day limit; the 1-hour entry below is within it and must
            // survive.
            LogCop.LogDao.Insert(new LogDTO { LogSource = source, Message = "old", LogStamp = DateTime.Now.AddHours(-25) });
            LogCop.LogDao.Insert(new LogDTO { LogSource = source, Message = "new", LogStamp = DateTime.Now.AddHours(-1) });

            Initialization.setupLog();

            Assert.True(Wait.For(() => LogCop.search("", source).Count() == 1));
            Assert.Equal("new", LogCop.search("", source).Single().Message);
        }

        [Fact]
        public void SendingATypeNobodyListensToThrows()
        {
            // Assert.Throws needs the exact type Exception, so a derived exception type would fail
            // this test.
            var ex = Assert.Throws<Exception>(() => RestBus.send(new NobodyListens()));
            Assert.Contains("There are no subscribers", ex.Message);
        }
    }
}
