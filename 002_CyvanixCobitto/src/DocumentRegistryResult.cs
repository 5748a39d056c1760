/*
 * Two-state outcome code, with Success as 0 and Error as 1.
 */
namespace Cyvanix.Cobitto
{
    public enum DocumentRegistryResult : int
    {
        Success,
        Error,
    };
}
