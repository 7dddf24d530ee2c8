/*
 * Contract for running an action on the main thread, returning a bool.
 */
using System;

namespace TELVERIX.Services
{
    public interface IMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }
}
