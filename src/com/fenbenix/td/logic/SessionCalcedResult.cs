/*
 * Holds three float values: base, life and total.
 */
namespace com.fenbenix.td.logic
{
    public class SessionCalcedResult
    {
        public float baseValue;
        public float lifeValue;
        public float totalValue;
    }
}
