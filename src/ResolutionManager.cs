/*
 * Wraps Engine.Run text commands for the resolution switcher. It reads the installed state, checks
 * whether a display mode exists, and upgrades, installs or removes the switcher. Replies are
 * strictly validated, and any unexpected reply throws InvalidDataException.
 */
using System.IO;

namespace BELDERIA
{
    internal static class ResolutionManager
    {
        // Status: (installed, upgrade-needed, saved "WIDTHxHEIGHT" or "").
        internal static (bool installed, bool needsUpgrade, string resolution) Status()
        {
            // The reply must be exactly two space-separated tokens, and the first must be "off",
            // "ready" or "upgrade".
            string[] parts = Engine.Run("status").Split(' ');
            if (parts.Length != 2||(parts[0]!="off"&&parts[0]!="ready"&&parts[0]!="upgrade"))
                throw new InvalidDataException("Не удалось прочитать состояние переключателя.");
            // For example, "ready 1920x1080" gives (true, false, "1920x1080"), and "upgrade
            // 1280x720" gives (true, true, "1280x720"). For "off" the second token is ignored.
            return (parts[0]!="off", parts[0]=="upgrade", parts[0]=="off"?"":parts[1]);
        }
        // Can this resolution be set right now, and at which refresh rate.
        internal static (bool available, uint hz) CheckMode(int w, int h)
        {
            // The reply must be "1" or "0" followed by an unsigned refresh rate. For example, "1
            // 60" gives (true, 60).
            string[] parts = Engine.Run("display "+w+" "+h).Split(' ');
            if (parts.Length!=2||!uint.TryParse(parts[1],out uint hz)||(parts[0]!="1"&&parts[0]!="0"))
                throw new InvalidDataException("Windows не вернула сведения о видеорежиме.");
            return (parts[0]=="1", hz);
        }
        internal static void Upgrade() => Engine.Run("upgrade");
        internal static void InstallAndRun(int width,int height) => Engine.Run("install "+width+" "+height);
        internal static void Uninstall() => Engine.Run("uninstall");
    }
}
