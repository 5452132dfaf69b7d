// Stand-in for MaterialDesignThemes.Wpf, which the package registry does not serve: a queue of
// messages, and the Snackbar that shows them one at a time, each for the queue's duration.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Any thread may enqueue; the Snackbar takes the messages in order on the UI thread.
    /// </summary>
    public class SnackbarMessageQueue
    {
        private readonly Queue<object> _messages = new Queue<object>();

        public SnackbarMessageQueue(TimeSpan messageDuration)
        {
            MessageDuration = messageDuration;
        }

        public TimeSpan MessageDuration { get; }

        public void Enqueue(object content)
        {
            lock (_messages)
            {
                _messages.Enqueue(content);
            }
        }

        public bool TryDequeue(out object content)
        {
            lock (_messages)
            {
                content = _messages.Count > 0 ? _messages.Dequeue() : null;
                return content != null;
            }
        }
    }

    public class Snackbar : ContentControl
    {
        public static readonly DependencyProperty MessageQueueProperty =
            DependencyProperty.Register(nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar));

        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
        private DateTime _shownUntil;

        public Snackbar()
        {
            Visibility = Visibility.Collapsed;
            _timer.Tick += ShowNext;
            Loaded += (s, e) => _timer.Start();
            Unloaded += (s, e) => _timer.Stop();
        }

        public SnackbarMessageQueue MessageQueue
        {
            get { return (SnackbarMessageQueue)GetValue(MessageQueueProperty); }
            set { SetValue(MessageQueueProperty, value); }
        }

        private void ShowNext(object sender, EventArgs e)
        {
            if (MessageQueue == null || DateTime.Now < _shownUntil) return;

            if (MessageQueue.TryDequeue(out object content))
            {
                // The raw content is shown as it is, with no slide animation, unlike the
                // MaterialDesignThemes Snackbar.
                Content = content;
                Visibility = Visibility.Visible;
                _shownUntil = DateTime.Now + MessageQueue.MessageDuration;
            }
            else
            {
                Visibility = Visibility.Collapsed;
            }
        }
    }
}
