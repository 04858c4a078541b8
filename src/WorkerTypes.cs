/*
 * Worker kinds with implicit values: Mock 0, HTTP 1, SignedHTTP 2.
 */
using System;

[Serializable]
public enum WorkerTypes
{
	Mock,

	HTTP,

	SignedHTTP,
};
