// Stand-in for the jitter buffer of the audio streaming library AudioTools: queued RTP packets
// come out one per interval while it is started (null when the queue is empty). The count is
// accepted as the callers give it; this stand-in does not hold packets back.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace AudioTools
{
    public class JitterBuffer
    {
        public delegate void DelegateDataAvailable(object sender, RTPPacket packet);
        public event DelegateDataAvailable DataAvailable;

        private readonly object m_Sender;
        private readonly uint m_IntervalMs;
        private readonly Queue<RTPPacket> m_Queue = new Queue<RTPPacket>();
        private Thread m_Thread;
        private volatile bool m_Running;

        public JitterBuffer(object sender, uint count, uint intervalMs)
        {
            m_Sender = sender;
            m_IntervalMs = intervalMs;
        }

        public void AddData(RTPPacket packet)
        {
            lock (m_Queue)
            {
                m_Queue.Enqueue(packet);
            }
        }

        public void Start()
        {
            if (m_Running)
                return;
            m_Running = true;
            m_Thread = new Thread(Run) { IsBackground = true };
            m_Thread.Start();
        }

        public void Stop()
        {
            m_Running = false;
            lock (m_Queue)
            {
                m_Queue.Clear();
            }
        }

        private void Run()
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            long next = 0;
            while (m_Running && m_Thread == Thread.CurrentThread)
            {
                next += m_IntervalMs;
                long wait = next - stopwatch.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep((int)wait);
                RTPPacket packet = null;
                lock (m_Queue)
                {
                    if (m_Queue.Count > 0)
                        packet = m_Queue.Dequeue();
                }
                if (m_Running)
                    DataAvailable?.Invoke(m_Sender ?? this, packet);
            }
        }
    }
}
