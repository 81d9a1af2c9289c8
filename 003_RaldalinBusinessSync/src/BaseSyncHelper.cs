/*
 * Runs a subclass's TimeCallBack on a System.Threading.Timer, first after BeginInterval
 * milliseconds and then every Interval milliseconds (100 ms and 60000 ms by default). Start
 * creates the timer only once and reads the current interval properties at that moment. Stop
 * disposes the timer, while OnPause and OnContinue reschedule the same timer through Change.
 */
using System.Threading;
namespace Raldalin.Business.Sync
{
    /// <summary>
    /// 系统同步数据辅助类
    /// </summary>
    public abstract class BaseSyncHelper : IServicesWorking
    {
        /// <summary>
        /// 初始化构造函数 
        /// </summary>
        public BaseSyncHelper()
            : this(100, 60 * 1000)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="beginInterval">多久之后开始的时间间隔</param>
        /// <param name="interval">定时时间间隔</param>
        public BaseSyncHelper(int beginInterval, int interval)
        {
            // The delegate is built once, so every timer that Start creates reuses it.
            _action = new TimerCallback(TimeCallBack);
            this.BeginInterval = beginInterval;
            this.Interval = interval;
        }

        /// <summary>
        /// 多久开始执行数据同步
        /// </summary>
        public int BeginInterval { get; set; }

        /// <summary>
        /// 同步数据之间的时间间隔
        /// </summary>
        public int Interval { get; set; }

        #region Override Methods
        /// <summary>
        /// 开启同步
        /// </summary>
        public virtual void Start()
        {
            // While a timer exists, repeated Start calls do nothing, and new interval values are
            // ignored until Stop then Start, or OnContinue.
            if (_timer == null)
                _timer = new Timer(_action, null, this.BeginInterval, this.Interval);
        }

        /// <summary>
        /// 关闭同步
        /// </summary>
        public virtual void Stop()
        {
            if (_timer == null)
                return;
            // Clearing the field after Dispose lets a later Start create a fresh timer.
            _timer.Dispose();
            _timer = null;
        }

        /// <summary>
        /// To handle the specified action to do...
        /// </summary>
        /// <param name="obj"></param>
        public abstract void TimeCallBack(object obj);

        public void OnPause()
        {
            // -1 is Timeout.Infinite, so this halts further callbacks but keeps the timer object
            // alive for OnContinue.
            if (_timer != null)
                _timer.Change(-1,-1);
        }

        public void OnContinue()
        {
            // This restarts the full BeginInterval delay rather than the time left, using the
            // current property values.
            if (_timer != null)
                _timer.Change(BeginInterval, Interval);
        }
        #endregion

        #region Fields
        /// <summary>
        /// 同一时刻只允许一个线程操作该类
        /// </summary>
        protected static object _syncLocker = new object();
        protected TimerCallback _action = null;
        /// <summary>
        /// Null means the helper was never started or was stopped; a paused helper keeps it
        /// non-null.
        /// </summary>
        protected Timer _timer = null;
        #endregion
    }
}
