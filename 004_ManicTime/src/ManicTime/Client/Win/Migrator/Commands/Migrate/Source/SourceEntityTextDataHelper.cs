/*
 * Turns an activity's XML text data into name/value pairs, one for each direct child element.
 * Related activity ids are remapped through a map supplied by the caller. The method is an
 * iterator, so nothing is parsed until enumeration starts, and a malformed document throws only at
 * that point.
 */
using System.Collections;
using System.Xml.Linq;
using System.Collections.Generic;
using Finkit.ManicTime.Shared.Helpers;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
	public static class SourceEntityTextDataHelper
	{
		public static IEnumerable<KeyValuePair<string, object>> GetMappedValuesFromTextData(string textData, Dictionary<int, int> relatedActivityIdMap)
		{
			if (string.IsNullOrEmpty(textData))
			{
				yield break;
			}
			// If the first character is not '<', it is dropped: "x<a>1</a>" parses as "<a>1</a>".
			// A one-character input becomes empty and yields nothing.
			if (textData[0] != '<')
			{
				textData = textData.Substring(1);
			}
			XElement xElement = (!string.IsNullOrEmpty(textData)) ? XElement.Parse(textData) : null;
			if (xElement == null)
			{
				yield break;
			}
			int value;
			using (IEnumerator<XElement> enumerator = xElement.Elements().GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					XElement current = enumerator.Current;
					// Empty elements and MovesType elements are never emitted. Every other element
					// yields its text value as a string.
					if (!current.IsEmpty && current.Name.LocalName != "MovesType")
					{
						if (current.Name.LocalName != "RelatedActivityId")
						{
							yield return new KeyValuePair<string, object>(current.Name.LocalName, current.Value);
						}
						else
						{
							// A RelatedActivityId yields the mapped int instead of its text. With
							// map {5:12}, a value of 5 yields 12, while unparsable or unmapped ids
							// are dropped.
							if (!int.TryParse(current.Value, out value))
							{
								continue;
							}
							if (!relatedActivityIdMap.ContainsKey(value))
							{
								continue;
							}
							yield return new KeyValuePair<string, object>(current.Name.LocalName, relatedActivityIdMap.GetValueOrDefault(value));
						}
					}
				}
			}
			yield break;
		}
	}
}
