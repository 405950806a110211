/*
 * Lists the home menu sections, plus a menu entry that pairs one section with a title.
 */
namespace ZendeRio.Models
{
    public enum MenuItemType
    {
        Device,
        Assets,
        Notifications,
        About,
        Migration
    }

    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }
        public string Title { get; set; }
    }
}
