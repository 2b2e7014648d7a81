// Stand-in for the maker's Logging module (SelviRex.Modules.Logging): only what this library calls.
namespace SelviRex.Modules.Logging
{
    public class LogConfig
    {
        public Logger GetLogger() => new Logger();
    }
}
