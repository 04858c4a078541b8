/*
 * Builds previews for the forge screen without reading or changing the profile. The fuse and
 * evolution forecasts return cloned cards carrying the levels that FuseCardActionProcessor and
 * EvolCardActionProcessor compute the same way, so a change to the math in one place must be made
 * in the other. A third helper turns two cards into a localized, colour-tagged list of the stats
 * that improve.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using UnityEngine;

namespace com.fenbenix.td.logic
{
    public static class ForgeHelper
    {
        /// <summary>
        /// Fuse power is summed in list order and turned into a level after each card; once the
        /// level reaches the rarity's limit it is capped and the remaining cards are ignored. An
        /// empty list leaves fuse level 0.
        /// </summary>
        public static Card GetFuseForecastCard(Card targetCard, List<Card> selectedCards) //Получить карта-форкаст слита
        {
            float fuseinfo = 0;
            float fuseresult = 0;
            foreach (Card s in selectedCards)
            {
                fuseinfo += s.Params.FusePower;
                fuseresult = targetCard.Params.GetLevelByAddFusePower(fuseinfo);
                if (fuseresult >= targetCard.Params.RaritySetting.levelLimit)
                {
                    fuseresult = targetCard.Params.RaritySetting.levelLimit;
                    break;
                }
            }
            Card forecastCard = targetCard.Clone() as Card;
            forecastCard.FuseLevel = fuseresult;
            return forecastCard;
        }

        /// <summary>
        /// Uses the same evolution math as the evolution processor, e.g. levels 1 and 2 give 3, and
        /// 2 and 2 give 3 plus the two-on-two bonus. The Mirror substitution is not applied here.
        /// </summary>
        public static Card GetEvolForecastCard(Card targetCard, Card evolCard) //Получить карта-форкаст эволба
        {
            var forecastCard = targetCard.Clone() as Card;
            // The forecast gets its own id, so it is never the same card as the target it was
            // cloned from.
            forecastCard.Id = Guid.NewGuid().ToString();
            forecastCard.EvolLevel = Mathf.Clamp(targetCard.EvolLevel + evolCard.EvolLevel, 1, 3);
            if(targetCard.EvolLevel == 2 && evolCard.EvolLevel == 2)
            {
                forecastCard.EvolBonus = forecastCard.Params.ForgeParams.twoOnTwoEvolution;
            }

            forecastCard.FuseLevel = targetCard.FuseLevel > evolCard.FuseLevel ? targetCard.FuseLevel : evolCard.FuseLevel;
            return forecastCard;
        }

        /// <summary>
        /// Returns an empty string when nothing improves; otherwise the entries are joined by a
        /// comma and a line break.
        /// </summary>
        public static string GetDifferenceStatsString(Card originalCard, Card resultCard)
        {
            string differenceString = string.Empty;
            var fireRateDifference = resultCard.Params.FireRate() - originalCard.Params.FireRate();
            if (fireRateDifference > 0)
            {
                // The gain is wrapped in colour tags; e.g. a fire rate of 1.2 rising to 1.5 shows
                // "+0.3".
                differenceString += TextUtils.FirstLetterToUpper(Localization.instance.Get("#FIRE_RATE")) + ": " + "[b33c15]+" + fireRateDifference.ToString("0.##") + "[000000]";
            }

            // Damage is compared in whole tenths, e.g. 2.34 becomes 23 and 2.51 becomes 25, so the
            // text shows +2, ten times the real gain.
            var damageDifference = Mathf.RoundToInt(resultCard.Params.Damage() * 10) - Mathf.RoundToInt(originalCard.Params.Damage() * 10);
            if (damageDifference > 0)
            {
                differenceString += differenceString.Length > 0 ? ",\n" : string.Empty;
                differenceString += TextUtils.FirstLetterToUpper(Localization.instance.Get("#DAMAGE")) + ": " + "[b33c15]+" + damageDifference.ToString("0.##") + "[000000]";
            }

            // Range is rounded to whole units, so a gain that rounds away shows nothing.
            var rangeDifference = Mathf.RoundToInt(resultCard.Params.FireRange()) - Mathf.RoundToInt(originalCard.Params.FireRange());
            if (rangeDifference > 0)
            {
                differenceString += differenceString.Length > 0 ? ",\n" : string.Empty;
                differenceString += TextUtils.FirstLetterToUpper(Localization.instance.Get("#RANGE")) + ": " + "[b33c15]+" + rangeDifference.ToString("0.##") + "[000000] ";
            }

            // Ability effects are listed only for Tower and Magic cards.
            if (originalCard.Params.Category == CardCategories.Tower || originalCard.Params.Category == CardCategories.Magic)
            {
                var originalEffects = originalCard.Params.GetForgeAbilities();
                var resultEffects = resultCard.Params.GetForgeAbilities();
                var firstOriginalValue = 0f;
                var firstResultValue = 0f;
                var firstDifferenceValue = 0f;
                var secondDifferenceValue = 0f;
                // Each key is also looked up in the result's effects, so the result must have
                // every ability the original has. Values are rounded to one decimal before
                // subtracting, e.g. 1.25 and 1.34 both become 1.3, so there is no gain.
                foreach (var item in originalEffects)
                {
                    firstOriginalValue = (float)Math.Round(originalEffects[item.Key][0], 1, MidpointRounding.AwayFromZero);
                    firstResultValue = (float)Math.Round(resultEffects[item.Key][0], 1, MidpointRounding.AwayFromZero);
                    firstDifferenceValue = firstResultValue - firstOriginalValue;
                    // A second value is compared only when the effect has more than one; otherwise
                    // it counts as 0.
                    if (originalEffects[item.Key].Count > 1)
                    {
                        firstOriginalValue = (float)Math.Round(originalEffects[item.Key][1], 1, MidpointRounding.AwayFromZero);
                        firstResultValue = (float)Math.Round(resultEffects[item.Key][1], 1, MidpointRounding.AwayFromZero);
                        secondDifferenceValue = firstResultValue - firstOriginalValue;
                    }
                    else
                    {
                        secondDifferenceValue = 0;
                    }

                    if (firstDifferenceValue > 0 || secondDifferenceValue > 0)
                    {
                        differenceString += differenceString.Length > 0 ? ",\n" : string.Empty;
                        // The effect key doubles as the localisation key, whose text receives both
                        // differences as format arguments.
                        differenceString += string.Format(Localization.instance.Get(item.Key), firstDifferenceValue, secondDifferenceValue);
                    }
                }
            }

            return differenceString;
        }
    }
}
