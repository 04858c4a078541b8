namespace com.fenbenix.td.utils.multithreading
{ 
    /// <summary>
    /// Shared between a task and its caller. Cancel only sets the state, and the task reads that
    /// state before Do, after it and before Complete.
    /// </summary>
    class TaskStatus : ITaskStatus
    {
        public TaskStatus()
        {
        }

        public void Cancel()
        {
            // Locked as the task's own status changes are, so a cancel from another thread is not
            // overwritten by Doing or Done.
            lock (this)
            {
                Status = TaskStates.Cancel;
            }
        }

        public TaskStates Status { get; set; }
    }
}
