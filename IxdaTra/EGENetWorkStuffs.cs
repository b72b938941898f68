namespace IxdaTra
{
    using System.Net.Sockets;

    public partial class EGENetWork
    {
        public static ulong w()
        {
            // Passes x()'s result straight through; exceptions from x propagate to callers.
            return x();
        }
    }
}
