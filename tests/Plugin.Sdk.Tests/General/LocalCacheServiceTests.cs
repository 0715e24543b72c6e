/*
 * Exercises ILocalCacheService resolved through assembly scanning: values are stored by key and
 * optional id in a database file under the terminal's config directory, and can be removed one at
 * a time, by age, or all at once.
 */
using System;
using System.IO;
using System.Threading;
using Autofac;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Interfaces;
using Xunit;

namespace Plugin.Sdk.Tests.General
{
    public class LocalCacheServiceTests
    {
        public class Guest
        {
            public string Name { get; set; }
        }

        [Fact]
        public void LocalCache_InsertGetRemoveClear_PerKeyAndId()
        {
            var terminalInfo = GeneralFixtures.TerminalInfo();
            using var container = GeneralFixtures.Builder(terminalInfo).RegisterServices(typeof(LocalCacheServiceTests).Assembly).Build();
            var cache = container.Resolve<ILocalCacheService>();
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();

            cache.Insert("guest", new Guest { Name = "Anna" }, first);
            cache.Insert("guest", new Guest { Name = "Boris" }, second);
            cache.Insert("table", "7");

            Assert.True(File.Exists(Path.Combine(terminalInfo.ConfigsDirectoryPath, "LocalCacheData", "LocalCacheData.db")));
            Assert.Equal("Anna", cache.Get<Guest>("guest", first).Name);
            Assert.Equal("Boris", cache.Get<Guest>("guest", second).Name);
            // The id is part of the entry's identity, so reading the key without an id finds
            // nothing even though two entries are stored under that key.
            Assert.Null(cache.Get<Guest>("guest"));
            Assert.Equal("7", cache.Get<string>("table"));

            cache.Remove("guest", first);
            Assert.Null(cache.Get<Guest>("guest", first));
            Assert.NotNull(cache.Get<Guest>("guest", second));

            cache.ClearOldData(TimeSpan.FromHours(1));
            Assert.Equal("7", cache.Get<string>("table"));
            // The pause makes the entry older than the 1 ms cutoff; the one-hour cutoff just
            // before must keep that same entry.
            Thread.Sleep(20);
            cache.ClearOldData(TimeSpan.FromMilliseconds(1));
            Assert.Null(cache.Get<string>("table"));

            cache.Insert("table", "8");
            cache.Clear();
            Assert.Null(cache.Get<string>("table"));
        }
    }
}
