/*
 * Plain save data: currencies, per-stage data, stats and times.
 */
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
