/*
 * Request body for editing an IoT asset; it carries only name and description, not the MAC
 * address.
 */
namespace ZendeRio.Models
{
    public class UpdateIoTRequest
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
