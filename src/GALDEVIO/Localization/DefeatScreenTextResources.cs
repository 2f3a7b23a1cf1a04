/*
 * Serializable defeat-screen labels plus an array of death quotes; nothing here picks among the
 * quotes.
 */
using System;

namespace GALDEVIO.Localization
{
    [Serializable]
    public class DefeatScreenTextResources
    {
        public string QuitText;
        public string RestartText;
        public string RetryText;
        public string DefeatText;
        public string JackKilledText;
        public string[] DeathQuotes;
    }
}
