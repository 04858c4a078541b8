/*
 * Runs a server action either at once, returning its result, or as a started task.
 */
using System;

using Object = System.Object;

using com.fenbenix.td.utils.multithreading;
using com.fenbenix.td.transaction;

namespace com.fenbenix.td.logic
{
	public interface IActionProcessor
	{
		Object Process( ServerAction action );
		ITask StartProcess( ServerAction action );
	}
}
