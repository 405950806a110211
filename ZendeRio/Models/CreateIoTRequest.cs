/*
 * Request body for creating an IoT asset: id, description, name and MAC address.
 */
namespace ZendeRio.Models
{
    public class CreateIoTRequest
    {
        public string Id { get; set; }
        public string Description { get; set; }
        public string Name { get; set; }
        public string MacAddress { get; set; }
    }
}
