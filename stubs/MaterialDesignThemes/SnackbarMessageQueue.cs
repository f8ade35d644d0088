// Stand-in for MaterialDesignThemes.Wpf: SnackbarMessageQueue holds the queued messages in order; a Snackbar bound to
// it takes them from the head (TakeNext) as it shows them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MaterialDesignThemes.Wpf
{
    public class SnackbarMessageQueueItem
    {
        internal SnackbarMessageQueueItem(object content, TimeSpan duration, object actionContent, Action<object> actionHandler,
            object actionArgument, bool isPromoted, bool ignoreDuplicate)
        {
            Content = content;
            Duration = duration;
            ActionContent = actionContent;
            ActionHandler = actionHandler;
            ActionArgument = actionArgument;
            IsPromoted = isPromoted;
            IgnoreDuplicate = ignoreDuplicate;
        }

        public object Content { get; }
        internal TimeSpan Duration { get; }
        internal object ActionContent { get; }
        internal Action<object> ActionHandler { get; }
        internal object ActionArgument { get; }
        internal bool IsPromoted { get; }
        internal bool IgnoreDuplicate { get; }
    }

    public class SnackbarMessageQueue
    {
        private readonly TimeSpan _messageDuration;
        private readonly List<SnackbarMessageQueueItem> _items = new();

        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
            _messageDuration = messageDuration;
        }

        /// <summary>When true, a message equal to one already queued (same content and action content) is dropped.</summary>
        public bool DiscardDuplicates { get; set; }

        public IReadOnlyList<SnackbarMessageQueueItem> QueuedMessages
        {
            get { lock (_items) return _items.ToList(); }
        }

        public void Enqueue(object content, object actionContent, Action<object> actionHandler, object actionArgument,
            bool promote, bool neverConsiderToBeDuplicate, TimeSpan? durationOverride = null)
        {
            if (content == null) throw new ArgumentNullException(nameof(content));
            var item = new SnackbarMessageQueueItem(content, durationOverride ?? _messageDuration, actionContent, actionHandler,
                actionArgument, promote, neverConsiderToBeDuplicate);
            lock (_items)
            {
                if (DiscardDuplicates && !neverConsiderToBeDuplicate
                    && _items.Any(x => !x.IgnoreDuplicate && Equals(x.Content, content) && Equals(x.ActionContent, actionContent)))
                    return;
                if (promote)
                    _items.Insert(_items.TakeWhile(x => x.IsPromoted).Count(), item);
                else
                    _items.Add(item);
            }
            Enqueued?.Invoke();
        }

        /// <summary>Raised after a message is queued (on the caller's thread).</summary>
        internal event Action Enqueued;

        /// <summary>Removes and returns the head, or null when nothing waits.</summary>
        internal SnackbarMessageQueueItem TakeNext()
        {
            lock (_items)
            {
                if (_items.Count == 0) return null;
                var item = _items[0];
                _items.RemoveAt(0);
                return item;
            }
        }

        public void Clear()
        {
            lock (_items) _items.Clear();
        }
    }
}
