// Stand-in for the MonoGame add-on assembly MonoGameContentProcessors, which no registry serves:
// only the member the program calls, its platform list, written from its callers.

namespace MonoGameContentProcessors
{
    /// <summary>
    /// Game platforms content is built for. The order is fixed: the main window indexes its tree's
    /// columns by the integer value, column 0 being the name column.
    /// </summary>
    public enum MonoGamePlatform
    {
        None,
        Windows,
        Windows8,
        iOS,
        Android,
        Linux,
        OSX,
        PSM,
    }
}
