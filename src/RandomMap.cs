/*
 * Holds XML-serialized settings for randomly generated levels: gold, health and wave-count bounds,
 * creep pools split into minor, major and included lists, abilities, and difficulty bonuses. It
 * also provides per-creep-type count lookups and RandomRangeSL, which draws step-snapped random
 * numbers or makes weighted picks from a list of entities.
 */
using System;
using UnityEngine;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.level;
using com.fenbenix.td.utils;
using System.Xml.Serialization;

/// <summary>
/// Read from the XML attributes eachWave and add.
/// </summary>
public class DifficultyCoefBonus
{
    [XmlAttribute("eachWave")]
    public int eachWave;
    [XmlAttribute("add")]
    public float addCoef;
}

[Serializable]
public class RandomSL : LevelSL
{
    public float ability_chance;

    public float included_wave_chance;

    public int start_gold_min;
    public int start_gold_max;
    public int start_health_min;
    public int start_health_max;
    
    public int waves_count_min;

    public int waves_count_max;

    public int  creeps_minor_count;

    public int  creeps_major_count;

    public float progress_coef = 1.0f;

    public float incHpCoef;

    public float dpsToHpsCoef = 1.25f;

    /// <summary>
    /// XmlArray and XmlArrayItem map each array to a wrapper element and its item element names;
    /// unattributed fields serialize as elements named after the field.
    /// </summary>
    [XmlArray("difficultyCoefBonuses"), XmlArrayItem(typeof(DifficultyCoefBonus), ElementName = "bonus")]
    public DifficultyCoefBonus[] difficultyCoefBonuses;

    [XmlArray("random_maps"), XmlArrayItem(typeof(string), ElementName = "map")]
    public string[] randomMaps;

    [XmlArray("creeps_minor"), XmlArrayItem(typeof(RandomCreepSL), ElementName = "creep")]
    public RandomCreepSL[] creeps_minor;

    [XmlArray("creeps_major"), XmlArrayItem(typeof(RandomCreepSL), ElementName = "creep")]
    public RandomCreepSL[] creeps_major;

    [XmlArray("creeps_included"), XmlArrayItem(typeof(RandomCreepSL), ElementName = "creep")]
    public RandomCreepSL[] creeps_included;

    [XmlArray("abilities"), XmlArrayItem("ability")]
    public AbilitySL[] abilities;

    /// <summary>
    /// Searches creeps_minor before creeps_major and returns the first entry whose type matches, or
    /// null if there is none. Both arrays must be non-null.
    /// </summary>
    public RandomCreepSL GetRandomCreepSL(string type)
    {
        for (int i = 0; i < creeps_minor.Length; i++)
        {
            if (creeps_minor[i].type == type)
                return creeps_minor[i];
        }
        for (int i = 0; i < creeps_major.Length; i++)
        {
            if (creeps_major[i].type == type)
                return creeps_major[i];
        }
        return null;
    }

    /// <summary>
    /// Uses the same minor-then-major search. An unlisted type gets 4, which is not the same as
    /// RandomCreepSL's own default of 2.
    /// </summary>
    public int GetCountIncrement(string type)
    {
        for (int i = 0; i < creeps_minor.Length; i++)
        {
            if (creeps_minor[i].type == type)
                return creeps_minor[i].count_increment;
        }
        for (int i = 0; i < creeps_major.Length; i++)
        {
            if (creeps_major[i].type == type)
                return creeps_major[i].count_increment;
        }
        return 4;
    }

    /// <summary>
    /// An unlisted type gets 2 here, while a listed entry without an explicit value defaults to 4.
    /// </summary>
    public int GetCountStart(string type)
    {
        for (int i = 0; i < creeps_minor.Length; i++)
        {
            if (creeps_minor[i].type == type)
                return creeps_minor[i].count_start;
        }
        for (int i = 0; i < creeps_major.Length; i++)
        {
            if (creeps_major[i].type == type)
                return creeps_major[i].count_start;
        }
        return 2;
    }

    /// <summary>
    /// An unlisted type gets 2 here, while a listed entry without an explicit value defaults to 20.
    /// </summary>
    public int GetCountMax(string type)
    {
        for (int i = 0; i < creeps_minor.Length; i++)
        {
            if (creeps_minor[i].type == type)
                return creeps_minor[i].count_max;
        }
        for (int i = 0; i < creeps_major.Length; i++)
        {
            if (creeps_major[i].type == type)
                return creeps_major[i].count_max;
        }
        return 2;
    }
}
    [Serializable]
    public class RandomCreepSL
    {
        public string type;
        public int count_start = 4;
        public int count_increment = 2;
        public int count_max = 20;
    }

    [Serializable]
    public class RandomRangeSL
    {
        [XmlAttribute("name")]
        public string name;

        [XmlAttribute("from")]
        public float from;

        [XmlAttribute("to")]
        public float to;

        [XmlAttribute("step")]
        public float step;

        [XmlAttribute("drop")]
        public float drop;

        [XmlArray("selection"), XmlArrayItem("entity")]
        public RandomEntitySL[] selection;

        /// <summary>
        /// Draws an integer, then snaps it up to the first grid value from + k*step that is at
        /// least the draw and at most to. With from 10, to 50 and step 15, the grid is 10, 25 and
        /// 40: a draw of 30 returns 40, and a draw of 45 has no grid value above it, so it returns
        /// 45 unchanged.
        /// </summary>
        public int GetIntRandomValue()
        {
            int result = SystemRandom.Range((int)from, (int)to + 1);
            if (step != 0)
            {
                for (int x = (int)from; x < (int)to + 1; x += (int)step)
                {
                    if (x >= result)
                    {
                        return x;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Works like GetIntRandomValue but with floats: the grid starts at from and stays strictly
        /// below to, and a draw above the last grid value is returned as is.
        /// </summary>
        public float GetFloatRandomValue()
        {
            float result = SystemRandom.Range(from, to);
            if (step != 0)
            {
                for (float x = from; x < to; x += step)
                {
                    if (x >= result)
                    {
                        return x;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Makes a weighted pick in which each entity's chance is its share of the total. With
        /// chances 1 and 3, the total is 4, and a roll of 2.5 passes the first entry (sum 1) and
        /// stops on the second (sum 4). The final return covers a roll that the summed chances do
        /// not reach. The log line prints the roll, not the entity's chance.
        /// </summary>
        public RandomEntitySL GetRandomEntity()
        {
            if ( selection == null || selection.Length == 0 )
                return null;

            float rndDrop = 0;
            foreach (RandomEntitySL rndSL in selection)
                rndDrop += rndSL.chance;

            float tempDrop = SystemRandom.Range(0f, rndDrop);
            float sumDrop = 0;

            for (int i = 0; i < selection.Length; i++)
            {
                sumDrop += selection[i].chance;
                if (sumDrop >= tempDrop)
                {
                    com.fenbenix.td.utils.Logger.LogInfo("Drop " + selection[i].name + " with chance " + tempDrop);
                    return selection[i];
                }
            }
            return selection[selection.Length - 1];
        }
    }
