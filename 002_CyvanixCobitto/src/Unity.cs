namespace Cyvanix.Cobitto.Unity
{
    // Net/ItemManagerClient.cs imports this namespace; nothing in it is used any more.
}
