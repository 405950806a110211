/*
 * Reply to an IoT creation, carrying only the new record's id.
 */
namespace ZendeRio.Models
{
    public class CreateIoTResponse
    {
        public string Id { get; set; }
    }
}
