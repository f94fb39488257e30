/*
 * Holds one RemindWindow reference in a static field, exposed through a read-write property.
 */
namespace DoBox
{
    public class GlobalVariables
    {
        private static RemindWindow _remindWindow = null;

        public static RemindWindow RemindWindow { get { return _remindWindow; } set { _remindWindow = value; } }
    }
}
