/*
 * Request body for editing a card; it carries only names and description, not the card number or
 * zip code.
 */
namespace ZendeRio.Models
{
    public class UpdateCreditCardRequest
    {
        public string Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Description { get; set; }
    }
}
