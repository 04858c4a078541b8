/*
 * Declares an empty class whose constructor does nothing and holds no state.
 */
using UnityEngine;
using com.fenbenix.td.core;

namespace AssemblyCSharp
{
	public class RandomEntities
	{

		public RandomEntities ()
		{
				
		}
	}
}
