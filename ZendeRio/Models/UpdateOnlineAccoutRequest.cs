/*
 * Request body for editing a login; it carries only id, names and description, so the username and
 * merchant site cannot change.
 */
namespace ZendeRio.Models
{
    public class UpdateOnlineAccoutRequest
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Description { get; set; }
    }
}
