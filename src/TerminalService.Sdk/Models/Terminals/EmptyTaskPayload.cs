/*
 * Payload type with no members, for tasks that carry no data.
 */
namespace TerminalService.Sdk.Models.Terminals
{
    public class EmptyTaskPayload
    {
    }
}
