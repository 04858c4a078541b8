/*
 * Holds the worker definitions, action routes and default worker name that the manager reads.
 */
using com.fenbenix.td.transaction;
using UnityEngine;

public class TransactionManagerSettings : MonoBehaviour
{
    public WorkerSettings[] workers;
    public RouteSettings[] route;
    public string defaultWorker;
}
