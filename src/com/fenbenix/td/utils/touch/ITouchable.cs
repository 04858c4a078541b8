/*
 * Touch-input handler contract in which each callback returns bool, and OnMoved has an overload
 * taking two Finger objects.
 */
namespace com.fenbenix.td.utils.touch
{
    public interface ITouchable
    {
        bool OnTouch(Finger finger);
        bool OnTap(Finger finger);
        bool OnMoved(Finger finger);
        bool OnMoved(Finger fingerOne, Finger fingerTwo);
        bool OnCancel();
        bool OnReleaseAll();
        bool OnDoubleTap(Finger finger);
        bool OnHold(Finger finger);
    }
}
