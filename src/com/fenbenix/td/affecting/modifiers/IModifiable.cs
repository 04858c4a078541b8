/*
 * Contract for objects holding a current Modifier that can apply one, optionally replacing,
 * unapply one, or unapply all of them.
 */
namespace com.fenbenix.td.affecting.modifiers
{
    public interface IModifiable
    {
        Modifier currentModifier { get; set; }

        bool ApplyModifier(Modifier modifierToApply, bool withReplace);
        bool UnapplyModifier(Modifier modifierToApply);
        void UnapplyAllModifiers();
    }
}
