/*
 * A WPF validation rule that fails a value whose text is empty or only whitespace.
 */
using System.Globalization;
using System.Windows.Controls;

#pragma warning disable 1591

namespace ClientPlugins.Timelines.GoogleCalendar
{
  public class RequiredValidationRule : ValidationRule
  {
    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      // Null is treated as an empty string, so it fails. For example, "  " trims to length 0 and
      // fails, while "a " passes.
      return (value != null ? value : string.Empty).ToString().Trim().Length > 0 ? new ValidationResult(true, null) : new ValidationResult(false, "Value is required.");
    }
  }
}
