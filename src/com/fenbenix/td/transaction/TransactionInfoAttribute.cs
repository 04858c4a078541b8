/*
 * Marks a field with the request type, default result type and processor type for a transaction,
 * plus its retry settings. At most one may be placed on each field.
 */
using System;

namespace com.fenbenix.td.transaction {
	/// <summary>
	/// Contains extended information about the transaction.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
	public class TransactionInfoAttribute: Attribute {
		#region constructors

		/// <summary>
		/// The one-argument form uses ServerAction as the request type and the default processor.
		/// </summary>
		public TransactionInfoAttribute(Type defaultResultType) : this(typeof(ServerAction), defaultResultType, null) {}

		public TransactionInfoAttribute(Type requestType, Type defaultResultType, Type processorType) {
			this.DefaultResultType = defaultResultType;
			this.RequestType = requestType;
            // A null processor falls back to DefaultActionProcessor. MaxFailedAttempts starts at 5
            // and AsyncProcessor at false, and both can be overridden as named attribute
            // arguments.
            this.ProcessorType = processorType != null ? processorType : typeof(com.fenbenix.td.logic.DefaultActionProcessor);
            this.MaxFailedAttempts = 5;
            this.AsyncProcessor = false;
		}

	    #endregion

		#region properties

		public Type RequestType { get; private set; }
		public Type DefaultResultType { get; private set; }
		public Type ProcessorType { get; private set; }
		public bool AsyncProcessor { get; set; }
		public bool AvailableAttempts { get; set; }
        public int MaxFailedAttempts { get; set; }
		public bool IsCritical { get; set; }

		#endregion
	}

}
