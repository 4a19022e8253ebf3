// Stand-in for the tester's timer (SiteTimer.TimerOut): runs from construction or Restart; the
// timeout is read in milliseconds by IsTimeOut and in microseconds by IsTimeOut_us.
using System.Diagnostics;

namespace SiteTimer
{
    public class TimerOut
    {
        private readonly double timeout;
        private readonly Stopwatch watch = Stopwatch.StartNew();

        public TimerOut(double timeout)
        {
            this.timeout = timeout;
        }

        public void Restart()
        {
            watch.Restart();
        }

        public bool IsTimeOut()
        {
            return watch.Elapsed.TotalMilliseconds >= timeout;
        }

        public bool IsTimeOut_us()
        {
            return watch.Elapsed.TotalMilliseconds * 1000 >= timeout;
        }

        public void Close()
        {
            watch.Stop();
        }
    }
}
