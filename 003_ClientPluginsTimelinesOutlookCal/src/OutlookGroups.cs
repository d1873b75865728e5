/*
 * Keeps the groups used for calendar events, with one default group that is added to the list when
 * it is set, plus a helper that turns an Outlook color index into a color value. GetGroup picks
 * the group whose display name matches the first comma-separated category and falls back to the
 * default. SetDefaultGroup must be called before GetGroup, which throws while no default is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Plugins.Groups;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public partial class OutlookGroups : List<Group>
    {
        private Group defaultGroup;

        public Group DefaultGroup { get { return defaultGroup; } }

        /// <summary>
        /// Replaces the previous default by removing its first occurrence and appending the new
        /// group at the end of the list.
        /// </summary>
        public void SetDefaultGroup(Group defaultGroup)
        {
            if (Contains(this.defaultGroup))
            {
                Remove(this.defaultGroup);
            }

            this.defaultGroup = defaultGroup;

            Add(this.defaultGroup);
        }

        /// <summary>
        /// Accepts only indices 0 to 25 and maps each to a fixed red, green, blue triple passed to
        /// Color. Any other index throws.
        /// </summary>
        public static int MapOutlookColorToColor(int outlookColor)
        {
            switch (outlookColor)
            {
                case 0:
                    return Color(255, 255, 255);
                case 1:
                    return Color(250, 211, 20);
                case 2:
                    return Color(193, 223, 198);
                case 3:
                    return Color(194, 218, 244);
                case 4:
                    return Color(229, 212, 223);
                case 5:
                    return Color(253, 242, 186);
                case 6:
                    return Color(235, 195, 195);
                case 7:
                    return Color(133, 207, 232);
                case 8:
                    return Color(209, 209, 211);
                case 9:
                    return Color(202, 10, 36);
                case 10:
                    return Color(56, 87, 35);
                case 11:
                    return Color(21, 50, 101);
                case 12:
                    return Color(98, 25, 105);
                case 13:
                    return Color(168, 146, 47);
                case 14:
                    return Color(181, 77, 25);
                case 15:
                    return Color(19, 85, 110);
                case 16:
                    return Color(100, 101, 103);
                case 17:
                    return Color(202, 10, 36);
                case 18:
                    return Color(238, 121, 100);
                case 19:
                    return Color(162, 94, 75);
                case 20:
                    return Color(196, 153, 46);
                case 21:
                    return Color(125, 146, 84);
                case 22:
                    return Color(5, 157, 189);
                case 23:
                    return Color(78, 128, 183);
                case 24:
                    return Color(92, 91, 169);
                case 25:
                    return Color(133, 91, 166);
            }
            throw new Exception(Strings.Notification_Error_UnexpectedOutlookColor);
        }

        public Group GetGroup(string categories)
        {
            if (DefaultGroup == null) { throw new Exception(Strings.Notification_Error_DefaultGroupIsNull); }

            // Null, empty or whitespace-only categories fall back to the default group.
            if (categories == null || categories.Trim().Length == 0) { return DefaultGroup; }

            // Only the first category counts, so " Work, Personal" gives "Work". It must equal a
            // group's DisplayName exactly, including case, and the first matching group wins.
            string firstCategoriesItem = categories.Split(',').First().Trim();

            return this.FirstOrDefault(g => g.DisplayName == firstCategoriesItem) ?? DefaultGroup;
        }
    }
}
