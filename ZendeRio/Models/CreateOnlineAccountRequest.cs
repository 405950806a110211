/*
 * Request body for creating a login; SaveNewOnlineAccountAsync fills it from an OnlineAccount and
 * leaves Id empty.
 */
namespace ZendeRio.Models
{
    public class CreateOnlineAccountRequest
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Username { get; set; }
        public string MerchantSite { get; set; }
    }
}
