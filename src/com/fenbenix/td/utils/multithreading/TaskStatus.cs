namespace com.fenbenix.td.utils.multithreading
{ 
    /// <summary>
    /// Shared between a task and its caller. Cancel only sets the state, and the task reads that
    /// state before Do and before Complete.
    /// </summary>
    class TaskStatus : ITaskStatus
    {
        public TaskStatus()
        {
        }

        public void Cancel()
        {
            Status = TaskStates.Cancel;
        }

        public TaskStates Status { get; set; }
    }
}
