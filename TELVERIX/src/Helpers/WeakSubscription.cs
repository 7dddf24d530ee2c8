/*
 * Attaches to an event found by name a relay delegate bound to the subscription, so the source
 * keeps the subscription alive while the subscription reaches the handler's target only through a
 * weak reference. Each raised event goes through OnSourceEvent, which calls the stored method by
 * reflection on the target if it still exists. The two extension methods build a subscription for
 * PropertyChanged or for an EventHandler<EventArgs> event.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace TELVERIX.Helpers.WeakSubscription
{
    /// <summary>
    /// Subscribes to an event without keeping the handler's owner alive: once the owner is
    /// collected the next event unsubscribes. Dispose unsubscribes at once.
    /// </summary>
    public class WeakEventSubscription<TSource, TArgs> : IDisposable where TSource : class
    {
        private readonly WeakReference<TSource> _source;
        private readonly EventInfo _eventInfo;
        private readonly WeakReference _target;
        private readonly MethodInfo _method;
        private readonly Delegate _relay;

        public WeakEventSubscription(TSource source, string eventName, Delegate handler)
        {
            _source = new WeakReference<TSource>(source);
            // The event is looked up on TSource, not on the source's runtime type; an unknown name
            // gives null, and creating the relay then throws.
            _eventInfo = typeof(TSource).GetEvent(eventName);
            _target = new WeakReference(handler.Target);
            _method = handler.Method;
            var relayMethod = typeof(WeakEventSubscription<TSource, TArgs>).GetMethod(nameof(OnSourceEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            // OnSourceEvent's (object, TArgs) must fit the event's delegate type, as (object,
            // PropertyChangedEventArgs) fits PropertyChangedEventHandler.
            _relay = Delegate.CreateDelegate(_eventInfo.EventHandlerType, this, relayMethod);
            _eventInfo.AddEventHandler(source, _relay);
        }

        private void OnSourceEvent(object sender, TArgs e)
        {
            var target = _target.Target;
            // A static handler has a null Target, which does not mean it was collected.
            if (target == null && !_method.IsStatic)
            {
                Dispose();
                return;
            }
            // An exception in the handler reaches the event raiser wrapped in
            // TargetInvocationException.
            _method.Invoke(target, new object[] { sender, e });
        }

        public void Dispose()
        {
            // A collected source can raise nothing more, so there is nothing to remove.
            if (_source.TryGetTarget(out var source))
                _eventInfo.RemoveEventHandler(source, _relay);
        }
    }

    public class NotifyPropertyChangedEventSubscription : WeakEventSubscription<INotifyPropertyChanged, PropertyChangedEventArgs>
    {
        public NotifyPropertyChangedEventSubscription(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
            : base(source, nameof(INotifyPropertyChanged.PropertyChanged), handler)
        {
        }
    }

    public static class WeakSubscriptionExtensions
    {
        public static WeakEventSubscription<TSource, EventArgs> WeakSubscribe<TSource>(this TSource source, string eventName, EventHandler<EventArgs> handler)
            where TSource : class
        {
            return new WeakEventSubscription<TSource, EventArgs>(source, eventName, handler);
        }

        public static NotifyPropertyChangedEventSubscription WeakSubscribe(this INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            return new NotifyPropertyChangedEventSubscription(source, handler);
        }
    }
}
