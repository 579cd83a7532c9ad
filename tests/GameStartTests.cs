/*
 * Plays a fresh game: slot 4 holds a box after 20 s, a tap leaves a laser there and biomass above
 * 1000, and a restart on the same data folder loads both back.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace TurretFusion.Tests
{
    public class GameStartTests
    {
        [Fact]
        public void TappedPodGivesATowerWhoseKillsRaiseBiomassAndTheSaveLoads()
        {
            GameRun.StartNew();
            GameRun.Do("wait 20");
            var stage = GameRun.Game.Stages[0];
            Assert.IsType<TowerBox>(stage.TowerSlots[4].Tower);
            Assert.Equal(1000, GameRun.Game.BioMass);

            GameRun.Do("click Game/Earth/World/Slot4");
            GameRun.Do("wait 10");

            Assert.IsType<TowerLaser>(stage.TowerSlots[4].Tower);
            var biomass = GameRun.Game.BioMass;
            Assert.True(biomass > 1000);

            GameRun.Restart();
            Assert.IsType<TowerLaser>(GameRun.Game.Stages[0].TowerSlots[4].Tower);
            // Precision 0 rounds both values to whole numbers before they are compared.
            Assert.Equal(biomass, GameRun.Game.BioMass, 0);
        }
    }
}
