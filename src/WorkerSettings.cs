/*
 * Serializable description of one worker: its name, kind, address, request format and compression
 * flags.
 */
using System;
using com.fenbenix.td.transaction;

[Serializable]
public class WorkerSettings
{
	public string name;
	public WorkerTypes type;
	public string address;
    public FormatTypes requestFormat;
    public bool zipRequest;
    public bool unzipResponce;
}
