/*
 * Keeps high-resolution timer state for a measured block, declares the kernel32 performance
 * counter calls, and collects nested BlockCounter entries through Add.
 */
using System.Runtime.InteropServices;
using System.Collections;

class BlockCounter
{
    private long start;
    private long stop;
    private long frequency;
    private double counter;
    private double counterInSeconds;
    private double counterInMilliSeconds;
    private string BlockId;
    private double multiplier=0;
    private int callcounter=0;
    private ArrayList CallList = new ArrayList();

    [ DllImport("kernel32.dll", CharSet=CharSet.Auto, ExactSpelling=false)]
    static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

    [ DllImport("kernel32.dll", CharSet=CharSet.Auto, ExactSpelling=false) ]
    static extern bool QueryPerformanceFrequency(out long lpFrequency);

    public double Duration(int iterations)
    {
        // The tick span divided by ticks per second gives seconds, which multiplier then scales;
        // 5000 ticks at 1000000 per second with multiplier 1000 gives 5.
        return (stop-start) * multiplier/frequency;
    }

    public void Add(BlockCounter bccall)
    {
        CallList.Add(bccall);
    }
}
