// Stand-in for the Xbox 360's Thread.SetProcessorAffinity, which pins a thread to one of the
// console's hardware threads. Desktop .NET has no such call and lets the scheduler place threads,
// so pinning asks for nothing here.
using System.Threading;

public static class ThreadAffinity
{
    public static void SetProcessorAffinity(this Thread thread, int[] hardwareThreads)
    {
    }
}
