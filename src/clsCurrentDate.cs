/*
 * A one-column row type; the launcher creates its SQLite table.
 */
namespace ZalvaBex
{
    public class clsCurrentDate
    {
        public string currentdate { get; set; }
    }
}
