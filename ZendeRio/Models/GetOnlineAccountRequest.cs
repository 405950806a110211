/*
 * The login creation shape, extended with an active flag.
 */
namespace ZendeRio.Models
{
    public class GetOnlineAccountRequest: CreateOnlineAccountRequest
    {
        public bool IsActive { get; set; }
    }
}
