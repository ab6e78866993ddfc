/*
 * Divides a fixed budget of concurrent keyword threads, EquilibriumCount, among the tasks
 * currently running; MaxThread exposes each task's share, recomputed whenever a task is counted in
 * or out.
 */
namespace VALNOTRA.AutoBid.Engine
{
    /// <summary>
    /// 爬虫平衡（为每个爬虫线程分配）
    /// </summary>
    static class CrawlerEquilibrium
    {
        private static int TaskCount = 0;
        private static int ConcurrentWordCount = 0;
        private static int EquilibriumCount = 50;
        private static object syncRoot = new object();

        /// <summary>
        /// 任务数量加一
        /// </summary>
        public static void TaskCountIncrement()
        {
            lock (syncRoot)
            {
                if (TaskCount <0)
                {
                    TaskCount = 0;
                }
                TaskCount++;
                Equilibrium();
            }
        }
        /// <summary>
        /// 任务数量减一
        /// </summary>
        public static void TaskCountDecrement()
        {
            lock (syncRoot)
            {
                // The count stays at zero or above, so an unmatched decrement only recomputes the
                // share.
                if (TaskCount <=0)
                {
                    TaskCount = 0;
                }
                else
                {
                    TaskCount--;
                }
                Equilibrium();
            }
        }

        public static int MaxThread
        {
            get { return ConcurrentWordCount; }
        }
        /// <summary>
        /// 平衡
        /// </summary>
        private static void Equilibrium()
        {
            // More tasks than the budget gives 1 each, a single task gets half the budget, none
            // gives 0, otherwise integer division applies. Example with the default 50: 3 tasks
            // get 16 each. The nested lock is reentrant for the calling thread.
            lock (syncRoot)
            {
                if (TaskCount > EquilibriumCount)
                {
                    ConcurrentWordCount = 1;
                }
                else if (TaskCount == 1)
                {
                    ConcurrentWordCount = EquilibriumCount / 2;
                }
                else if (TaskCount == 0)
                {
                    ConcurrentWordCount = 0;
                }
                else
                {
                    ConcurrentWordCount = (EquilibriumCount / TaskCount);
                }
            }

        }

        /// <summary>
        /// Changes the budget without recomputing the share, so MaxThread reflects it only after
        /// the next increment or decrement.
        /// </summary>
        public static void SetEquilibriumCount(int count)
        {
            EquilibriumCount = count;
        }
    }
}
