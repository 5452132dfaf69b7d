using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CoCheckApp.Model;
using CoCheckApp.ViewModel;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Xunit;

// Messenger.Default and SimpleIoc.Default are one for the whole run.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RPCheck.Tests
{
    /// <summary>
    /// The program's services and view models, built as ViewModelLocator builds them.
    /// </summary>
    internal static class Program
    {
        static Program()
        {
            new ViewModelLocator();
            // As EnterPatientDetailsViewModel does before any test reaches the service.
            Get<IPatientDataService>().GetData((patient, error) => { });
        }

        public static T Get<T>()
        {
            return SimpleIoc.Default.GetInstance<T>();
        }

        /// <summary>
        /// A main view model that gets the messages of the program's other parts; its view
        /// switching needs WPF, so it is left out. Clean it up after the test.
        /// </summary>
        public static MainViewModel NewMain()
        {
            MainViewModel main = SimpleIoc.Default.GetInstanceWithoutCaching<MainViewModel>();
            Messenger.Default.Unregister<NavigateToView>(main);
            return main;
        }

        public static List<object> Snackbars(MainViewModel main)
        {
            List<object> shown = new List<object>();
            while (main.SnackbarMessageQueue.TryDequeue(out object content)) shown.Add(content);
            return shown;
        }

        /// <summary>
        /// Makes a call that answers through its callback, and waits for the answer.
        /// </summary>
        public static T Answer<T>(Action<Action<T>> call)
        {
            TaskCompletionSource<T> answer = new TaskCompletionSource<T>();
            call(answer.SetResult);
            Assert.True(answer.Task.Wait(TimeSpan.FromSeconds(20)), "no callback");
            return answer.Task.Result;
        }

        /// <summary>
        /// Makes the calling thread stand for WPF's UI thread, as App does: it becomes the
        /// dispatcher's thread, and what a BackgroundWorker posts back runs on it until done.
        /// </summary>
        public static void OnUiThread(Action start, Func<bool> done)
        {
            DispatcherHelper.Initialize();
            SynchronizationContext previous = SynchronizationContext.Current;
            UiContext ui = new UiContext();
            SynchronizationContext.SetSynchronizationContext(ui);
            try
            {
                start();
                while (!done() || ui.Posted.Count > 0)
                {
                    Assert.True(ui.Posted.TryTake(out Action posted, TimeSpan.FromSeconds(20)), "nothing came back");
                    posted();
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private sealed class UiContext : SynchronizationContext
        {
            public BlockingCollection<Action> Posted { get; } = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                Posted.Add(() => callback(state));
            }
        }
    }
}
