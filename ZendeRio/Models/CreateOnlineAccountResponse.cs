/*
 * Reply to a login creation; SaveNewOnlineAccountAsync copies its Id into the account.
 */
namespace ZendeRio.Models
{
    public class CreateOnlineAccountResponse
    {
        public string Id { get; set; }
    }
}
