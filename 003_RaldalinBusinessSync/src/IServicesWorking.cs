namespace Raldalin.Business.Sync
{
    /// <summary>
    /// 工作定时器的接口
    /// </summary>
    public interface IServicesWorking
    {
        /// <summary>
        /// 定时器的开始时间，
        /// </summary>
        int BeginInterval{set; get;}

        /// <summary>
        /// 定时器的间隔时间
        /// </summary>
        int Interval{set; get;}
        /// <summary>
        /// 定时器的中断调用的事件
        /// </summary>
        void TimeCallBack(object obj);
        /// <summary>
        /// 开始定时器
        /// </summary>
        void Start();
        /// <summary>
        /// 停止定时器
        /// </summary>
        void Stop();
        /// <summary>
        /// 暂停定时器
        /// </summary>
        void OnPause();
        /// <summary>
        /// 继续定时器
        /// </summary>
        void OnContinue();
    }
}
