/*
 * Pairs a Unity AsyncOperation with a name, and both are set once in the constructor.
 */
using UnityEngine;


public class NamedAsyncOperation
{
	public string Name { get; private set; }
	public AsyncOperation Operation { get; private set; }
	
	public NamedAsyncOperation (string name, AsyncOperation operation)
	{
		Name = name;
		Operation = operation;
	}
}
