/*
 * Shows typed properties backed by the dynamic dictionary. Each getter reads a named entry with a
 * default, and each setter writes it through the base Set, which raises the notifications.
 */
#region Using Directives

#endregion

namespace com.fenbenix.objectmodel.examples
{
    public class ExampleDynamicObservableObject : DynamicObservableObject
    {
        #region Notifying properties

        public const string LEVEL = "Level";
        public const string NAME = "Name";

        #endregion

        #region Calculated properties

        private int Level
        {
            // Get(LEVEL, 0) stores 0 on the first read. The generic overload then casts the stored
            // object back to int.
            get { return Get(LEVEL, 0); }
            set { Set(LEVEL, value); }
        }

        private string Name
        {
            get { return Get(NAME, string.Empty); }
            set { Set(NAME, value); }
        }

        #endregion
    }
}
