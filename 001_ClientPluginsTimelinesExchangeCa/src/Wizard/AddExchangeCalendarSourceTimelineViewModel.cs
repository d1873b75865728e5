/*
 * Backs the single page of the wizard that adds or edits an Exchange calendar source. It starts
 * with the localized source name as title and a ten-minute update interval, fills its fields from
 * the timeline in the wizard state when there is one, and checks its input before the wizard may
 * finish. Each bindable property raises PropertyChanged only when the new value differs, so the
 * view refreshes only on real changes. Username and Password hold plain text for editing, while
 * the timeline keeps the encrypted form.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Servers.Repositories;
using ClientPlugins.Timelines.ExchangeCalendar.Properties;
using Finkit.ManicTime.Shared.ObjectBuilding;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly IPasswordEncryptor passwordEncryptor;
        private readonly ITimelineFactory timelineFactory;
        private readonly ITimelineEntityFactory timelineEntityFactory;
        /// <summary>
        /// Kept as text because it is edited as text; CanMoveToNextPage resets anything that is not
        /// an integer to "10".
        /// </summary>
        private string updateInterval;
        private string title;
        private bool connectionStatusVisible;
        private Exception error;
        private string username;
        private string password;

        public string UpdateInterval
        {
            get => this.updateInterval;
            set
            {
                if (this.updateInterval == value) return;
                this.updateInterval = value;
                this.OnPropertyChanged(nameof(this.UpdateInterval));
            }
        }

        public string Title
        {
            get => this.title;
            set
            {
                if (this.title == value) return;
                this.title = value;
                this.OnPropertyChanged(nameof(this.Title));
            }
        }

        public bool ConnectionStatusVisible
        {
            get => this.connectionStatusVisible;
            set
            {
                if (this.connectionStatusVisible == value) return;
                this.connectionStatusVisible = value;
                this.OnPropertyChanged(nameof(this.ConnectionStatusVisible));
            }
        }

        public Exception Error
        {
            get => this.error;
            set
            {
                if (this.error == value) return;
                this.error = value;
                this.OnPropertyChanged(nameof(this.Error));
            }
        }

        public string Username
        {
            get => this.username;
            set
            {
                if (this.username == value) return;
                this.username = value;
                this.OnPropertyChanged(nameof(this.Username));
            }
        }

        public string Password
        {
            get => this.password;
            set
            {
                if (this.password == value) return;
                this.password = value;
                this.OnPropertyChanged(nameof(this.Password));
            }
        }

        public AddExchangeCalendarSourceTimelineViewModel(IPasswordEncryptor passwordEncryptor, ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory)
        {
            this.passwordEncryptor = passwordEncryptor;
            this.timelineFactory = timelineFactory;
            this.timelineEntityFactory = timelineEntityFactory;
            this.DisplayName = Resources.ManicTime_Plugin_ExchangeCalendar_Name;
            this.Title = Resources.ManicTime_Plugin_ExchangeCalendar_Name;
            this.UpdateInterval = "10";
            this.HelpUrl = WebTopics.HelpAddExchangeTimeline;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            // With no timeline in the state, the constructor defaults stay in place.
            if (this.State.Timeline == null) return;
            this.Title = string.IsNullOrEmpty(this.State.Timeline.Title) ? Resources.ManicTime_Plugin_ExchangeCalendar_Name : this.State.Timeline.Title;
            // Minutes are shown as text, so an interval of 7.5 minutes becomes "7.5", which later
            // fails int.TryParse in CanMoveToNextPage and is reset to "10".
            this.UpdateInterval = this.State.Timeline.UpdateInterval.TotalMinutes.ToString();
            // The cast assumes the state holds an ExchangeCalendarTimeline; any other timeline
            // type would throw InvalidCastException here.
            var timeline = (ExchangeCalendarTimeline)this.State.Timeline;
            this.Username = timeline.Username;
            this.Password = this.passwordEncryptor.Decrypt(timeline.EncryptedPassword);
        }

        public override Task<bool> CanMoveToNextPage()
        {
            // The body is handed straight to the UI dispatcher, so the property changes and
            // validation run on the UI thread while the caller still receives a task.
            return Task.Run(() => Application.Current.Dispatcher.Invoke(() =>
            {
                // An empty or non-integer interval such as "abc" is replaced with "10" before
                // IsValid is checked.
                if (string.IsNullOrEmpty(this.UpdateInterval) || !int.TryParse(this.UpdateInterval, out _)) this.UpdateInterval = "10";
                if (this.IsValid) return true;
                // Failed validation shows the connection status area and keeps the wizard on this
                // page.
                this.ConnectionStatusVisible = true;
                return false;
            }));
        }

        /// <summary>
        /// No further page follows, and together with IsLastPage this makes the wizard a single
        /// step.
        /// </summary>
        public override WizardModel<TimelineEditorWizardState>GetNextPage()
        {
            return null;
        }

        public override bool IsLastPage => true;
    }
}
