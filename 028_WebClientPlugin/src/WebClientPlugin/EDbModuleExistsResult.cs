/*
 * Outcome of a module-existence check; values start at 1, so 0 is unnamed.
 */
namespace WebClientPlugin
{
    internal enum EDbModuleExistsResult
    {
        ErrorQuery = 1,
        NotExists = 2,
        Exists = 3
    }
}
