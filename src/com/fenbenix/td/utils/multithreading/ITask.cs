/*
 * Task contract pairing Do and Complete with a status object that exposes a TaskStates value and
 * Cancel, plus the task's Exception and an untyped Return value.
 */
using System;

namespace com.fenbenix.td.utils.multithreading
{
    public enum TaskStates
    {
        None,
        ToDo,
        Doing,
        Done,
        Complete,
        Cancel
    };

    public interface ITask
    {
        void Do();
        void Complete();
        ITaskStatus GetTaskStatus();
        Exception Exception
        {
            get;
        }
        Object Return
        {
            get;
        }
    }

    public interface ITaskStatus
    {
        TaskStates Status
        {
            get;
        }
        void Cancel();
    }
}
