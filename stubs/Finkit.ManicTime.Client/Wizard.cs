// Stand-in for the host time tracker's wizard pages (the view-model base and the state of the
// timeline editor wizard), their commands and texts: only the members the calendar plug-ins call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Client.Views
{
    /// <summary>What the add/edit timeline wizard works on: the timeline edited (null when adding) and what its pages save.</summary>
    public class TimelineEditorWizardState
    {
        public Timeline Timeline { get; set; }
        public List<Timeline> NewTimelines { get; } = new List<Timeline>();
        public List<Timeline> ChangedTimelines { get; } = new List<Timeline>();
    }

    public enum MessageButtons
    {
        Cancel
    }

    public interface IErrorHandler
    {
        void Handle(Exception exception, object context);
    }

    /// <summary>Writes the error to the application log.</summary>
    public class LogErrorHandler : IErrorHandler
    {
        public void Handle(Exception exception, object context) => ApplicationLog.WriteError(exception);
    }

    /// <summary>One page of a wizard; the host shows it, calls OnViewLoaded, and CanMoveToNextPage on Next/Finish.</summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged
    {
        private string displayName;
        private bool isBusy;
        private bool showError;

        public event PropertyChangedEventHandler PropertyChanged;

        public TState State { get; set; }
        public string HelpUrl { get; set; }
        public string ErrorNotificationText { get; set; }
        public IErrorHandler ErrorHandler { get; set; } = new LogErrorHandler();
        /// <summary>The result the page asked the wizard to close with, if any.</summary>
        public MessageButtons? Result { get; private set; }

        /// <summary>The page's title.</summary>
        public string DisplayName
        {
            get => displayName;
            set { displayName = value; OnPropertyChanged(); }
        }

        public bool IsBusy
        {
            get => isBusy;
            set { isBusy = value; OnPropertyChanged(); }
        }

        public bool ShowError
        {
            get => showError;
            set { showError = value; OnPropertyChanged(); }
        }

        /// <summary>Whether the page's bound values pass their validation rules; the stand-in has no rules.</summary>
        public virtual bool IsValid => true;

        public virtual bool IsLastPage => false;

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        public virtual Task<bool> CanMoveToNextPage() => Task.FromResult(IsValid);

        public abstract WizardModel<TState> GetNextPage();

        protected virtual void OnCancel()
        {
        }

        protected void TriggerResult(MessageButtons result) => Result = result;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>The host's own texts (ClientResources.resx).</summary>
    public static class ClientResources
    {
        public static ResourceManager ResourceManager { get; } = new ResourceManager("Finkit.ManicTime.Client.ClientResources", typeof(ClientResources).Assembly);
    }
}

namespace Finkit.ManicTime.Common.Core
{
    /// <summary>A command that runs an action while it is enabled.</summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private bool isEnabled = true;

        public DelegateCommand(Action execute)
        {
            this.execute = execute;
        }

        public event EventHandler CanExecuteChanged;

        public bool IsEnabled
        {
            get => isEnabled;
            set { isEnabled = value; CanExecuteChanged?.Invoke(this, EventArgs.Empty); }
        }

        public bool CanExecute(object parameter) => IsEnabled;

        public void Execute(object parameter) => execute();
    }
}
