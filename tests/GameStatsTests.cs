/*
 * Checks GameStats alone, with no running game: merges raise its counters and levels, and
 * Serialize writes all its fields and reads them back. The same Serialize call serves both a
 * SerialWriter and a SerialReader, so the tests frame its bytes between markers to show that a
 * read takes exactly the bytes a write gave.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace TurretFusion.Tests
{
    public class GameStatsTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts on a reset engine before
        /// it creates GameObjects.
        /// </summary>
        public GameStatsTests()
        {
            Engine.Reset();
        }

        /// <summary>
        /// A tower type is a component, so it needs a GameObject to live on.
        /// </summary>
        static TowerType CreateTowerType(string name)
        {
            return new GameObject(name).AddComponent<TowerType>();
        }

        [Fact]
        public void MergeRaisesTheLevelsAndTheTypesMergeCount()
        {
            var stats = new GameStats();
            var type = CreateTowerType("Laser 4");

            stats.NotifyMerge(type, 3);

            Assert.Equal(1, stats.TotalMerges);
            Assert.Equal(3, stats.GameTowerLevel);
            Assert.Equal(3, stats.MaxTowerLevel);
            Assert.Equal(1, type.MergeCount);

            // a lower merge counts, but lowers no level
            stats.NotifyMerge(type, 1);
            // the game passes no type when it has none
            stats.NotifyMerge(null, 5);

            // Three merges are counted, and the levels follow the highest, 5; CumulativeTowerLevel
            // is 5 as well, not the sum 9, and the null merge leaves type.MergeCount at 2.
            Assert.Equal(3, stats.TotalMerges);
            Assert.Equal(5, stats.GameTowerLevel);
            Assert.Equal(5, stats.MaxTowerLevel);
            Assert.Equal(5, stats.CumulativeTowerLevel);
            Assert.Equal(2, type.MergeCount);
        }

        /// <summary>
        /// Sets every field to a value unlike its default, so a field that Serialize skipped would
        /// fail the read-back. NotifyRestart between the merges of 9 and 4 gives MaxTowerLevel 9,
        /// GameTowerLevel 4 and RestartCount 1 once read.
        /// </summary>
        static GameStats CreatePlayedStats()
        {
            var stats = new GameStats();
            var type = CreateTowerType("Laser 2");
            // Eight hours in seconds, 28800.
            stats.MaxCollectionTime = 8 * 60 * 60;
            stats.DailyCoins = 5;
            stats.EnableDragOpenGesture = true;
            stats.ComboTower = 2;
            stats.NotifyMerge(type, 9);
            stats.NotifyPodOpened();
            stats.NotifyGiftOpened();
            stats.NotifyTowerPurchase(type, "bio");
            stats.NotifyTowerPurchase(type, "coin");
            stats.NotifyUpgradePurchase(null, "coin");
            stats.NotifyUpgradePurchase(null, "$");
            // Thirteen digits and a quarter: a float would lose the .25, so the exact match on
            // reading shows no precision is lost on the way.
            stats.TotalBiomass = 1234567890123.25;
            stats.TotalCoins = 77.5;
            // A fixed time rather than the clock, so the written and read values can be compared
            // exactly.
            stats.RoundStartTime = new DateTime(2024, 5, 1, 12, 0, 0) - TimeSpan.FromHours(2);
            stats.NotifyRestart();
            stats.NotifyMerge(type, 4);
            return stats;
        }

        static byte[] WriteBetweenMarkers(GameStats stats)
        {
            using (var stream = new MemoryStream())
            {
                // Marker 41 goes before the stats, and 42 plus a string after them; reading these
                // back in place proves Serialize consumed exactly its own bytes.
                var writer = new SerialWriter(stream);
                writer.SerializeInline(41);
                GameStats.Serialize(writer, stats);
                writer.SerializeInline(42);
                writer.SerializeInline("after the stats");
                return stream.ToArray();
            }
        }

        [Fact]
        public void StatsReadBackAsWritten()
        {
            var written = CreatePlayedStats();
            var data = WriteBetweenMarkers(written);

            var read = new GameStats();
            var reader = new SerialReader(new MemoryStream(data));
            // On a reader SerializeInline returns the value read; its argument here sets the type,
            // an int.
            Assert.Equal(41, reader.SerializeInline(0));
            GameStats.Serialize(reader, read);

            Assert.Equal(written.MaxCollectionTime, read.MaxCollectionTime);
            Assert.Equal(written.DailyCoins, read.DailyCoins);
            Assert.Equal(written.EnableDragOpenGesture, read.EnableDragOpenGesture);
            Assert.Equal(written.ComboTower, read.ComboTower);
            Assert.Equal(written.TotalPodsOpened, read.TotalPodsOpened);
            Assert.Equal(written.TotalGiftsOpened, read.TotalGiftsOpened);
            Assert.Equal(written.TotalMerges, read.TotalMerges);
            Assert.Equal(written.BiomassTowerCount, read.BiomassTowerCount);
            Assert.Equal(written.CoinTowerCount, read.CoinTowerCount);
            Assert.Equal(written.CoinUpgradeCount, read.CoinUpgradeCount);
            Assert.Equal(written.IAPUpgradeCount, read.IAPUpgradeCount);
            Assert.Equal(1234567890123.25, read.TotalBiomass);
            Assert.Equal(77.5, read.TotalCoins);
            Assert.Equal(9, read.MaxTowerLevel);
            Assert.Equal(4, read.GameTowerLevel);
            Assert.Equal(written.CumulativeTowerLevel, read.CumulativeTowerLevel);
            Assert.Equal(1, read.RestartCount);
            Assert.Equal(written.FastestRoundRestart, read.FastestRoundRestart);
            Assert.Equal(written.RoundStartTime, read.RoundStartTime);

            Assert.Equal(42, reader.SerializeInline(0));
            Assert.Equal("after the stats", reader.SerializeInline(string.Empty));
        }

        [Fact]
        public void ReaderWithoutStatsSkipsPastThem()
        {
            var data = WriteBetweenMarkers(CreatePlayedStats());

            var reader = new SerialReader(new MemoryStream(data));
            Assert.Equal(41, reader.SerializeInline(0));
            // With null stats the reader still has to pass over every byte of the stats, or marker
            // 42 would not come next.
            GameStats.Serialize(reader, null);

            Assert.Equal(42, reader.SerializeInline(0));
            Assert.Equal("after the stats", reader.SerializeInline(string.Empty));
        }
    }
}
