namespace MelmeLix
{
    /// <summary>
    /// Build settings: where the patch server is, whether patching runs, and this build's ids.
    /// The host may change them before the start.
    /// </summary>
    public static class GameConfig
    {
        /// <summary>
        /// Host of the patch server, which also takes error reports; it may name the port too.
        /// </summary>
        public static string Uri = "127.0.0.1:8090";

        /// <summary>
        /// Port added to Uri for the patch server; 0 when Uri names it already.
        /// </summary>
        public static int Port = 0;

        public static bool EnablePatch = true;

        public static int GameID = 1;

        /// <summary>
        /// This build's version number, checked against the server's minimum version.
        /// </summary>
        public static string CsVersion = "1";

        public static int GetGameID()
        {
            return GameID;
        }

        public static string GetCsVersion()
        {
            return CsVersion;
        }

        public static string GetPort()
        {
            return Port > 0 ? ":" + Port : "";
        }
    }
}
