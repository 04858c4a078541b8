/*
 * Shows field-backed properties that notify through the base class only when the new value differs
 * from the stored one.
 */
namespace com.fenbenix.objectmodel.examples
{
    public class ExampleObservableObject : ObservableObject
    {
        #region Notifying properties

        /// <summary>
        /// These constants are the names passed in change events, so listeners can test for them
        /// with PropertiesChangedEventArgs.Contains.
        /// </summary>
        public const string LEVEL = "Level";
        public const string STATUS = "Status";

        private int _level;
        private int _status;

        #endregion

        #region Calculated properties

        private int Level
        {
            get { return _level; }
            set
            {
                // The comparison keeps repeated assignments of the same value from raising events.
                // For example, setting Level to 3 twice notifies only once.
                if (_level != value)
                {
                    _level = value;
                    OnNotifyChange(LEVEL);
                }
            }
        }

        private int Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnNotifyChange(STATUS);
                }
            }
        }

        #endregion
    }
}
