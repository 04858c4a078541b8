/*
 * Observable per-level statistics keyed by LevelKey and Mode. The integer counters are each held
 * as a SecureInt32. A setter replaces that wrapper with a new one and calls OnNotifyChange only
 * when the unwrapped value differs. LevelSL is loaded on demand from ResourceManager using the key
 * and mode, and the result is cached.
 */
using System;
using com.fenbenix.td.level;
using com.fenbenix.td.core;
using com.fenbenix.objectmodel;

namespace com.fenbenix.td.model
{
	/// <summary>
	/// класс, содержащий статистику пользователя по одному уровню: очки, количество побед, количество поражений и само количество игр
	/// </summary>
	public class LevelStatistic : DynamicObservableObject<LevelStatistic>
	{
		private string _levelKey = string.Empty;
        private GameModes _mode = GameModes.Normal;
        /// <summary>
        /// Score, wins, losses, games played and stars all start at SecureInt32.Zero, so unset
        /// statistics read as 0.
        /// </summary>
        private SecureInt32 _score = SecureInt32.Zero;
        private SecureInt32 _wins = SecureInt32.Zero;
        private SecureInt32 _loses = SecureInt32.Zero;
        private SecureInt32 _gamesCount = SecureInt32.Zero;
        private SecureInt32 _stars = SecureInt32.Zero;
        private int _status;
        private LevelSL _levelSL = null;

        public LevelStatistic() { }

		[UpdateProperty]
		public string LevelKey
		{
			get { return _levelKey; }
			set
			{
				if (_levelKey != value) 
				{
					_levelKey = value;
					OnNotifyChange( "LevelKey" );
				}
			}
		}

		[UpdateProperty]
		public GameModes Mode
		{
			get { return _mode; }
			set
			{
				if (_mode != value) 
				{
					_mode = value;
					OnNotifyChange( "Mode" );
				}
			}
		}
		
		[UpdateProperty]
		public int Score
		{
			get { return _score.Value; }
			set
			{
				if (_score.Value != value) 
				{
					_score = new SecureInt32( value );
					OnNotifyChange( "Score" );
				}
			}
		}
		
		[UpdateProperty]
		public int Wins
		{
			get { return _wins.Value; }
			set
			{
				if (_wins.Value != value) 
				{
					_wins = new SecureInt32( value );
					OnNotifyChange( "Wins" );
				}
			}
		}

		[UpdateProperty]
		public int Loses
		{
			get { return _loses.Value; }
			set
			{
				if (_loses.Value != value) 
				{
					_loses = new SecureInt32( value );
					OnNotifyChange( "Loses" );
				}
			}
		}

		[UpdateProperty]
		public int GamesCount
		{
			get { return _gamesCount.Value; }
			set
			{
				if (_gamesCount.Value != value) 
				{
					_gamesCount = new SecureInt32( value );
					OnNotifyChange( "GamesCount" );
				}
			}
		}

		[UpdateProperty]
		public int Stars
		{
			get { return _stars.Value; }
			set
			{
				if (_stars.Value != value) 
				{
					_stars = new SecureInt32( value );
					OnNotifyChange( "Stars" );
				}
			}
		}

        [UpdateProperty]
        public int Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnNotifyChange("Status");
                }
            }
        }

        [UpdateProperty]
        public LevelSL LevelSL
        {
            get
            {
                // Loads only when no LevelSL is cached, a key is present and the mode is not
                // random. A random-mode entry therefore stays null unless the setter assigns one.
                // Changing LevelKey or Mode later does not clear an already cached value.
                if (_levelSL == null && !String.IsNullOrEmpty(LevelKey) && !Mode.IsRandom()) 
                    _levelSL = ResourceManager.Instance.Levels.GetLevelWithKey( LevelKey, Mode );
                return _levelSL;
            }
            set
            {
                // The comparison is by reference. Assigning null clears the cache, so the next
                // read can load again.
                if (_levelSL != value)
                {
                    _levelSL = value;
                    OnNotifyChange("LevelSL");
                }
            }
        }

        public override string ToString()
        {
            // The label reads "Losses" while the property is Loses.
            return string.Format("[LevelStatistic: LevelKey={0}, Mode={1}, Score={2}, Wins={3}, Losses={4}, GamesCount={5}, Stars={6}, Status={7}]", LevelKey, Mode, Score, Wins, Loses, GamesCount, Stars, Status);
        }
    }
}
