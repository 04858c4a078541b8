/*
 * Builds and maintains a profile's random grind levels and generates their wave lists.
 * UpdateGrinds and TryGenerateGrinds keep the profile's mode-keyed grind dictionary filled.
 * GenerateGrindLevelSL turns a random level template into a concrete LevelSL: it rolls starting
 * gold and health, picks a map the other grinds are not using, chooses a description pattern,
 * rewrites map tiles and generates waves. Wave generation rolls a pool of creep names, then builds
 * the waves one by one, each sized so its hit points per second track the gold the player could
 * have by then. GenerateWavesSL runs the same wave algorithm from a WavesGenerationSetting. The
 * static _prevRolledCreep is shared by consecutive wave rolls and reset at the start of each
 * generation run, so two runs interleaving would share it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.level;
using com.fenbenix.td.map;
using com.fenbenix.td.model;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.xml;

namespace com.fenbenix.td.logic {

    public static class GrindsHelper
    {
        /// <summary>
        /// Number of slot indices given to grind levels as LevelSL.index, numbered 1 to
        /// INDEX_COUNT. TryGenerateGrinds rotates through them, and GenerateGrindLevelSL(grind,
        /// profile) picks one that no other grind holds.
        /// </summary>
        public const int INDEX_COUNT = 4;

        #region Waves generation

        /// <summary>
        /// Creep and ability of the most recently generated wave. It is reset to empty at the start
        /// of each wave generation run. The wave roll methods use it to drop one candidate that
        /// would repeat the previous wave, so it carries state between consecutive wave rolls of
        /// the same run.
        /// </summary>
        private static RollEntity _prevRolledCreep;

        /// <summary>
        /// Repairs the profile's grind dictionary. When it is empty, grinds are built from the
        /// end-story level. Otherwise every grind with no LevelSL, or a survival grind whose
        /// LevelSL has no stages, is regenerated, or removed when its random level template no
        /// longer exists. The changed parts are gathered as ProfileParts flags and saved together
        /// only when save is true.
        /// </summary>
        public static void UpdateGrinds(Profile profile, bool save) {
            var grinds = profile.Grinds;
            // A null dictionary is logged and left alone; nothing is generated or saved.
            if (grinds == null) {
                Debug.LogError("WTF??? Why grinds == null???");
                return;
            }
            var invalidate = ProfileParts.None;
            // An empty dictionary is filled from the level returned by GetEndStoryLevel(true), but
            // only when that level reports satellites. TryGenerateGrinds then decides whether
            // anything changed, and a satellites count above one builds nothing there. A true
            // result marks the whole Grinds part as changed.
            if (grinds.Count == 0) {
                var tutorialLevel = profile.GetEndStoryLevel(true);
                if (tutorialLevel != null && tutorialLevel.LevelSL.satellites > 0 && TryGenerateGrinds(tutorialLevel, profile, true)) {
                    invalidate = ProfileParts.Grinds;
                }
            } else {
                // Iterates over a copy of the values because the loop may remove entries from
                // grinds, which would break enumeration of the live dictionary.
                foreach (var grind in grinds.Values.ToArray())
                {
                    // && binds tighter than ||, so this reads: LevelSL missing, or survival mode
                    // with a LevelSL that lacks stages.
                    if (grind.LevelSL == null || grind.Mode == GameModes.RandomSurvival && grind.LevelSL.stages == null)
                    {
                        // Each of these four modes marks its own LevelSL part as dirty. Any other
                        // mode adds no flag here but is still regenerated or removed below.
                        switch (grind.Mode)
                        {
                            case GameModes.RandomEasy:
                                invalidate |= ProfileParts.GrindLevelSLEasy;
                                break;
                            case GameModes.RandomMedium:
                                invalidate |= ProfileParts.GrindLevelSLMedium;
                                break;
                            case GameModes.RandomHard:
                                invalidate |= ProfileParts.GrindLevelSLHard;
                                break;
                            case GameModes.RandomSurvival:
                                invalidate |= ProfileParts.GrindLevelSLSurvival;
                                break;
                        }
                        // update
                        if (ResourceManager.Instance.Randoms.GetLevel(grind.LevelKey, grind.Mode) != null) {
                            // The template still exists, so a fresh LevelSL is rolled in place,
                            // avoiding the maps and slots held by the other grinds.
                            GenerateGrindLevelSL(grind, profile);
                        } else {
                            // Without a template the grind cannot be rebuilt, so it is dropped,
                            // and statistics are marked dirty as well as the mode's LevelSL part.
                            grinds.Remove(grind.Mode);
                            invalidate |= ProfileParts.GrindStatistics;
                        }
                    }
                }
            }
            // Nothing is written when no flag was set, so a call on an already consistent profile
            // has no storage side effect.
            if (save && invalidate != ProfileParts.None) {
                ProfileStorage.Instance.SaveProfile(profile, invalidate);
            }
        }

        /// <summary>
        /// Replaces the grind for one random mode. Any existing statistic found for the level and
        /// mode is removed first. A new one with status New is added only when a random level
        /// template exists, so a missing template leaves the mode with no grind. Non-random modes
        /// are ignored. With generateLevelSL false the LevelSL stays null, and a later UpdateGrinds
        /// pass builds it.
        /// </summary>
        public static void GenerateGrind(string levelKey, GameModes mode, Profile profile, bool generateLevelSL = false) {
            if (!mode.IsRandom()) {
                return;
            }
            var grind = profile.GetLevelStatistic(levelKey, mode);
            if (grind != null) {
                // The removal uses the found grind's own mode as the key, clearing that slot
                // before the Add below.
                profile.Grinds.Remove(grind.Mode);
            }
            if (ResourceManager.Instance.Randoms.GetLevel(levelKey, mode) != null) {
                grind = new LevelStatistic() {
                    LevelKey = levelKey,
                    Mode = mode,
                    Status = LevelStatisticStates.New
                };
                // Generating here sees the other grinds already in the profile, so the new level
                // avoids their maps and slots; the new grind itself is not yet in the dictionary.
                if (generateLevelSL) {
                    GenerateGrindLevelSL(grind, profile);
                } else {
                    grind.LevelSL = null;
                }
                profile.Grinds.Add(grind.Mode, grind);

            }
        }

        /// <summary>
        /// Rebuilds the whole grind set from a level statistic. Only when its LevelSL has exactly
        /// one satellite are the Easy, Medium and Survival grinds recreated, each only if its
        /// template exists; Hard is never created here. Otherwise any existing grinds are cleared.
        /// The return value tells the caller whether the dictionary changed: true after a rebuild
        /// or a clearing, false when it was already empty and nothing was built.
        /// </summary>
        public static bool TryGenerateGrinds(LevelStatistic ls, Profile profile, bool generateLevelSL) {
            var grinds = profile.Grinds;
            if (ls.LevelSL.satellites == 1) {
                // Random starting slot. Each later grind takes the next slot, wrapping from
                // INDEX_COUNT back to 1, so the grinds get distinct slots. For example, a start of
                // 3 gives Easy 3, Medium 4, Survival 1.
                var index = SystemRandom.Range(0, GrindsHelper.INDEX_COUNT) + 1;
                // Map keys already given out in this rebuild. Each generated grind adds its map,
                // so the next one draws from the maps that remain.
                var ignoreMaps = new List<string>();
                // Old grinds are discarded before any new one is added, so the Adds below cannot
                // meet an existing key.
                grinds.Clear();
                // Easy
                if (ResourceManager.Instance.Randoms.GetLevel(ls.LevelKey, GameModes.RandomEasy) != null)
                {
                    var gameMap = new LevelStatistic {
                        LevelKey = ls.LevelKey,
                        Mode = GameModes.RandomEasy,
                        Status = LevelStatisticStates.New
                    };
                    // The Easy grind takes the starting slot itself; the later modes advance the
                    // slot before they use it.
                    if (generateLevelSL) {
                        gameMap.LevelSL = GenerateGrindLevelSL(ls.LevelKey, GameModes.RandomEasy, ignoreMaps);
                        gameMap.LevelSL.index = index;
                        // The map is looked up by the scene name stored on the new LevelSL to
                        // recover its key for the ignore list.
                        ignoreMaps.Add(ResourceManager.Instance.RandomLevels.GetMapWithScene(gameMap.LevelSL.sceneName).key);
                    } else {
                        gameMap.LevelSL = null;
                    }
                    grinds.Add(GameModes.RandomEasy, gameMap);
                }
                // Medium
                if (ResourceManager.Instance.Randoms.GetLevel(ls.LevelKey, GameModes.RandomMedium) != null)
                {
                    var gameMap = new LevelStatistic {
                        LevelKey = ls.LevelKey,
                        Mode = GameModes.RandomMedium,
                        Status = LevelStatisticStates.New
                    };
                    if (generateLevelSL) {
                        // Advance and wrap the slot: with INDEX_COUNT 4, slot 4 becomes 1. The
                        // slot advances even if Easy was skipped.
                        index = index + 1;
                        if (index > GrindsHelper.INDEX_COUNT) {
                            index = 1;
                        }
                        gameMap.LevelSL = GenerateGrindLevelSL(ls.LevelKey, GameModes.RandomMedium, ignoreMaps);
                        gameMap.LevelSL.index = index;
                        ignoreMaps.Add(ResourceManager.Instance.RandomLevels.GetMapWithScene(gameMap.LevelSL.sceneName).key);
                    } else {
                        gameMap.LevelSL = null;
                    }
                    grinds.Add(GameModes.RandomMedium, gameMap);
                }
                // Survival
                if (ResourceManager.Instance.Randoms.GetLevel(ls.LevelKey, GameModes.RandomSurvival) != null)
                {
                    var gameMap = new LevelStatistic {
                        LevelKey = ls.LevelKey,
                        Mode = GameModes.RandomSurvival,
                        Status = LevelStatisticStates.New
                    };
                    if (generateLevelSL) {
                        index = index + 1;
                        if (index > GrindsHelper.INDEX_COUNT) {
                            index = 1;
                        }
                        gameMap.LevelSL = GenerateGrindLevelSL(ls.LevelKey, GameModes.RandomSurvival, ignoreMaps);
                        gameMap.LevelSL.index = index;
                        ignoreMaps.Add(ResourceManager.Instance.RandomLevels.GetMapWithScene(gameMap.LevelSL.sceneName).key);
                    } else {
                        gameMap.LevelSL = null;
                    }
                    grinds.Add(GameModes.RandomSurvival, gameMap);
                }
                // Returns true even when no template existed and the dictionary ended up empty,
                // because the old grinds were cleared.
                return true;
            }
            // A satellites count other than one means no grinds should exist, and clearing them
            // counts as a change.
            if (grinds.Count > 0) {
                grinds.Clear();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rolls a LevelSL for one grind while keeping it apart from the other grinds in the
        /// profile. Slots and map keys held by any grind with a LevelSL are excluded, including
        /// this grind's own if it is in the dictionary with a LevelSL. The slot is then drawn at
        /// random from those left.
        /// </summary>
        public static void GenerateGrindLevelSL(LevelStatistic grind, Profile profile) {
            var ignoreMaps = new List<string>();
            // Candidate slots 1 to INDEX_COUNT. List.Remove below takes away a held slot once and
            // ignores a slot that is not present.
            var freeIndices = new List<int>(GrindsHelper.INDEX_COUNT);
            for (int i = 1; i <= GrindsHelper.INDEX_COUNT; i++) {
                freeIndices.Add(i);
            }
            foreach (var grind1 in profile.Grinds.Values) {
                if (grind1.LevelSL == null) {
                    continue;
                }
                freeIndices.Remove(grind1.LevelSL.index);
                // A scene name with no matching random map contributes no key, so that map can be
                // drawn again.
                var rmap = ResourceManager.Instance.RandomLevels.GetMapWithScene(grind1.LevelSL.sceneName);
                if (rmap != null) {
                    ignoreMaps.Add(rmap.key);
                }
            }
            grind.LevelSL = GenerateGrindLevelSL(grind.LevelKey, grind.Mode, ignoreMaps);
            // Overwrites the default slot of 1 that the template-based overload sets.
            grind.LevelSL.index = freeIndices[SystemRandom.Range(0, freeIndices.Count)];
        }

        /// <summary>
        /// Turns the random level template for a level key and mode into a concrete LevelSL.
        /// Template fields are copied, starting gold and health are rolled inside the template's
        /// min and max, and a map is drawn from the template's maps minus ignoreMaps. Returns null
        /// when the drawn map key has no random map definition. Order matters: gold and health must
        /// be set before the grind map, whose modifier scales them, and before the waves, which
        /// start from that gold.
        /// </summary>
        public static LevelSL GenerateGrindLevelSL(string levelName, GameModes mode, List<string> ignoreMaps) {
            var randomLevel = ResourceManager.Instance.Randoms.GetLevel(levelName, mode);
            List<string> availableMaps;
            // With nothing to ignore, the template list is copied whole; otherwise maps named in
            // ignoreMaps are filtered out, keeping template order.
            if (ignoreMaps == null || ignoreMaps.Count == 0) {
                availableMaps = randomLevel.randomMaps.ToList();
            } else {
                availableMaps = new List<string>();
                foreach (var randomMap in randomLevel.randomMaps) {
                    if (!ignoreMaps.Contains(randomMap)) {
                        availableMaps.Add(randomMap);
                    }
                }
            }
            var result = new LevelSL();
            result.key = randomLevel.key;
            result.mode = randomLevel.mode;
            result.reward = randomLevel.reward;
            result.name = randomLevel.name;
            result.description = randomLevel.description;
            result.featuredAchieves = randomLevel.featuredAchieves;
            result.gold = SystemRandom.Range(randomLevel.start_gold_min, randomLevel.start_gold_max);
            result.health = SystemRandom.Range(randomLevel.start_health_min, randomLevel.start_health_max);
            result.stages = randomLevel.stages;
            // Default slot, overwritten by both callers that assign slots.
            result.index = 1;
            result.difficultyCoef = randomLevel.difficultyCoef;

            // One map is drawn at random from what is left after filtering.
            var map = availableMaps[SystemRandom.Range(0, availableMaps.Count)];
            var randomMapSL = ResourceManager.Instance.RandomLevels.GetMapWithKey(map);
            if (randomMapSL == null) {
                Logger.LogWarning("No random map with key: " + map);
                return null;
            }
            result.mapFile = randomMapSL.mapFile;
            result.sceneName = randomMapSL.sceneName;
            // Replaces the copied name and description with pattern keys, so the template's own
            // name and description set above do not survive.
            GenerateDescriptionPattern(result, randomMapSL, mode);
            result.grindMap = GenerateGrindMapSL(randomMapSL, result);
            result.waves = GenerateGrindWavesSL(randomLevel, randomMapSL, result);
            // Runs last because it rescales the hpCoef of the waves just generated, using the
            // difficultyCoef copied above.
            UpdateWavesHpCoef(randomLevel, result);
            return result;
        }

        /// <summary>
        /// Applies the template's difficulty bonuses across the waves. hpCoeff starts at the
        /// level's difficultyCoef. At wave k (counting from 0), every bonus whose eachWave divides
        /// k adds its addCoef, and the additions accumulate. Each wave's hpCoef is multiplied by
        /// hpCoeff / difficultyCoef, so wave 0 keeps its value. For example, with difficultyCoef 1
        /// and one bonus of eachWave 2 and addCoef 0.5, the factors are 1, 1, 1.5, 1.5, 2. Nothing
        /// changes when there are no waves or no bonuses.
        /// </summary>
        private static void UpdateWavesHpCoef(RandomSL randomLevel, LevelSL result) {
            if (result.waves != null && randomLevel.difficultyCoefBonuses != null) {
                var hpCoeff = result.difficultyCoef;
                var counter = 0;
                foreach (var wave in result.waves.OrderedWaves) {
                    // Wave 0 is skipped because 0 % eachWave is 0 for any nonzero eachWave, which
                    // would add every bonus at once.
                    if ((counter) != 0) {
                        foreach (var difficultyCoefBonus in randomLevel.difficultyCoefBonuses) {
                            if ((counter) % difficultyCoefBonus.eachWave == 0) {
                                hpCoeff += difficultyCoefBonus.addCoef;
                            }
                        }
                    }
                    wave.hpCoef = (hpCoeff / result.difficultyCoef) * wave.hpCoef;
                    // Included waves take the main wave's final coefficient rather than scaling
                    // their own, keeping both in step.
                    if (wave.includedWaves != null) {
                        foreach (var includedWave in wave.includedWaves) {
                            includedWave.hpCoef = wave.hpCoef;
                        }
                    }
                    counter++;
                }
            }
        }

        /// <summary>
        /// Chooses the map's description pattern and builds the localisation keys from it. Health
        /// and Prime maps become their survival variant in survival modes. Otherwise they become
        /// one of two numbered variants, decided by whether Range(0, 10) is below 5. Any other
        /// pattern is kept as is.
        /// </summary>
        private static void GenerateDescriptionPattern(LevelSL levelSl, RandomMapSL randomMap, GameModes mode) {
            MapPatterns pattern;
            switch (randomMap.mapPattern) {
                case MapPatterns.Health:
                    if (mode.IsSurvival()) {
                        pattern = MapPatterns.SurvivalHealth;
                    } else {
                        pattern = SystemRandom.Range(0, 10) < 5 ? MapPatterns.Health1 : MapPatterns.Health2;
                    }
                    break;
                case MapPatterns.Prime:
                    if (mode.IsSurvival()) {
                        pattern = MapPatterns.SurvivalPrime;
                    } else {
                        pattern = SystemRandom.Range(0, 10) < 5 ? MapPatterns.Prime1 : MapPatterns.Prime2;
                    }
                    break;
                default:
                    pattern = randomMap.mapPattern;
                    break;
            }
            // Keys are built from the upper-cased enum name. For example, Prime2 gives
            // #LEVEL_GRIND_NAME_PRIME2 and #LEVEL_GRIND_DESCRIPTION_PRIME2.
            levelSl.description = "#LEVEL_GRIND_DESCRIPTION_" + pattern.ToString().ToUpper();
            levelSl.name = "#LEVEL_GRIND_NAME_" + pattern.ToString().ToUpper();
            levelSl.mapPattern = pattern;
        }

        /// <summary>
        /// Builds the tile overrides for a grind map. The map file is loaded and its tiles are
        /// sorted into candidate pools by gid. Totems and runes are placed on random tiles from
        /// their pools, build tiles are drawn from the remaining grass pool, and the changed tile
        /// objects are returned in grindTiles. A gold and lives modifier is attached when the map
        /// defines both Prime and Lives items. A rolled camera angle is set when the map defines a
        /// camera rotation item. levelSL.gold and levelSL.health must already be set.
        /// </summary>
        private static DiffMapSL GenerateGrindMapSL(RandomMapSL randomMapSL, LevelSL levelSL) {
            var mapSL = XMLMapLoader.LoadMapFile(randomMapSL.mapFile, false, false, null);
            var grindMapSL = new DiffMapSL();
            grindMapSL.mapFile = randomMapSL.mapFile;
            var grindTilesSL = new List<TileSL>();
            var grassTiles = new List<TileSL>();
            var totemsTiles = new List<TileSL>();
            var runesTiles = new List<TileSL>();
            foreach (var tile in mapSL.OrderedTiles) {
                // A tile can sit in more than one pool. Gids 9, 13 and 14 are both totem and grass
                // candidates, 10 and 12 are both rune and grass candidates, and 2 and 6 are grass
                // candidates only.
                if (tile.gid == 2 || tile.gid == 6 || tile.gid == 10 || tile.gid == 9 || tile.gid == 12 || tile.gid == 13 || tile.gid == 14) {
                    grassTiles.Add(tile);
                }
                if (tile.gid == 9 || tile.gid == 13 || tile.gid == 14) {
                    totemsTiles.Add(tile);
                }
                if (tile.gid == 10 || tile.gid == 12) {
                    runesTiles.Add(tile);
                }
            }

            // Totems are placed before runes and build tiles. Each tile they take is removed from
            // the grass pool, so the later passes cannot overwrite it.
            var totems = randomMapSL.GetRandomItemWithName(GameEntityTypes.Totems);
            if (totems != null) {
                var dropTotemTiles = new List<TileSL>();
                var dropTotemsCount = totems.GetIntRandomValue();
                Logger.LogInfo("Dropped totems count: " + dropTotemsCount);
                // Draws without replacement. When the pool runs out before the rolled count, the
                // loop stops early, so fewer totems than rolled may be placed.
                for (int i = 0; i < dropTotemsCount; i++) {
                    if (totemsTiles.Count > 0) {
                        var randomTotemTileIndex = SystemRandom.Range(0, totemsTiles.Count);
                        dropTotemTiles.Add(totemsTiles[randomTotemTileIndex]);
                        grassTiles.Remove(totemsTiles[randomTotemTileIndex]);
                        totemsTiles.RemoveAt(randomTotemTileIndex);
                    } else {
                        break;
                    }
                }
                foreach (var tile in dropTotemTiles)
                {
                    // Once a totem is placed, a tile of gid 9 becomes 6 and the others, 13 and 14,
                    // become 2.
                    tile.gid = tile.gid == 9 ? 6 : 2;
                    var junk = totems.GetRandomEntity();
                    var mapObject = new MapObjectSL();
                    mapObject.name = junk.name;
                    mapObject.objectType = MapObjectTypes.Totem;
                    // The tile's objects are replaced, not appended to, so exactly one totem sits
                    // on it.
                    tile.mapObjects = new MapObjectSL[] {mapObject};
                    grindTilesSL.Add(tile);
                }
            }
            // Same draw as for totems, over the rune pool. Afterwards a tile of gid 12 becomes 6
            // and one of gid 10 becomes 2.
            var runes = randomMapSL.GetRandomItemWithName(GameEntityTypes.Runes);
            if (runes != null) {
                var dropRuneTiles = new List<TileSL>();
                var dropRuneCount = runes.GetIntRandomValue();
                Logger.LogInfo("Dropped runes count: " + dropRuneCount);
                for (int i = 0; i < dropRuneCount; i++) {
                    if (runesTiles.Count > 0) {
                        var randomTotemTileIndex = SystemRandom.Range(0, runesTiles.Count);
                        dropRuneTiles.Add(runesTiles[randomTotemTileIndex]);
                        grassTiles.Remove(runesTiles[randomTotemTileIndex]);
                        runesTiles.RemoveAt(randomTotemTileIndex);
                    } else {
                        break;
                    }
                }
                foreach (var tile in dropRuneTiles)
                {
                    tile.gid = tile.gid == 12 ? 6 : 2;
                    var junk = runes.GetRandomEntity();
                    var mapObject = new MapObjectSL();
                    mapObject.name = junk.name;
                    mapObject.objectType = MapObjectTypes.Rune;
                    tile.mapObjects = new MapObjectSL[] {mapObject};
                    grindTilesSL.Add(tile);
                }
            }
            // Build tiles are drawn from the grass pool after the placed totem and rune tiles were
            // removed from it. The pool still holds totem and rune candidates that were not drawn.
            var tiles = randomMapSL.GetRandomItemWithName(GameEntityTypes.Tile);
            if (tiles != null) {
                var tilesCount = tiles.GetIntRandomValue();
                Logger.LogInfo("Dropped build tiles count: " + tilesCount);
                for (int i = 0; i < tilesCount; i++) {
                    if (grassTiles.Count > 0) {
                        var randomTileIndex = SystemRandom.Range(0, grassTiles.Count);
                        var randomTile = grassTiles[randomTileIndex];
                        randomTile.mapObjects = new MapObjectSL[0];
                        // Drawn tiles of gid 6 or 9 become 6, and gid 12 becomes 6 only when the
                        // map's path is not static; every other drawn tile becomes 2. The tile's
                        // objects are cleared.
                        if (randomTile.gid == 6 || randomTile.gid == 9 || (randomTile.gid == 12 && !mapSL.isStaticPath)) {
                            randomTile.gid = 6;
                        } else {
                            randomTile.gid = 2;
                        }
                        grindTilesSL.Add(randomTile);
                        grassTiles.RemoveAt(randomTileIndex);
                    } else {
                        break;
                    }
                }
                // Every grass candidate not drawn as a build tile is also rewritten and included,
                // so the overrides cover the whole grass pool. This pass runs only when the map
                // defines a Tile item; without one, leftover candidates keep their loaded gid and
                // objects.
                foreach (var tile in grassTiles)
                {
                    tile.mapObjects = new MapObjectSL[0];
                    // Here gid 9, or gid 12 on a non-static path, becomes 6. Everything else,
                    // including undrawn plain gid 6 tiles, becomes 11.
                    if (tile.gid == 9 || (tile.gid == 12 && !mapSL.isStaticPath)) {
                        tile.gid = 6;
                    } else {
                        tile.gid = 11;
                    }
                    grindTilesSL.Add(tile);
                }
            }
            // Collected in placement order: totems, runes, drawn build tiles, then the rest of the
            // grass pool.
            grindMapSL.grindTiles = grindTilesSL.ToArray();
            var primeSl = randomMapSL.GetRandomItemWithName(GameEntityTypes.Prime);
            var livesSl = randomMapSL.GetRandomItemWithName(GameEntityTypes.Lives);
            // The modifier is built only when both items exist. Its gold field is a rolled factor
            // times the level's starting gold, and its lives field a rolled factor times the
            // starting health. Both are real values that are not applied to defaults. For example,
            // a factor of 0.5 with 200 gold gives 100.
            if (primeSl != null && livesSl != null) {
                var modifireField = new ModifierField();
                modifireField.modType = ModifierFieldTypes.Gold;
                modifireField.modValue = primeSl.GetFloatRandomValue() * levelSL.gold;
                modifireField.isApplyToDefault = false;
                modifireField.valueType.type = ModifierValueTypes.isRealValue;

                var modifier = new Modifier();
                modifier.AddField(modifireField);

                var lostHpField = new ModifierField();
                lostHpField.isApplyToDefault = false;
                lostHpField.valueType.type = ModifierValueTypes.isRealValue;
                lostHpField.modType = ModifierFieldTypes.Lives;
                lostHpField.modValue = livesSl.GetFloatRandomValue() * levelSL.health;
                modifier.AddField(lostHpField);
                grindMapSL.modifier = new ModifierSL(modifier.DeepCopy());
            }
            // The camera of the loaded map is reused, and only its default angle is set to the
            // rolled value.
            var cameraRotation = randomMapSL.GetRandomItemWithName(Constants.CAMERA_ROTATION);
            if (cameraRotation != null) {
                var angle = cameraRotation.GetFloatRandomValue();
                grindMapSL.mainCamera = mapSL.mainCamera;
                grindMapSL.mainCamera.controller.defaultAngle = angle;
            }
            return grindMapSL;
        }

        /// <summary>
        /// Generates the wave list for a grind level. It rolls creep names from the template's
        /// minor and major groups and sorts their entities by HPS. It then creates waves one at a
        /// time, each sized against the gold accumulated so far, starting from the level's starting
        /// gold, with a delay computed from the previous wave. Finally the default icons of all
        /// main and included creeps are collected into result.uniqueWaveIcons.
        /// </summary>
        private static Waves GenerateGrindWavesSL(RandomSL randomLevel, RandomMapSL randomMap, LevelSL result) {
            var waves = new Waves();
            waves.ways = randomMap.ways;
            var dpsToHpsCoef = randomLevel.dpsToHpsCoef;
            // Reset so the first wave of this run is never compared against a wave of an earlier
            // run.
            _prevRolledCreep = new RollEntity(null, null, null);
            var creeps = new ArrayList();
            creeps.AddRange(RollCreeps(randomLevel.creeps_minor, randomLevel.creeps_minor_count, ResourceManager.Instance.Creeps));
            creeps.AddRange(RollCreeps(randomLevel.creeps_major, randomLevel.creeps_major_count, ResourceManager.Instance.Creeps));
            // Current wave length per creep name, seeded from the template's start count for the
            // creep's group and advanced each time that creep is chosen. Dictionary.Add needs the
            // rolled names to be distinct.
            var waveLengthByCreep = new Dictionary<string, int>();
            var gameEntities = new ArrayList();
            for (int i = 0; i < creeps.Count; i++) {
                string creepName = (string)creeps[i];
                GameEntitySL creep = ResourceManager.Instance.Creeps.GetEntityWithName(creepName);
                gameEntities.Add(creep);
                waveLengthByCreep.Add(creepName, randomLevel.GetCountStart(creep.groups));
            }
            // Sorted ascending by creepHPS. Every creep is still scanned in each roll; the order
            // decides which option wins a tie for the closest fallback and the order of the
            // candidate list.
            gameEntities.Sort(new CreepHPSComparer());
            System.Random r = new System.Random();
            // System.Random.Next excludes its upper bound. For example, min 10 and max 15 gives 10
            // to 14 waves.
            int wavesCount = r.Next(randomLevel.waves_count_min, randomLevel.waves_count_max);
            waves.wavesCount = wavesCount;
            waves.OrderedWaves = new Wave[wavesCount];
            float summaryGold = result.gold;
            float hpCoef = 1f;
            // Reference tower damage per gold spent, read from global preferences with defaults 6
            // and 30, which gives 0.2. It turns accumulated gold into required creep HPS.
            float goldBase = GlobalPreferences.ForceInstance.GetValue("referenceTowerDPS", "6").ToFloat() /
                    GlobalPreferences.ForceInstance.GetValue("referenceTowerCost", "30").ToFloat();
            // The first wave starts after 3 seconds; each later wave's delay comes from the wave
            // before it.
            float waveDelay = 3f;

            for (int i = 0; i < wavesCount; i++)
            {
                // Passes the accumulated gold, the sorted creeps and the current hpCoef. The roll
                // also reads and updates _prevRolledCreep and waveLengthByCreep.
                Wave wave = CreateRandomWave(summaryGold, gameEntities, randomMap.topology_coef, randomLevel.progress_coef,
                                             dpsToHpsCoef, i, goldBase, r, randomLevel, randomMap.ways.Length, waveLengthByCreep, hpCoef);
                wave.waveDelay = waveDelay;
                waves.OrderedWaves[i] = wave;
                // Each wave's reward is added before the next roll, so later waves are sized for a
                // larger budget.
                summaryGold += wave.RewardGold;
                // Delay for the next wave: the creep's effective speed scaled by the map's
                // speed_coef, plus the time to spawn the whole wave. For example, speed_coef 2,
                // speed 5 and 10 creeps every 0.8 s give 10 + 8 = 18 s.
                waveDelay = randomMap.speed_coef * wave.waveCreep.creepEffectiveSpeed + wave.count * wave.spawnTimer;
                // An included wave starts 2 seconds after its main wave.
                if (wave.includedWaves != null) {
                    var includedWaveDelay = 2f;
                    if (includedWaveDelay < 0)
                    {
                        includedWaveDelay = 0;
                    }
                    wave.includedWaves[0].waveDelay = includedWaveDelay;
                }
                // hpCoef grows linearly, so wave i uses 1 + i × incHpCoef.
                hpCoef += randomLevel.incHpCoef;
            }
            // The set keeps each icon once; creeps are looked up again by name to read
            // defaultIcon.
            var uniqueIcons = new HashSet<string>();
            foreach (var wave in waves.OrderedWaves) {
                uniqueIcons.Add(ResourceManager.Instance.Creeps.GetEntityWithName(wave.enemyType).defaultIcon);
                if (wave.includedWaves != null && wave.includedWaves.Length > 0) {
                    foreach (var includedWave in wave.includedWaves) {
                        uniqueIcons.Add(ResourceManager.Instance.Creeps.GetEntityWithName(includedWave.enemyType).defaultIcon);
                    }
                }
            }
            result.uniqueWaveIcons = uniqueIcons.ToArray();

            return waves;
        }

        /// <summary>
        /// Rolls one wave. The required HPS comes from the available gold. Every creep is then
        /// tested as a plain wave, and also with each template ability if the ability roll
        /// succeeded, or with a companion creep if the included roll succeeded. Options whose
        /// spawn-time range can deliver the required HPS become candidates; among the others, the
        /// one closest to a range bound is kept as a fallback. A candidate repeating the previous
        /// wave is dropped, one is picked at random, and the timer, count, path and optional
        /// included wave are set.
        /// </summary>
        private static Wave CreateRandomWave(float gold, ArrayList creeps, float topologyCoef, float progressCoef,
                                             float dpsToHpsCoef, int waveIndex, float goldBase, System.Random r, RandomSL randomLevel,
                                             int waysLength, Dictionary<string, int> waveLengthByCreep, float hpCoef) {
            // For example, gold 100, dpsToHpsCoef 1, goldBase 0.2, progressCoef 1 and topologyCoef
            // 1.5 require 30 HPS.
            float reqHPS = gold * dpsToHpsCoef * goldBase * progressCoef * topologyCoef;
            bool abilitied = r.NextDouble() <= randomLevel.ability_chance / 100f;
            // At most one of ability and included applies to a wave, because the included roll is
            // made only when the ability roll failed. Chances are percentages, so 25 means 0.25.
            bool included = !abilitied && r.NextDouble() <= randomLevel.included_wave_chance / 100f;
            float minResult = -1f;
            GameEntitySL creep, included_creep;
            AbilitySL ability;
            RollEntity minEntity = new RollEntity(null, null, null);
            ArrayList comparableCreepList = new ArrayList();
            for (int index = 0; index < creeps.Count; index++)
            {
                GameEntitySL crp = (GameEntitySL)creeps[index];
                // A creep spawned every t seconds delivers its hp divided by t per second. The
                // slowest spawn gives the lower bound and the fastest the upper. For example,
                // creepHPS 60, hpCoef 1 and a spawn time of 1 to 4 s give 15 to 60, which contains
                // a required 30.
                float minReqHp = crp.creepHPS * hpCoef / crp.randomRules.spawnTimeMax;
                float maxReqHp = crp.creepHPS * hpCoef / crp.randomRules.spawnTimeMin;
                // Normal
                if (reqHPS >= minReqHp && reqHPS <= maxReqHp)
                {
                    comparableCreepList.Add(new RollEntity(crp, null, null));
                } else if (minEntity.creep == null || minResult > Math.Min(System.Math.Abs(reqHPS - minReqHp), System.Math.Abs(reqHPS - maxReqHp))) {
                    // Outside the range, distance is measured to the nearer bound. The option
                    // replaces the fallback only if it is strictly closer, so the earliest option
                    // wins ties. The fallback is tracked only among options that missed their
                    // range.
                    minEntity.creep = crp;
                    minEntity.ability = null;
                    minEntity.included_creep = null;
                    minResult = Math.Min(System.Math.Abs(reqHPS - minReqHp), System.Math.Abs(reqHPS - maxReqHp));
                }
                // Abilities
                if (abilitied)
                {
                    // Each ability scales the creep's range by 1 + hps_percent / 100. For example,
                    // hps_percent 20 turns 15 to 60 into 18 to 72.
                    for (int a = 0; a < randomLevel.abilities.Length; a++)
                    {
                        AbilitySL abs = randomLevel.abilities[a];
                        minReqHp = (1f + abs.hps_percent / 100f) * (crp.creepHPS * hpCoef / crp.randomRules.spawnTimeMax);
                        maxReqHp =  (1f + abs.hps_percent / 100f) * (crp.creepHPS * hpCoef / crp.randomRules.spawnTimeMin);

                        if (reqHPS >= minReqHp && reqHPS <= maxReqHp) {
                            comparableCreepList.Add(new RollEntity(crp, abs, null));
                        } else if (minEntity.creep == null || minResult > Math.Min(System.Math.Abs(reqHPS - minReqHp), System.Math.Abs(reqHPS - maxReqHp))) {
                            minEntity.creep = crp;
                            minEntity.ability = abs;
                            minEntity.included_creep = null;
                            minResult = Math.Min(System.Math.Abs(reqHPS - minReqHp), System.Math.Abs(reqHPS - maxReqHp));
                        }
                    }
                }
                // Included
                if (included)
                {
                    // The companion is taken one tier below the main creep, floored at tier 0,
                    // from each included group other than the creep's own. Groups with no creep at
                    // that tier are skipped.
                    int bank_tier = crp.tier - 1;
                    if (bank_tier < 0)
                    {
                        bank_tier = 0;
                    }
                    for (int i = 0; i < randomLevel.creeps_included.Length; i++)
                    {
                        RandomCreepSL includedType = randomLevel.creeps_included[i];
                        if (includedType.type == crp.groups) {
                            continue;
                        }
                        included_creep = ResourceManager.Instance.Creeps.GetEntityWithGroupsAndTier(includedType.type, bank_tier);
                        if (included_creep == null) {
                            continue;
                        }
                        // The pair's hp is summed and measured against the main creep's spawn time
                        // limits.
                        minReqHp =  (crp.creepHPS + included_creep.creepHPS) * hpCoef / crp.randomRules.spawnTimeMax;
                        maxReqHp = (crp.creepHPS + included_creep.creepHPS) * hpCoef / crp.randomRules.spawnTimeMin;

                        // A companion in the mage group with a Healer ability raises the pair's
                        // effective hp by a factor of 1 + healthPercent / 100 / tickDuration. For
                        // example, 10 percent with a tick duration of 2 gives 1.05.
                        if (included_creep.groups == "mage") {
                            var healerAbility = included_creep.setting.GetAbilityByType(AbilityTypes.Healer);
                            if (healerAbility != null) {
                                var avgHealth = 1f + healerAbility.settings.healthPercent / 100f / healerAbility.settings.tickDuration;
                                minReqHp *= avgHealth;
                                maxReqHp *= avgHealth;
                            }
                        }

                        if (reqHPS >= minReqHp && reqHPS <= maxReqHp) {
                            comparableCreepList.Add(new RollEntity(crp, null, included_creep));
                        } else if (minEntity.creep == null || minResult > Math.Min(System.Math.Abs(reqHPS - minReqHp), System.Math.Abs(reqHPS - maxReqHp))) {
                            minEntity.creep = crp;
                            minEntity.ability = null;
                            minEntity.included_creep = included_creep;
                            minResult = Math.Min(System.Math.Abs(reqHPS - minReqHp), System.Math.Abs(reqHPS - maxReqHp));
                        }
                    }
                }
            }
            // With more than one candidate, the first one matching the previous wave is removed. A
            // match needs the same creep name, the same ability type (or no ability on both) and
            // the same included creep (or none on both). A lone candidate is kept even if it
            // repeats.
            if (comparableCreepList.Count > 1)
            {
                for (int i = 0; i < comparableCreepList.Count; i++)
                {
                    var creep_rc = (RollEntity) comparableCreepList[i];
                    if (_prevRolledCreep.creep != null && creep_rc.creep.name == _prevRolledCreep.creep.name)
                    {
                        if ((_prevRolledCreep.ability == null && creep_rc.ability == null) ||
                            (_prevRolledCreep.ability != null && creep_rc.ability != null &&
                             _prevRolledCreep.ability.settings.abilityType == creep_rc.ability.settings.abilityType)) {
                            if ((_prevRolledCreep.included_creep == null && creep_rc.included_creep == null) ||
                                (_prevRolledCreep.included_creep != null && creep_rc.included_creep != null &&
                                 _prevRolledCreep.included_creep.name == creep_rc.included_creep.name)) {

                                // Only the first match is removed; the break stops the scan before
                                // the shifted indices matter.
                                comparableCreepList.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }
            float spawnTimer;
            if (comparableCreepList.Count > 0) {
                // System.Random.Next excludes its upper bound, so every candidate index can be
                // drawn.
                var rc = comparableCreepList.Count == 1 ? (RollEntity)comparableCreepList[0] : (RollEntity) comparableCreepList[r.Next(0, comparableCreepList.Count)];
                creep = rc.creep;
                ability = rc.ability;
                included_creep = rc.included_creep;
                // The timer sets the main creep's own hp, scaled by hpCoef, to exactly the
                // required HPS, e.g. 60 / 30 = 2 s. The ability or companion share is not part of
                // this division.
                spawnTimer = creep.creepHPS * hpCoef / reqHPS;
            } else {
                // No option fit its range, so the closest fallback is used, and the timer is
                // pinned to one of its limits instead of being computed.
                creep = minEntity.creep;
                ability = minEntity.ability;
                included_creep = minEntity.included_creep;
                if (minEntity.creep == null) {
                    Logger.LogError("min creep is null");
                }
                if (minEntity.creep.randomRules == null) {
                    Logger.LogError("random rules are null for creep " + minEntity.creep.name);
                }
                var finalHps = creep.creepHPS * hpCoef + (included_creep == null? 0 : included_creep.creepHPS * hpCoef);
                // Fallback: if the creep is weaker than required, use the fastest spawn time;
                // otherwise use the slowest.
                spawnTimer = reqHPS > finalHps ?
                    minEntity.creep.randomRules.spawnTimeMin :
                    minEntity.creep.randomRules.spawnTimeMax;
            }
            // The main and included waves share one path, chosen at random among the map's ways.
            var rawPathIndex = r.Next(waysLength);

            var res = new Wave();
            res.hpCoef = hpCoef;
            res.enemyType = creep.name;
            res.way = new WaySL();
            res.way.index = rawPathIndex;
            // GetNextCreepCount gives the creep's current wave length in groups; multiplying by
            // swarm gives the number of single creeps.
            res.count = GetNextCreepCount(creep, randomLevel, waveLengthByCreep)*creep.randomRules.swarm;
            res.spawnTimer = spawnTimer;
            res.waveCreep = creep;
            res.waveAbility = ability;
            res.swarmCount = creep.randomRules.swarm;
            // Recorded for the repeat check of the next wave in this run.
            _prevRolledCreep.creep = creep;
            _prevRolledCreep.ability = ability;
            if (included_creep != null) {
                res.includedWaves = new Wave[1];
                Wave _includedWave = new Wave();
                _includedWave.hpCoef = hpCoef;
                _includedWave.enemyType = included_creep.name;
                _includedWave.way = new WaySL();
                _includedWave.way.index = rawPathIndex;
                _includedWave.waveCreep = included_creep;
                // A mage companion spawns far fewer units. The count is divided by swarm squared
                // (integer division first), scaled by healerCountCoef (default 0.25) and raised to
                // at least one, and its timer is stretched by 1 / coef. For example, count 12 with
                // swarm 2 gives 12 / 4 = 3, times 0.25 = 0.75, truncated to 0 and raised to 1,
                // spawning every 4 × spawnTimer.
                if (_includedWave.waveCreep.groups == "mage") {
                    var coef = GlobalPreferences.ForceInstance.GetValue("healerCountCoef", "0.25").ToFloat();
                    _includedWave.count = (int) (res.count / (res.swarmCount * res.swarmCount)* coef);
                    if (_includedWave.count == 0) {
                        _includedWave.count = 1;
                    }
                    _includedWave.spawnTimer = spawnTimer * (1 / coef);
                } else {
                    // Other companions spawn one per main group, on the same timer as the main
                    // wave.
                    _includedWave.count = res.count / res.swarmCount;
                    _includedWave.spawnTimer = spawnTimer;
                }
                _includedWave.waveAbility = null;
                _includedWave.swarmCount = 1;
                res.includedWaves[0] = _includedWave;
            }
            return res;
        }

        /// <summary>
        /// Advances and returns the stored wave length for a creep. The length grows by the group's
        /// count_increment only while the result stays strictly below count_max, so even a creep's
        /// first wave gets the increment. For example, start 5, increment 2 and max 10 give 7, 9,
        /// 9. Without a matching group setting, the length stays at its start.
        /// </summary>
        private static int GetNextCreepCount(GameEntitySL creep, RandomSL randomLevel, Dictionary<string, int> waveLengthByCreep) {
            int currentLength = waveLengthByCreep[creep.name];
            RandomCreepSL creepSL = randomLevel.GetRandomCreepSL(creep.groups);
            if (creepSL != null) {
                if ((currentLength + creepSL.count_increment) < creepSL.count_max) {
                    currentLength += creepSL.count_increment;
                    waveLengthByCreep[creep.name] = currentLength;
                }
            }
            waveLengthByCreep[creep.name] = currentLength;
            return currentLength;
        }

        /// <summary>
        /// Names of all creep entities whose groups field equals key exactly, in table order; an
        /// unknown group yields an empty list.
        /// </summary>
        private static ArrayList CreepsByGroup(string key, GameEntitiesSL creepEntities)
        {
            ArrayList result = new ArrayList();
            for (int i = 0; i < creepEntities.gameEntities.Length; i++) {
                var creepGameEntitySL = creepEntities.gameEntities[i];
                if (creepGameEntitySL.groups == key) {
                    result.Add(creepGameEntitySL.name);
                }
            }
            return result;
        }

        /// <summary>
        /// Expands creep group settings into creep names. When there are more groups than count,
        /// count groups are drawn at random without repeats; otherwise every group is used. For
        /// example, groups a, b and c with count 2 yield the creeps of two of them. A null array
        /// yields an empty list with a warning, and a count of 0 or below yields nothing.
        /// </summary>
        private static ArrayList RollCreeps(RandomCreepSL[] creeps, int count, GameEntitiesSL creepEntities)
        {
            if (creeps == null)
            {
                Logger.LogWarning("WARNING: No creeps for RollCreeps");
                return new ArrayList();
            }
            System.Random r = new System.Random();
            ArrayList itemsBuffer = new ArrayList();
            int itemsCount = creeps.Length;
            for (int k = 0; k < itemsCount; k++)
            {
                itemsBuffer.Add(creeps[k].type);
            }
            ArrayList result = new ArrayList();
            if (itemsBuffer.Count > count)
            {
                for (int k = 0; k < count; k++)
                {
                    int rand = r.Next(0, itemsBuffer.Count);
                    string creepType = (string)itemsBuffer[rand];
                    itemsBuffer.RemoveAt(rand);
                    result.AddRange(CreepsByGroup(creepType, creepEntities));
                }
            }
            else
            {
                for (int k = 0; k < itemsBuffer.Count; k++)
                {
                    string creepType = (string)itemsBuffer[k];
                    result.AddRange(CreepsByGroup(creepType, creepEntities));
                }
            }

            return result;
        }

        /// <summary>
        /// Generates waves from a WavesGenerationSetting instead of a random level template, using
        /// the same algorithm as GenerateGrindWavesSL. The ways come from sourceWaves, the starting
        /// gold is startPrime, and the topology and speed coefficients are passed in. Unlike the
        /// grind path, it collects no wave icons, and it applies the difficulty bonuses itself with
        /// the given difficultyCoef before returning.
        /// </summary>
        public static Waves GenerateWavesSL(Waves sourceWaves, WavesGenerationSetting setting, float difficultyCoef,
                                              float startPrime, float topology_coef, float speed_coef) {
            var waves = new Waves();
            // The new waves refer to the same way array as the source; path indices are drawn
            // against its length.
            waves.ways = sourceWaves.ways;
            var dpsToHpsCoef = setting.dpsToHpsCoef;

            _prevRolledCreep = new RollEntity(null, null, null);
            var creeps = new ArrayList();
            creeps.AddRange(RollCreeps(setting.creeps_minor, setting.creeps_minor_count, ResourceManager.Instance.Creeps));
            creeps.AddRange(RollCreeps(setting.creeps_major, setting.creeps_major_count, ResourceManager.Instance.Creeps));
            var waveLengthByCreep = new Dictionary<string, int>();
            var gameEntities = new ArrayList();
            for (int i = 0; i < creeps.Count; i++) {
                string creepName = (string)creeps[i];
                GameEntitySL creep = ResourceManager.Instance.Creeps.GetEntityWithName(creepName);
                gameEntities.Add(creep);
                waveLengthByCreep.Add(creepName, setting.GetCountStart(creep.groups));
            }
            gameEntities.Sort(new CreepHPSComparer());
            System.Random r = new System.Random();
            int wavesCount = r.Next(setting.waves_count_min, setting.waves_count_max);
            waves.wavesCount = wavesCount;
            waves.OrderedWaves = new Wave[wavesCount];
            float summaryGold = startPrime;
            float hpCoef = 1f;
            float goldBase = GlobalPreferences.ForceInstance.GetValue("referenceTowerDPS", "6").ToFloat() /
                    GlobalPreferences.ForceInstance.GetValue("referenceTowerCost", "30").ToFloat();
            float waveDelay = 3f;
            for (int i = 0; i < wavesCount; i++)
            {
                Wave wave = GenerateRandomWave(summaryGold, gameEntities, topology_coef, setting.progress_coef,
                                               dpsToHpsCoef, i, goldBase, r, setting, waves, waveLengthByCreep, hpCoef);
                wave.waveDelay = waveDelay;
                waves.OrderedWaves[i] = wave;
                summaryGold += wave.RewardGold;
                // Same delay rule as the grind path, using the passed speed_coef.
                waveDelay = speed_coef * wave.waveCreep.creepEffectiveSpeed + wave.count * wave.spawnTimer;
                if (wave.includedWaves != null) {
                    var includedWaveDelay = 2f;
                    if (includedWaveDelay < 0)
                    {
                        includedWaveDelay = 0;
                    }
                    wave.includedWaves[0].waveDelay = includedWaveDelay;
                }
                hpCoef += setting.incHpCoef;
            }
            // The bonuses are applied after all waves exist, because they rescale each wave's
            // hpCoef in order.
            UpdateWavesHpCoef(setting, waves, difficultyCoef);
            return waves;
        }

        /// <summary>
        /// Same roll as CreateRandomWave, reading chances, abilities and included groups from the
        /// setting and drawing the path from waves.ways.
        /// </summary>
        private static Wave GenerateRandomWave(float gold, ArrayList creeps, float topologyCoef, float progressCoef,
                                                 float dpsToHpsCoef, int waveIndex, float goldBase, System.Random r, WavesGenerationSetting setting,
                                                 Waves waves, Dictionary<string, int> waveLengthByCreep, float hpCoef) {
            float reqHPS = gold * dpsToHpsCoef * goldBase * progressCoef * topologyCoef;
            bool abilitied = r.NextDouble() <= setting.ability_chance / 100f;
            bool included = !abilitied && r.NextDouble() <= setting.included_wave_chance / 100f;
            float minResult = -1f;
            GameEntitySL creep, included_creep;
            AbilitySL ability;
            RollEntity minEntity = new RollEntity(null, null, null);
            ArrayList comparableCreepList = new ArrayList();
            for (int index = 0; index < creeps.Count; index++)
            {
                GameEntitySL crp = (GameEntitySL)creeps[index];
                float minReqHp = crp.creepHPS * hpCoef / crp.randomRules.spawnTimeMax;
                float maxReqHp = crp.creepHPS * hpCoef / crp.randomRules.spawnTimeMin;
                // Normal
                if (reqHPS >= minReqHp && reqHPS <= maxReqHp)
                {
                    comparableCreepList.Add(new RollEntity(crp, null, null));
                } else if (minEntity.creep == null || minResult > Math.Min(System.Math.Abs(reqHPS - minReqHp), System.Math.Abs(reqHPS - maxReqHp))) {
                    minEntity.creep = crp;
                    minEntity.ability = null;
                    minEntity.included_creep = null;
                    minResult = Math.Min(System.Math.Abs(reqHPS - minReqHp), System.Math.Abs(reqHPS - maxReqHp));
                }
                // Abilities
                if (abilitied)
                {
                    for (int a = 0; a < setting.abilities.Length; a++)
                    {
                        AbilitySL abs = setting.abilities[a];
                        minReqHp = (1f + abs.hps_percent / 100f) * (crp.creepHPS * hpCoef / crp.randomRules.spawnTimeMax);
                        maxReqHp =  (1f + abs.hps_percent / 100f) * (crp.creepHPS * hpCoef / crp.randomRules.spawnTimeMin);

                        if (reqHPS >= minReqHp && reqHPS <= maxReqHp) {
                            comparableCreepList.Add(new RollEntity(crp, abs, null));
                        } else if (minEntity.creep == null || minResult > Math.Min(System.Math.Abs(reqHPS - minReqHp), System.Math.Abs(reqHPS - maxReqHp))) {
                            minEntity.creep = crp;
                            minEntity.ability = abs;
                            minEntity.included_creep = null;
                            minResult = Math.Min(System.Math.Abs(reqHPS - minReqHp), System.Math.Abs(reqHPS - maxReqHp));
                        }
                    }
                }
                // Included
                if (included)
                {
                    int bank_tier = crp.tier - 1;
                    if (bank_tier < 0)
                    {
                        bank_tier = 0;
                    }
                    for (int i = 0; i < setting.creeps_included.Length; i++)
                    {
                        RandomCreepSL includedType = setting.creeps_included[i];
                        if (includedType.type == crp.groups) {
                            continue;
                        }
                        included_creep = ResourceManager.Instance.Creeps.GetEntityWithGroupsAndTier(includedType.type, bank_tier);
                        if (included_creep == null) {
                            continue;
                        }
                        minReqHp =  (crp.creepHPS + included_creep.creepHPS) * hpCoef / crp.randomRules.spawnTimeMax;
                        maxReqHp = (crp.creepHPS + included_creep.creepHPS) * hpCoef / crp.randomRules.spawnTimeMin;

                        if (included_creep.groups == "mage") {
                            var healerAbility = included_creep.setting.GetAbilityByType(AbilityTypes.Healer);
                            if (healerAbility != null) {
                                var avgHealth = 1f + healerAbility.settings.healthPercent / 100f / healerAbility.settings.tickDuration;
                                minReqHp *= avgHealth;
                                maxReqHp *= avgHealth;
                            }
                        }

                        if (reqHPS >= minReqHp && reqHPS <= maxReqHp) {
                            comparableCreepList.Add(new RollEntity(crp, null, included_creep));
                        } else if (minEntity.creep == null || minResult > Math.Min(System.Math.Abs(reqHPS - minReqHp), System.Math.Abs(reqHPS - maxReqHp))) {
                            minEntity.creep = crp;
                            minEntity.ability = null;
                            minEntity.included_creep = included_creep;
                            minResult = Math.Min(System.Math.Abs(reqHPS - minReqHp), System.Math.Abs(reqHPS - maxReqHp));
                        }
                    }
                }
            }
            if (comparableCreepList.Count > 1)
            {
                for (int i = 0; i < comparableCreepList.Count; i++)
                {
                    var creep_rc = (RollEntity) comparableCreepList[i];
                    if (_prevRolledCreep.creep != null && creep_rc.creep.name == _prevRolledCreep.creep.name)
                    {
                        if ((_prevRolledCreep.ability == null && creep_rc.ability == null) ||
                            (_prevRolledCreep.ability != null && creep_rc.ability != null &&
                             _prevRolledCreep.ability.settings.abilityType == creep_rc.ability.settings.abilityType)) {
                            if ((_prevRolledCreep.included_creep == null && creep_rc.included_creep == null) ||
                                (_prevRolledCreep.included_creep != null && creep_rc.included_creep != null &&
                                 _prevRolledCreep.included_creep.name == creep_rc.included_creep.name)) {

                                comparableCreepList.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
            }
            float spawnTimer;
            if (comparableCreepList.Count > 0) {
                var rc = comparableCreepList.Count == 1 ? (RollEntity)comparableCreepList[0] : (RollEntity) comparableCreepList[r.Next(0, comparableCreepList.Count)];
                creep = rc.creep;
                ability = rc.ability;
                included_creep = rc.included_creep;
                spawnTimer = creep.creepHPS * hpCoef / reqHPS;
            } else {
                creep = minEntity.creep;
                ability = minEntity.ability;
                included_creep = minEntity.included_creep;
                if (minEntity.creep == null) {
                    Logger.LogError("min creep is null");
                }
                if (minEntity.creep.randomRules == null) {
                    Logger.LogError("random rules are null for creep " + minEntity.creep.name);
                }
                var finalHps = creep.creepHPS * hpCoef + (included_creep == null? 0 : included_creep.creepHPS * hpCoef);
                spawnTimer = reqHPS > finalHps ?
                    minEntity.creep.randomRules.spawnTimeMin :
                    minEntity.creep.randomRules.spawnTimeMax;
            }
            var rawPathIndex = r.Next(waves.ways.Length);

            var res = new Wave();
            res.hpCoef = hpCoef;
            res.enemyType = creep.name;
            res.way = new WaySL();
            res.way.index = rawPathIndex;
            // The wave length comes from GetCreepCount, which advances per-creep lengths from the
            // setting's groups.
            res.count = GetCreepCount(creep, setting, waveLengthByCreep)*creep.randomRules.swarm;
            res.spawnTimer = spawnTimer;
            res.waveCreep = creep;
            res.waveAbility = ability;
            res.swarmCount = creep.randomRules.swarm;
            _prevRolledCreep.creep = creep;
            _prevRolledCreep.ability = ability;
            if (included_creep != null) {
                res.includedWaves = new Wave[1];
                Wave _includedWave = new Wave();
                _includedWave.hpCoef = hpCoef;
                _includedWave.enemyType = included_creep.name;
                _includedWave.way = new WaySL();
                _includedWave.way.index = rawPathIndex;
                _includedWave.waveCreep = included_creep;
                if (_includedWave.waveCreep.groups == "mage") {
                    var coef = GlobalPreferences.ForceInstance.GetValue("healerCountCoef", "0.25").ToFloat();
                    _includedWave.count = (int) (res.count / (res.swarmCount * res.swarmCount)* coef);
                    if (_includedWave.count == 0) {
                        _includedWave.count = 1;
                    }
                    _includedWave.spawnTimer = spawnTimer * (1 / coef);
                } else {
                    _includedWave.count = res.count / res.swarmCount;
                    _includedWave.spawnTimer = spawnTimer;
                }
                _includedWave.waveAbility = null;
                _includedWave.swarmCount = 1;
                res.includedWaves[0] = _includedWave;
            }
            return res;
        }

        /// <summary>
        /// Same as GetNextCreepCount, but reads the group settings from the WavesGenerationSetting.
        /// </summary>
        private static int GetCreepCount(GameEntitySL creep, WavesGenerationSetting setting, Dictionary<string, int> waveLengthByCreep) {
            int currentLength = waveLengthByCreep[creep.name];
            RandomCreepSL creepSL = setting.GetRandomCreepSL(creep.groups);
            if (creepSL != null) {
                if ((currentLength + creepSL.count_increment) < creepSL.count_max) {
                    currentLength += creepSL.count_increment;
                    waveLengthByCreep[creep.name] = currentLength;
                }
            }
            waveLengthByCreep[creep.name] = currentLength;
            return currentLength;
        }

        /// <summary>
        /// Same bonus pass as the grind overload, with difficultyCoef passed in. Wave k's factor is
        /// the accumulated hpCoeff over difficultyCoef; for example, difficultyCoef 2 plus one
        /// bonus of 0.5 gives 1.25. Null waves or no bonuses leave everything unchanged.
        /// </summary>
        private static void UpdateWavesHpCoef(WavesGenerationSetting setting, Waves waves, float difficultyCoef) {
            if (waves != null && setting.difficultyCoefBonuses != null) {
                var hpCoeff = difficultyCoef;
                var counter = 0;
                foreach (var wave in waves.OrderedWaves) {
                    if ((counter) != 0) {
                        foreach (var difficultyCoefBonus in setting.difficultyCoefBonuses) {
                            if ((counter) % difficultyCoefBonus.eachWave == 0) {
                                hpCoeff += difficultyCoefBonus.addCoef;
                            }
                        }
                    }
                    wave.hpCoef = (hpCoeff / difficultyCoef) * wave.hpCoef;
                    if (wave.includedWaves != null) {
                        foreach (var includedWave in wave.includedWaves) {
                            includedWave.hpCoef = wave.hpCoef;
                        }
                    }
                    counter++;
                }
            }
        }

        #endregion

        #region Nested

        /// <summary>
        /// Orders creep entities by ascending creepHPS for ArrayList.Sort. Both arguments must be
        /// GameEntitySL, or the casts throw.
        /// </summary>
        public class CreepHPSComparer : IComparer
        {
            public int Compare(object x, object y) {   
                float thisCreepHPS = ((GameEntitySL) x).creepHPS;
                float thatCreepHPS = ((GameEntitySL) y).creepHPS;
                if (thisCreepHPS == thatCreepHPS)
                {
                    return 0;
                }
                // Exactly equal values compare as 0; otherwise the higher HPS sorts later.
                return thisCreepHPS > thatCreepHPS ? 1 : -1;
            }
        }
        #endregion
    }

}
