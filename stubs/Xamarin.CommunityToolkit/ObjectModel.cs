// Stand-in for Xamarin.CommunityToolkit (not served here): AsyncCommand, AsyncCommand<T> and
// ObservableRangeCollection<T>.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    /// <summary>
    /// Runs an async method. With allowsMultipleExecutions off, CanExecute is false and Execute does
    /// nothing while a run is going. An exception of Execute goes to onException, or is rethrown
    /// when there is none. The bookkeeping after a run goes back to the context the run started on,
    /// so CanExecuteChanged is raised on the UI thread even when continueOnCapturedContext is false.
    /// </summary>
    public class AsyncCommand<T> : ICommand
    {
        readonly Func<T, Task> execute;
        readonly Func<bool> canExecute;
        readonly Action<Exception> onException;
        readonly bool continueOnCapturedContext;
        readonly bool allowsMultipleExecutions;
        int runs;

        public AsyncCommand(Func<T, Task> execute, Func<bool> canExecute = null, Action<Exception> onException = null,
            bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
        {
            this.execute = execute;
            this.canExecute = canExecute;
            this.onException = onException;
            this.continueOnCapturedContext = continueOnCapturedContext;
            this.allowsMultipleExecutions = allowsMultipleExecutions;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) =>
            (allowsMultipleExecutions || runs == 0) && (canExecute?.Invoke() ?? true);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

        public async void Execute(object parameter)
        {
            if (!allowsMultipleExecutions && runs > 0)
                return;

            try
            {
                await ExecuteAsync(parameter == null ? default : (T)parameter).ConfigureAwait(continueOnCapturedContext);
            }
            catch (Exception exception) when (onException != null)
            {
                onException(exception);
            }
        }

        /// <summary>
        /// One run, awaited by the caller, who also gets its exception.
        /// </summary>
        public async Task ExecuteAsync(T parameter)
        {
            var context = SynchronizationContext.Current;
            Started();
            try
            {
                await execute(parameter).ConfigureAwait(continueOnCapturedContext);
            }
            finally
            {
                if (context == null || context == SynchronizationContext.Current)
                    Finished();
                else
                    context.Post(_ => Finished(), null);
            }
        }

        void Started()
        {
            runs++;
            if (!allowsMultipleExecutions)
                RaiseCanExecuteChanged();
        }

        void Finished()
        {
            runs--;
            if (!allowsMultipleExecutions)
                RaiseCanExecuteChanged();
        }
    }

    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
    }

    /// <summary>
    /// An AsyncCommand whose method takes no parameter; the command parameter is ignored.
    /// </summary>
    public class AsyncCommand : AsyncCommand<object>, IAsyncCommand
    {
        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null, Action<Exception> onException = null,
            bool continueOnCapturedContext = false, bool allowsMultipleExecutions = true)
            : base(_ => execute(), canExecute, onException, continueOnCapturedContext, allowsMultipleExecutions)
        {
        }

        public Task ExecuteAsync() => ExecuteAsync(null);
    }

    /// <summary>
    /// An ObservableCollection that adds many items with one change notification.
    /// </summary>
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Add raises one Add event holding all the new items; Reset raises a Reset event.
        /// </summary>
        public void AddRange(IEnumerable<T> collection, NotifyCollectionChangedAction notificationMode = NotifyCollectionChangedAction.Add)
        {
            CheckReentrancy();
            var start = Count;
            var added = new List<T>(collection);
            if (added.Count == 0)
                return;

            foreach (var item in added)
                Items.Add(item);

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(notificationMode == NotifyCollectionChangedAction.Reset
                ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset)
                : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added, start));
        }
    }
}
