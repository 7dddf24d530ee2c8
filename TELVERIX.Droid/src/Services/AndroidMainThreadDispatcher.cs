/*
 * Runs an action on the application's main thread. It runs inline when the caller is already
 * there, and is otherwise posted, returning before the action runs. The result is always true.
 */
using Android.App;
using System.Threading;
using TELVERIX.Services;

namespace TELVERIX.Droid.Services
{
    public class AndroidMainThreadDispatcher : IMainThreadDispatcher
    {
        public bool RequestMainThreadAction(System.Action action)
        {
            if (Application.SynchronizationContext == SynchronizationContext.Current)
            {
                action();
            }
            else
            {
                Application.SynchronizationContext.Post(delegate
                {
                    action();
                }, null);
            }
            return true;
        }
    }
}
