using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
	/// <summary>Represents the viewmodel for add google calendar timeline.</summary>
	public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		/// <summary>Authorize command.</summary>
		public DelegateCommand AuthorizeCommand { get; private set; }

		private readonly ITimelineFactory timelineFactory;
		private readonly GoogleCalendarService googleCalendarService;

		private string title;
		private bool isConnectionStatusVisible;
		private Exception error;
		private GoogleCalendarListItem[] googleCalendarListItems;
		private bool isCalendarListVisible;
		private UserCredential credential;
		private CancellationTokenSource cancellationTokenSource;

		/// <summary>Key under which the credential of a new timeline is stored.</summary>
		private readonly string credentialKey = Guid.NewGuid().ToString();

		/// <summary>Initializes a new instance of the AddGoogleCalendarTimelineViewModel class.</summary>
		/// <param name="timelineFactory">Timeline factory.</param>
		/// <param name="googleCalendarService">Google calendar client.</param>
		public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
		{
			this.timelineFactory = timelineFactory;
			this.AuthorizeCommand = new DelegateCommand(this.AuthorizeAsync);
			this.DisplayName = Resources.ResourceManager.GetString(nameof(Resources.WizardAddGoogleCalendarActivityPageTitle));
			this.Title = Resources.ResourceManager.GetString(nameof(Resources.WizardAddGoogleCalendarActivityPageTitle));
			this.HelpUrl = WebTopics.HelpAddGoogleTimeline;
			this.googleCalendarService = googleCalendarService;
		}

		/// <inheritdoc />
		public override async void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);
			// A null timeline in the state means the page is adding a timeline. A non-null one
			// means it is editing an existing one.
			var isNewTimeline = this.State.Timeline == null;

			// we load calendar list if google calendar timeline already exists
			if (!isNewTimeline)
			{
				this.Title = string.IsNullOrEmpty(this.State.Timeline.DisplayName) ? Resources.ResourceManager.GetString(nameof(Resources.WizardAddGoogleCalendarActivityPageTitle)) : this.State.Timeline.DisplayName;
				await this.LoadCalendarListAsync();
			}

			// Sign-in is offered only for a new timeline. An existing timeline reuses the
			// credential key it has stored.
			this.AuthorizeCommand.IsEnabled = isNewTimeline;
		}

		[SuppressMessage("Design", "CA1031:Do not catch general exception types", Justification = "The behavior is deliberate - let the use know what's going on instead of crashing without a clue.")]
		private async void AuthorizeAsync()
		{
			try
			{
				this.IsBusy = true;
				this.ConnectionStatusVisible = true;

				this.cancellationTokenSource = new CancellationTokenSource();
				await this.FetchCredentialAsync(this.cancellationTokenSource.Token);
			}
			catch (OperationCanceledException)
			{
				// If user cancelled the authorization we will fail silently
			}
			catch (Exception e)
			{
				// Drops any earlier credential so that a failed attempt cannot be saved as if it
				// had connected.
				this.credential = null;
				this.Error = e;
			}
			finally
			{
				this.ConnectionStatusVisible = false;
				this.IsBusy = false;
				// Clearing the source means OnCancel does nothing once authorization is over.
				this.cancellationTokenSource = null;
			}

			// This runs even when authorization failed or was cancelled. It asks for the list
			// under credentialKey, and an error that comes from it replaces any error already set.
			try
			{
				await this.LoadCalendarListAsync();
			}
			catch (Exception e)
			{
				this.Error = e;
			}

			// ConnectionSuccessful has no setter and depends on credential and Error, so the view
			// is told to read it again once both are final.
			this.OnPropertyChanged(nameof(this.ConnectionSuccessful));
			this.ShowError = true;
		}

		/// <summary>Allow connection between ManicTime and the Google Calendar API.</summary>
		/// <param name="taskToken">Task cancellation token.</param>
		private async Task<bool> FetchCredentialAsync(CancellationToken taskToken)
		{
			this.credential = await this.googleCalendarService.FetchCredentialAsync(this.credentialKey, taskToken);
			return this.credential != null;
		}

		/// <inheritdoc />
		public override async Task<bool> CanMoveToNextPage()
		{
			// Runs SaveTimeline back on the UI thread through the dispatcher, because it reads and
			// sets bound properties and changes the wizard state. The worker task only holds the
			// wait, so the caller gets a task instead of a synchronous result.
			return await Task.Factory.StartNew(() => Application.Current.Dispatcher.Invoke(() => this.SaveTimeline()));
		}

		/// <summary>Checks if the state is proper to move to the next page and stores the timeline.</summary>
		/// <returns>Flag which specifies if current page is valid or not.</returns>
		private bool SaveTimeline()
		{
			// Hidden at the start so an old error does not stay on screen. It is shown again only
			// if this check fails.
			this.ShowError = false;

			GoogleCalendarTimeline timeline;
			if (this.State.Timeline == null)
			{
				// When this is a new timeline, we need saved credentials for us to fetch the calendar list
				if (this.credential == null)
				{
					// A new timeline cannot be saved until sign-in has produced a credential. No
					// error is shown in that case.
					return false;
				}

				timeline = (GoogleCalendarTimeline)this.timelineFactory.CreateTimeline(GoogleCalendarLoaderPlugin.TimelineTypeName, GoogleCalendarLoaderPlugin.TimelineTypeName);
				timeline.Title = string.Empty;
				timeline.SourceTypeName = GoogleCalendarLoaderPlugin.TimelineTypeName;
				timeline.CredentialKey = this.credentialKey;
			}
			else
			{
				timeline = (GoogleCalendarTimeline)this.State.Timeline;
			}

			timeline.DisplayName = string.IsNullOrEmpty(this.Title) ? Resources.ResourceManager.GetString(nameof(Resources.WizardAddGoogleCalendarActivityPageTitle)) : this.Title;
			// The update interval is set again on every save, for both new and edited timelines.
			timeline.UpdateInterval = TimeSpan.FromMinutes(ConstantTable.GetDouble(0));

			// This expects the list to have been loaded already. It would throw if CalendarList
			// were still null.
			var calendarListItems = this.CalendarList.Where(calendarListItem => calendarListItem.Selected).ToArray();
			if (!calendarListItems.Any())
			{
				this.Error = new Exception("No calendar selected.");
				this.ShowError = true;
				return false;
			}

			// Stores only the selected ids. An existing timeline's earlier selection is replaced,
			// not merged.
			timeline.CalendarsToShow = calendarListItems.Select(calendarListItem => calendarListItem.CalendarId).ToArray();

			if (this.State.Timeline == null)
			{
				// New timelines and edited ones go into separate collections in the wizard state.
				this.State.NewTimelines.Add(timeline);
			}
			else
			{
				this.State.ChangedTimelines.Add(timeline);
			}

			return true;
		}

		/// <inheritdoc />
		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			return null;
		}

		/// <summary>Gets a value indicating whether the connection to Google calendar is established.</summary>
		public bool ConnectionSuccessful
		{
			get
			{
				// Without a timeline or a credential there is nothing to connect with. Otherwise
				// any error that was recorded counts as a failure.
				if (this.State.Timeline != null || this.credential != null)
				{
					return this.Error == null;
				}

				return false;
			}
		}

		/// <inheritdoc />
		public override bool IsLastPage => true;

		/// <summary>Gets or sets title.</summary>
		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				if (this.title == value)
				{
					return;
				}

				this.title = value;
				this.OnPropertyChanged();
			}
		}

		/// <summary>Gets or sets a value indicating whether connection status is visible.</summary>
		public bool ConnectionStatusVisible
		{
			get
			{
				return this.isConnectionStatusVisible;
			}

			set
			{
				if (this.isConnectionStatusVisible == value)
				{
					return;
				}

				this.isConnectionStatusVisible = value;
				this.OnPropertyChanged(nameof(this.ConnectionSuccessful));
				this.OnPropertyChanged();
			}
		}

		/// <summary>Gets or sets error.</summary>
		public Exception Error
		{
			get
			{
				return this.error;
			}
			set
			{
				if (this.error == value)
				{
					return;
				}

				this.error = value;
				this.OnPropertyChanged();
				// Each distinct error is passed to the error handler as soon as it is set. Setting
				// the same instance again is ignored.
				this.ErrorHandler.Handle(this.error, null);
			}
		}

		/// <summary>Gets or sets Google calendar list.</summary>
		public GoogleCalendarListItem[] CalendarList
		{
			get
			{
				return this.googleCalendarListItems;
			}

			set
			{
				if (this.googleCalendarListItems == value)
				{
					return;
				}

				this.googleCalendarListItems = value;
				this.OnPropertyChanged();
			}
		}

		/// <summary>Gets or sets a value indicating whether Google calendar list is visible.</summary>
		public bool CalendarListVisible
		{
			get
			{
				return this.isCalendarListVisible;
			}

			set
			{
				if (this.isCalendarListVisible == value)
				{
					return;
				}

				this.isCalendarListVisible = value;
				this.OnPropertyChanged();
			}
		}

		private async Task LoadCalendarListAsync()
		{
			var timeline = (GoogleCalendarTimeline)this.State.Timeline;
			if (timeline == null)
			{
				this.CalendarList = await this.googleCalendarService.FetchCalendarListAsync(this.credentialKey);
			}
			else
			{
				this.CalendarList = await this.googleCalendarService.FetchCalendarListAsync(timeline.CredentialKey);

				// For: existing and there are calendar ids
				if (timeline.CalendarsToShow != null)
				{
					// Preselects the calendars that are already synced. Ids that are not in the
					// fetched list are skipped.
					this.CalendarList.Each(
						calendar =>
						{
							if (timeline.CalendarsToShow.Contains(calendar.CalendarId))
							{
								calendar.Selected = true;
							}
						});
				}
			}

			this.CalendarListVisible = true;
		}

		/// <inheritdoc />
		protected override void OnCancel()
		{
			// Cancel operation if it's doing authorization
			if (this.cancellationTokenSource != null)
			{
				this.cancellationTokenSource.Cancel();
				// The wizard result is set only while authorization is in progress. Otherwise
				// cancelling here neither stops anything nor triggers a result.
				this.TriggerResult(MessageButtons.Cancel);
			}
		}
	}
}
