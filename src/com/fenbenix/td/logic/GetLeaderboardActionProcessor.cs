/*
 * Builds leaderboard data from the local profile alone. The main leaderboard and the event
 * leaderboard each hold a single entry for the current player at position 1, taken from the
 * profile's Score and EventScore. The request is never inspected, so any action type is answered.
 */
using System;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class GetLeaderboardActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            LeaderboardActionResult result = new LeaderboardActionResult() { Type = ServerActionTypes.GetLeaderboard };
            result.Leaderboard = new PlayerScorePosition[]
            {
                new PlayerScorePosition(ProfileManager.Instance.Profile)
                {
                    // The score is set explicitly from the profile on top of what the constructor
                    // takes from it.
                    score = ProfileManager.Instance.Profile.Score, 
                    position = 1
                }
            };

            result.EventLeaderboard = new PlayerScorePosition[]
            {
                new PlayerScorePosition(ProfileManager.Instance.Profile)
                {
                    score = ProfileManager.Instance.Profile.EventScore, 
                    position = 1
                }
            };

            return result;
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
    }
}
