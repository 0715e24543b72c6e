/*
 * Checks the SDK extension helpers as pure functions: lenient parsing of numbers, dates and
 * percents, AES decryption of IV-prefixed Base64 text, XML/JSON/byte round trips, and the
 * SdkAppCache wrapper over a LazyCache CachingService. Each test builds its own inputs.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using LazyCache;
using Microsoft.Extensions.Caching.Memory;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Xunit;
using static Plugin.Sdk.Tests.TestHelpers;

namespace Plugin.Sdk.Tests.General
{
    public class ExtensionsTests
    {
        [Fact]
        public void NumbersDatesAndPercents_AreParsedLeniently()
        {
            var invariant = CultureInfo.InvariantCulture;
            // Spaces between digit groups and around the number are ignored, so the input becomes
            // 1234567; text with no number gives 0 instead of throwing.
            Assert.Equal(1234567L, " 1 234 567 ".ToLong(invariant));
            Assert.Equal(0L, "abc".ToLong(invariant));
            // Either decimal separator is accepted whatever the culture: a comma under the
            // invariant culture and a dot under ru-RU, whose own separator is a comma, both give
            // 12.5.
            Assert.Equal(12.5m, "12,5".ToDecimal(invariant));
            Assert.Equal(12.5m, "12.5".ToDecimal(new CultureInfo("ru-RU")));
            Assert.Equal(0m, ((object)null).ToDecimal(invariant));

            // Trailing punctuation after the date is tolerated, and an earlier year or unreadable
            // text both come back as the same floor value instead of an exception.
            Assert.Equal(new DateTime(2020, 12, 31), "31.12.2020;".ToDateTime());
            Assert.Equal(new DateTime(1990, 1, 1), "01.01.1980".ToDateTime());
            Assert.Equal(new DateTime(1990, 1, 1), "not a date".ToDateTime());

            // 200 plus 10% is 220 and minus 10% is 180; a non-numeric base gives 0.
            Assert.Equal(220m, 200.AddPercent(10));
            Assert.Equal(180m, 200.RemovePercent(10));
            Assert.Equal(0m, "x".GetPercent(5));
        }

        [Fact]
        public void Decrypt_ReadsIvPrefixedAesText()
        {
            var key = Guid.NewGuid();
            using var aes = Aes.Create();
            aes.GenerateIV();
            // The key is the Guid as 32 uppercase hex digits, whose UTF-8 bytes form a 32-byte
            // AES-256 key; the expected input is the 16-byte IV followed by the ciphertext, all
            // Base64-encoded.
            using var encryptor = aes.CreateEncryptor(Encoding.UTF8.GetBytes(key.ToString("N").ToUpper()), aes.IV);
            var plain = Encoding.UTF8.GetBytes("secret token");
            var cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            var combined = new byte[aes.IV.Length + cipher.Length];
            aes.IV.CopyTo(combined, 0);
            cipher.CopyTo(combined, aes.IV.Length);

            Assert.Equal("secret token", Convert.ToBase64String(combined).Decrypt(key));
            // A different Guid gives a different key, so decryption is expected to fail with
            // CryptographicException or a subtype of it.
            Assert.ThrowsAny<CryptographicException>(() => Convert.ToBase64String(combined).Decrypt(Guid.NewGuid()));
        }

        [Fact]
        public void XmlJsonAndBytes_RoundTrip()
        {
            var settings = new General.ScreenSettings { Title = "T", Columns = 4 };

            Assert.Equal(4, settings.ToXml().GetObjectFromXml<General.ScreenSettings>().Columns);
            Assert.Equal("T", settings.ToJson().GetObjectFromJson<General.ScreenSettings>().Title);
            Assert.Equal(4, settings.ToBytes().FromBytes<General.ScreenSettings>().Columns);
            Assert.Null(((General.ScreenSettings)null).ToBytes());
            Assert.Null(new byte[0].FromBytes<General.ScreenSettings>());
            Assert.Equal(string.Empty, ((object)null).ToJson());
        }

        [Fact]
        public void SdkAppCache_AddsOnce_AndRemoves()
        {
            var cache = new SdkAppCache(new CachingService(), Logger);
            var calls = 0;

            // The factory runs only on a miss: the second GetOrAdd returns the cached 1 without
            // incrementing, and after Remove the factory runs again and yields 2.
            Assert.Equal(1, cache.GetOrAdd("key", _ => ++calls));
            Assert.Equal(1, cache.GetOrAdd("key", _ => ++calls));
            cache.Remove("key");
            Assert.Equal(2, cache.GetOrAdd("key", _ => ++calls));

            cache.Add("number", 5, new MemoryCacheEntryOptions());
            Assert.True(cache.TryGetValue("number", out int value));
            Assert.Equal(5, value);
            Assert.False(cache.TryGetValue("missing", out value));
        }
    }
}
