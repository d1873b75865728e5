/*
 * Defines a timeline type whose settings live in the base Timeline's Properties collection rather
 * than in fields. Each property writes to a fixed string key and reads back from that key through
 * GetPropertyValueOrDefault.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

#pragma warning disable 1591

namespace ClientPlugins.Timelines.GoogleCalendar
{
  public class GoogleCalendarTimeline : Timeline
  {
    /// <summary>
    /// The getter and setter share one key string, so renaming it would orphan values already
    /// stored under the old key.
    /// </summary>
    public int GroupColor{get{return this.GetPropertyValueOrDefault<int>("bSaPM6aaFL8gSZqnfE");}set{this.Properties["bSaPM6aaFL8gSZqnfE"] = value;}}

    public string[] CalendarsToShow{get{return this.GetPropertyValueOrDefault<string[]>("Fs8uc3UHK08dI4RwYy");}set{this.Properties["Fs8uc3UHK08dI4RwYy"] = value;}}

    /// <summary>
    /// Key under which the Google sign-in of this timeline is stored.
    /// </summary>
    public string CredentialKey{get{return this.GetPropertyValueOrDefault<string>("CredentialKey");}set{this.Properties["CredentialKey"] = value;}}

    /// <summary>
    /// Passes all four arguments unchanged to the Timeline constructor.
    /// </summary>
    public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    {
    }
  }
}
