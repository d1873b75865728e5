/*
 * Maps four fixed computer-usage tags to hash keys, and maps those hashes back to the tag and to a
 * localized display name. The static constructor first hashes each tag with
 * Helper.CalculateSHA256Hash. It then builds a hash-to-tag table and a tag-to-name table, so a
 * lookup by hash goes from hash to tag and then from tag to name. All tables are filled once, when
 * the type initializes.
 */
using Finkit.ManicTime.Shared.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace ManicTime.Client.Win.Migrator.Commands.Migrate.Source
{
	public static class ComputerUsageKeys
	{
		private const string TAG_BASE_KEY = "ManicTime/";

		private const string ACTIVE_TAG = "ManicTime/Active";

		private const string AWAY_TAG = "ManicTime/Away";

		private const string SESSION_LOCKED_TAG = "ManicTime/SessionLocked";

		private const string POWER_OFF_TAG = "ManicTime/PowerOff";

		public static readonly string Active;

		public static readonly string Away;

		public static readonly string SessionLocked;

		public static readonly string PowerOff;

		private static readonly Dictionary<string, string> ExternalKeyByInternalKey;

		private static readonly Dictionary<string, string> KeyByKeyHash;

		private static readonly Dictionary<string, string> KeyHashByKey;

		/// <summary>
		/// KeyHashByKey holds hash-to-tag pairs, so this returns the plain tag for a hash such as
		/// Active, or null for any other hash. A null keyHash throws from TryGetValue.
		/// </summary>
		public static string GetDisplayKeyFromKeyHash(string keyHash)
		{
			string value = default(string);
			ComputerUsageKeys.KeyHashByKey.TryGetValue(keyHash, out value);
			return value;
		}

		/// <summary>
		/// Two-step lookup: the hash becomes a tag, and KeyByKeyHash turns that tag into its
		/// localized name. An unknown hash yields null instead of throwing.
		/// </summary>
		public static string GetDisplayNameFromKeyHash(string keyHash)
		{
			string text = ComputerUsageKeys.GetDisplayKeyFromKeyHash(keyHash);
			string result;
			if (text != null)
			{
				result = ComputerUsageKeys.KeyByKeyHash.GetValueOrDefault(text);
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

		static ComputerUsageKeys()
		{
			ComputerUsageKeys.Active = ComputerUsageKeys.GetKeyHashFromKey(ACTIVE_TAG);
			ComputerUsageKeys.Away = ComputerUsageKeys.GetKeyHashFromKey(AWAY_TAG);
			ComputerUsageKeys.SessionLocked = ComputerUsageKeys.GetKeyHashFromKey(SESSION_LOCKED_TAG);
			ComputerUsageKeys.PowerOff = ComputerUsageKeys.GetKeyHashFromKey(POWER_OFF_TAG);
			ComputerUsageKeys.ExternalKeyByInternalKey = new Dictionary<string, string>
			{
				{ ComputerUsageKeys.Active, ACTIVE_TAG },
				{ ComputerUsageKeys.Away, AWAY_TAG },
				{ ComputerUsageKeys.SessionLocked, SESSION_LOCKED_TAG },
				{ ComputerUsageKeys.PowerOff, POWER_OFF_TAG }
			};
			// This table is keyed by the plain tag, not the hash, and its values are localized
			// text read from ResourceStrings.
			ComputerUsageKeys.KeyByKeyHash = new Dictionary<string, string>
			{
				{ ACTIVE_TAG, ResourceStrings.GetString(25025) },
				{ AWAY_TAG, ResourceStrings.GetString(25034) },
				{ SESSION_LOCKED_TAG, ResourceStrings.GetString(25037) },
				{ POWER_OFF_TAG, ResourceStrings.GetString(25005) }
			};
			// Must run after ExternalKeyByInternalKey is built, because it copies that table's
			// hash-to-tag pairs.
			ComputerUsageKeys.KeyHashByKey = ComputerUsageKeys.ExternalKeyByInternalKey.ToDictionary(pair => pair.Key, pair => pair.Value);
		}
	}
}
