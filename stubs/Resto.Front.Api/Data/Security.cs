// Stand-in for iikoFront's credentials (Resto.Front.Api.Data.Security, API V8).
namespace Resto.Front.Api.Data.Security
{
    /// <summary>
    /// Права пользователя, от имени которого плагин меняет данные.
    /// </summary>
    public interface ICredentials
    {
    }

    internal sealed class Credentials : ICredentials
    {
        public Credentials(string pin)
        {
            Pin = pin;
        }

        public string Pin { get; }
    }
}
