namespace IxdaTra
{
    using System.Net.Sockets;

    public partial class EGENetWork
    {
        public static ulong LocalAddress()
        {
            // Passes LookupLocalAddress()'s result straight through; exceptions from it
            // propagate to callers.
            return LookupLocalAddress();
        }
    }
}
