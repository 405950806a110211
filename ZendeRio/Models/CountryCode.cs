/*
 * A country record holding an id, a display name and a code string.
 */
namespace ZendeRio.Models
{
    public class CountryCode
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
    }
}
