/*
 * The card creation shape, extended with an active flag and a card provider.
 */
namespace ZendeRio.Models
{
    public class GetCreditCardRequest: CreateCreditCardRequest
    {
        public bool IsActive { get; set; }
        public string CardProvider { get; set; }
    }
}
