using JALMENIA.Core.Input;
using UnityEngine;

namespace JALMENIA.Presentation.Input
{
    /// <summary>
    /// Resolves the IInputService an actor's view scripts should read, in order of preference:
    ///  1. <see cref="ILocalInputProvider"/> on the actor hierarchy, so a player with its own
    ///     keyboard input tracks its own keys;
    ///  2. the shared fallback.
    /// </summary>
    public static class PlayerInputResolver
    {
        public static IInputService For(GameObject player, IInputService fallback)
        {
            if (player != null)
            {
                // Searches the player and its parents, including inactive components, so a
                // provider on a disabled object still counts.
                ILocalInputProvider provider = player.GetComponentInParent<ILocalInputProvider>(true);
                // A provider whose Input is still null falls through to the shared fallback.
                if (provider?.Input != null)
                {
                    return provider.Input;
                }
            }
            return fallback;
        }
    }
}
