namespace MyCar.Models
{
    /// <summary>
    /// One side-menu entry: its icon, its title and the name of the page it opens.
    /// </summary>
    public class MasterPageItem
    {
        public string Icon { get; set; }
        public string PageName { get; set; }
        public string Title { get; set; }
    }
}
