/*
 * Request body for creating a card; unlike UpdateCreditCardRequest, it also carries the card
 * number, zip code and logo URI.
 */
namespace ZendeRio.Models
{
    public class CreateCreditCardRequest
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CardNumber { get; set; }
        public string ZipCode { get; set; }
        public string CardLogoUri { get; set; }
    }
}
