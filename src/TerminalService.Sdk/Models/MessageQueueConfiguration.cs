/*
 * Holds message broker connection settings: server, optional port, user, password and virtual
 * host. All of them start unset.
 */
namespace TerminalService.Sdk.Models
{
    public class MessageQueueConfiguration
    {
        public string Server { get; set; }
        public int? Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string VHost { get; set; }
    }
}
