/*
 * Drives a MaterialDesign snackbar through a single message queue and exposes the type of the
 * latest message for binding. Each Show call logs, stores the type, then enqueues the content with
 * its own display time in seconds.
 */
using AnalyseTool.DataObjects;
using AnalyseTool.Logging;
using MaterialDesignThemes.Wpf;
using System;
using System.Collections.Generic;

namespace AnalyseTool.Services
{
    public class SnackBarState : ViewModelBase
    {
        private SnackBarMessageType _messageType = SnackBarMessageType.Info;

        public SnackBarMessageType MessageType
        {
            get => _messageType;
            private set
            {
                // Notifies only on an actual change.
                if (_messageType == value) return;
                _messageType = value;
                OnPropertyChanged(nameof(MessageType));
            }
        }        

        public void ShowSnackBar(object sender, string message, SnackBarMessageType messageType = SnackBarMessageType.None, int seconds = 1)
        {
            LogManager.For("App").Info("SnackBar", "Show SnackBar");
            MessageType = messageType;
            // For text, a queue whose first queued message differs from the new text is cleared
            // first, so the new text does not wait behind older ones.
            if (this.Queue.QueuedMessages != null && this.Queue.QueuedMessages.Count > 0)
            {
                if (this.Queue.QueuedMessages[0].Content.ToString() != message)
                {
                    this.Queue.Clear();
                }
            }
            this.Queue.Enqueue(message, null, null, null, false, false, TimeSpan.FromSeconds(seconds));
        }

        public void ShowSnackBar(object sender, object customContent, SnackBarMessageType messageType = SnackBarMessageType.None, int seconds = 1)
        {
            LogManager.For("App").Info("SnackBar", "Show SnackBar");
            MessageType = messageType;
            // Custom content never clears the queue, so it waits behind any queued messages.
            this.Queue.Enqueue(customContent, null, null, null, false, false, TimeSpan.FromSeconds(seconds));
        }

        /// <summary>
        /// The one-second constructor duration applies only where Enqueue passes no duration, and
        /// both Show methods always pass one.
        /// </summary>
        SnackbarMessageQueue m_Queue = new SnackbarMessageQueue(TimeSpan.FromSeconds(1))
        {
            DiscardDuplicates = true
        };

        public SnackbarMessageQueue Queue { get => m_Queue; }
    }
}
