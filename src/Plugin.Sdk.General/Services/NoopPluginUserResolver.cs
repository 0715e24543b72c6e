using Plugin.Sdk.Interfaces;

namespace Plugin.Sdk.Services
{
    /// <summary>
    /// Заглушка для контекстов, в которых <see cref="IPluginUserOrganizationService"/> не используется.
    /// </summary>
    internal sealed class NoopPluginUserResolver : IPluginUserResolver
    {
        /// <inheritdoc />
        public void EnsureResolved()
        {
        }
    }
}
