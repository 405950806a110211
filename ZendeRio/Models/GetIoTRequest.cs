/*
 * The IoT creation shape, extended with an active flag.
 */
namespace ZendeRio.Models
{
    public class GetIoTRequest: CreateIoTRequest
    {
        public bool IsActive { get; set; }
    }
}
