/*
 * Describes one kind of tower: its prefab, show-off display settings, costs, purchase and merge
 * counters, and a chance-weighted list of the grunts it produces. Create spawns a Tower from the
 * prefab into a Stage, and EstimateAverageIncome turns the grunt list into an expected rate.
 */
using System;
using UnityEngine;

public class TowerType : MonoBehaviour {
    public Tower TowerPrefab;
    public Transform ShowOffExtrasPrefab;
    public float ShowOffScale=1f;
    public Vector3 ShowOffOffset = Vector3.zero;
    public float ShowOffRot = -15f;
    public string Name { get { return name; } }
    public int BuyCountBio;
    public int BuyCountCoin;
    public int MergeCount;
    public GoldenStates GoldenState;
    public string FileId;
    public Sprite Thumbnail;
    public long CostBio;
    public int CostCoin;
    public float Interval=2f;
    public GruntTarget[] GruntTypes;
    public MaterialSet[] sheenMaterials;

    public enum GoldenStates: byte {
        None,
        Unlocked,
        Enabled
    }

    public Tower Create(Stage stage, bool enable=true) {
        Tower c = UnityExt.Instantiate(TowerPrefab, stage != null ? stage.World : null, false, false);
        c.Type = this;
        if (stage != null) {
            stage.AddItem(c);
        }
        if (enable) {
            c.gameObject.SetActive(true);
        }
        return c;
    }

    /// <summary>
    /// Divides the chance-weighted mean of grunt Income by Interval: incomes 10 and 40 with chances
    /// 3 and 1 give 70 / 4 = 17.5, and over an Interval of 2 that is 8.75. A zero Interval or a
    /// zero chance total returns 0.
    /// </summary>
    public float EstimateAverageIncome() {
        if (Interval == 0) {
            return 0;
        }
        float accum = 0;
        float chancesSum = 0;
        for (int i = 0; i < GruntTypes.Length; i++) {
            GruntTarget grTarg = GruntTypes[i];
            accum += grTarg.Grunt.Income * grTarg.Chance;
            chancesSum += grTarg.Chance;
        }
        if(chancesSum==0) {
            return 0;
        }
        accum /= chancesSum;
        return accum / Interval;
    }

    [Serializable]
    public class GruntTarget {
        public GruntType Grunt;
        public float Chance=1f;
    }

    public struct MaterialSet {
        public Material Normal;
        public Material Boosted;
        public Material Golden;

        public bool Match(Material mat) {
            return mat == Normal || mat == Boosted || mat == Golden;
        }
    }

    /// <summary>
    /// Only the three counters pass through the serializer, and each is replaced by the value it
    /// returns.
    /// </summary>
    public void Serialize(Serializer serializer) {
        BuyCountBio = serializer.SerializeInline(BuyCountBio);
        BuyCountCoin = serializer.SerializeInline(BuyCountCoin);
        MergeCount = serializer.SerializeInline(MergeCount);
    }
}
