/*
 * Reply to a card creation, carrying only the new record's id.
 */
namespace ZendeRio.Models
{
    public class CreateCreditCardResponse
    {
        public string Id { get; set; }
    }
}
