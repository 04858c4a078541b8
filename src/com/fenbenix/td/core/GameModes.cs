/*
 * Game modes numbered from zero in declaration order; None comes last.
 */
namespace com.fenbenix.td.core
{
	public enum GameModes
    {
        Normal, Hard, Survival, TimeManagement, RandomEasy, RandomMedium, RandomHard, RandomSurvival, HardSurvival, Event, Concept, Arena, None
    }
}
