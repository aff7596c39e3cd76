/*
 * Menu entries of the home page: each pairs a MenuItemType with a title, a target type and a
 * target action.
 */
using System;

namespace eaSie.Models
{
    public enum MenuItemType
    {
        Chat,
        Settings,
        Privacy,
        About,
        Imprint,
        DirectAction,
        Nfc,
        Analysis
    }

    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }

        public string Title { get; set; }

        public Type TargetType { get; set; }

        public Action TargetAction { get; set; }
    }
}
