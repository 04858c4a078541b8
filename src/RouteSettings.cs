/*
 * Maps one server action type to the name of the worker that handles it.
 */
using System;
using com.fenbenix.td.transaction;

[Serializable]
public class RouteSettings
{
	public ServerActionTypes actionType;
	public string workerName;
}
