/*
 * Applies the same hash-key pattern to two document folder kinds. The plain keys come from
 * DocumentTypes.WebSite and DocumentTypes.File, and their hashes become WebSites and Files. One
 * table maps each hash back to its key, and a second maps each key to a fixed English display
 * name. A lookup by any hash other than these two returns null.
 */
using Finkit.ManicTime.Shared.DocumentTracking;
using Finkit.ManicTime.Shared.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
	public class DocumentFolderKeys
	{
		private static readonly string WEBSITE_KEY;

		private static readonly string FILE_KEY;

		public static readonly string WebSites;

		public static readonly string Files;

		private static readonly Dictionary<string, string> ExternalKeyByInternalKey;

		private static readonly Dictionary<string, string> KeyByKeyHash;

		private static readonly Dictionary<string, string> KeyHashByKey;

		public static string GetDisplayKeyFromKeyHash(string keyHash)
		{
			string value = default(string);
			DocumentFolderKeys.KeyHashByKey.TryGetValue(keyHash, out value);
			return value;
		}

		public static string GetDisplayNameFromKeyHash(string keyHash)
		{
			string text = DocumentFolderKeys.GetDisplayKeyFromKeyHash(keyHash);
			string result;
			if (text != null)
			{
				result = DocumentFolderKeys.KeyByKeyHash.GetValueOrDefault(text);
			}
			else
			{
				result = null;
			}
			return result;
		}

		public static string GetKeyHashFromKey(string key)
		{
			return Helper.CalculateSHA256Hash(key);
		}

		public DocumentFolderKeys()
		{
		}

		/// <summary>
		/// The keys are assigned before anything reads them, because the hashes and both tables are
		/// built from WEBSITE_KEY and FILE_KEY.
		/// </summary>
		static DocumentFolderKeys()
		{
			DocumentFolderKeys.WEBSITE_KEY = DocumentTypes.WebSite;
			DocumentFolderKeys.FILE_KEY = DocumentTypes.File;
			DocumentFolderKeys.WebSites = DocumentFolderKeys.GetKeyHashFromKey(DocumentFolderKeys.WEBSITE_KEY);
			DocumentFolderKeys.Files = DocumentFolderKeys.GetKeyHashFromKey(DocumentFolderKeys.FILE_KEY);
			// The collection initializer uses Add. If the two document types had equal values, the
			// duplicate key would throw while the type initializes.
			DocumentFolderKeys.ExternalKeyByInternalKey = new Dictionary<string, string>
			{
				{ DocumentFolderKeys.WebSites, DocumentFolderKeys.WEBSITE_KEY },
				{ DocumentFolderKeys.Files, DocumentFolderKeys.FILE_KEY }
			};
			DocumentFolderKeys.KeyByKeyHash = new Dictionary<string, string>
			{
				{ DocumentFolderKeys.WEBSITE_KEY, "Web sites" },
				{ DocumentFolderKeys.FILE_KEY, "Files" }
			};
			// This copy of the hash-to-key pairs is what GetDisplayKeyFromKeyHash reads.
			DocumentFolderKeys.KeyHashByKey = DocumentFolderKeys.ExternalKeyByInternalKey.ToDictionary(pair => pair.Key, pair => pair.Value);
		}
	}
}
