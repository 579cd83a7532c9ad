// What a save holds about a game besides its tabs (the game's own code): currencies, stages, stats and times.
using System;

public struct GameMeta
{
    public double Biomass;
    public double Coins;
    public StageMeta[] StageMetas;
    public GameStats GameStats;
    public DateTime LastUpdateTime;
    public TimeSpan PlayTime;
}
