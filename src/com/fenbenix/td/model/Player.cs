/*
 * Player profile model whose properties are stored by name through Get and Set instead of backing
 * fields. String properties default to empty, and the score values default to SecureInt32.Zero but
 * are exposed as plain int. StoryLevels is built in the constructor and keyed from each entry's
 * LevelKey and Mode.
 */
using com.fenbenix.objectmodel;
using com.fenbenix.td.level;
using com.fenbenix.td.resource;

namespace com.fenbenix.td.model
{
	/// <summary>
	/// класс, описывающий игрока. Должен содержать имя, аватар, id персонажа, а также все его статистики по уровням
	/// </summary>
	public class Player : DynamicObservableObject
	{
		public Player()
		{
			StoryLevels = new UpdatableDictionary<string, LevelStatistic>( 
				( DifferenceTreeNode node ) => { return node["LevelKey"].Data + node["Mode"].Data; } );
		}

		[UpdateProperty]
		public string Id
		{
			get
			{
				return Get( "Id", string.Empty );
			}
			set
			{
				Set( "Id", value );
			}
		}
		[UpdateProperty]
		public string FacebookId
		{
			get
			{
				return Get( "FacebookId", string.Empty );
			}
			set
			{
				Set( "FacebookId", value );
			}
		}
		[UpdateProperty]
		public string Name
		{
			get
			{
				return Get( "Name", string.Empty );
			}
			set
			{
				Set( "Name", value );
			}
		}
		[UpdateProperty]
		public string FacebookName
		{
			get
			{
				return Get( "FacebookName", string.Empty );
			}
			set
			{
				Set( "FacebookName", value );
			}
		}
		[UpdateProperty]
		public string AvatarURL
		{
			get
			{
				return Get( "AvatarURL", string.Empty );
			}
			set
			{
				Set( "AvatarURL", value );
			}
		}
		[UpdateProperty]
		public string FacebookAvatarURL
		{
			get
			{
				return Get( "FacebookAvatarURL", string.Empty );
			}
			set
			{
				Set( "FacebookAvatarURL", value );
			}
		}
		/// <summary>
		/// The attribute names SecureInt32 as the stored type, matching what the setter passes to
		/// Set, while callers see an int.
		/// </summary>
		[UpdateProperty(PropertyType = typeof(SecureInt32))]
		public int Score
		{
			get
			{
				var defVal = Get( "Score", SecureInt32.Zero );
				return defVal.Value;
			}
			set
			{
				Set( "Score", new SecureInt32( value ) );
			}
		}
		[UpdateProperty(PropertyType = typeof(SecureInt32))]
		public int EventScore
		{
			get
			{
				var defVal = Get( "EventScore", SecureInt32.Zero );
				return defVal.Value;
			}
			set
			{
				Set( "EventScore", new SecureInt32( value ) );
			}
		}
		[UpdateProperty]
		public UpdatableDictionary<string, LevelStatistic> StoryLevels
		{
			// Cast with as, so any stored value of another type reads as null.
			get { return Get( "StoryLevels") as UpdatableDictionary<string, LevelStatistic>; }
			set { Set( "StoryLevels", value ); }
		}
	}


}
